/*
 * A ribbon tool that measures straight-line distance on the map in a click, move, click cycle.
 * Activation turns on vertex snapping and hooks the map's mouse and key events. The first click
 * fixes an origin and draws a circle, a line and a text label on the drawing layer. Each mouse
 * move redraws them and sends the distance through the messenger. A second click, a right-button
 * press or Escape removes them and sends a null distance. The origin field is also the measuring
 * flag, so ResetMeasuring must clear it.
 */
using System;
using System.Windows.Input;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors
{
	public class MeasureDistanceTool : RibbonToolBase
	{
		readonly ISnapManager _snapManager;
		readonly IMapControl _mapControl;
		readonly System.Windows.Media.Color _highlightColor;
		/// <summary>
		/// While a measurement runs, _origin is non-null and the three graphics and the label
		/// symbol exist; ResetMeasuring clears them all together.
		/// </summary>
		MapPoint _origin;
		Graphic _measuringCircle;
		Graphic _measuringLine;
		Graphic _distanceLabel;
		TextSymbol _distanceLabelSymbol;

		public MeasureDistanceTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl) :
			base(projectManager, Messages.MeasureDistance, RibbonPosition.BasicTools, 99, ApplicationIcons.MeasureDistanceIcon)
		{
			_snapManager = snapManager;
			_mapControl = mapControl;
			_highlightColor = System.Windows.Media.Colors.Magenta;
		}

		protected override void ActivateCore()
		{
			_snapManager.EnableSnapping(SnapMode.Vertices, SnapLayersMode.SnappablesOnly, false);
			_mapControl.Map.MouseMove += Map_MouseMove;
			_mapControl.Map.MouseClick += Map_MouseClick;
			_mapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
			_mapControl.Map.KeyDown += Map_KeyDown;
			_mapControl.Map.Cursor = CustomCursors.Cross;
		}

		protected override void DeactivateCore()
		{
			// Reset runs before the handlers are detached, so graphics from an unfinished
			// measurement are removed.
			ResetMeasuring();
			_mapControl.Map.Cursor = Cursors.Arrow;
			_snapManager.DisableSnapping();
			_mapControl.Map.MouseMove -= Map_MouseMove;
			_mapControl.Map.MouseClick -= Map_MouseClick;
			_mapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
			_mapControl.Map.KeyDown -= Map_KeyDown;
		}

		void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
		{
			// Clicks alternate: while measuring, a click ends the measurement instead of starting
			// a new one.
			if (IsMeasuring)
			{
				ResetMeasuring();
				return;
			}
			// A selected snap vertex wins over the raw click point, so the origin lands exactly on
			// an existing vertex.
			MapPoint center = _snapManager.SelectedSnapPair != null ? _snapManager.SelectedSnapPair.SnapVertex : e.MapPoint;
			StartMeasuring(center);
		}

		void Map_MouseMove(object sender, MouseEventArgs e)
		{
			if (!IsMeasuring)
			{
				return;
			}
			// These event args give only a screen position, so it is converted to map coordinates
			// unless a snap vertex is available.
			MapPoint destination = _snapManager.SelectedSnapPair != null ? _snapManager.SelectedSnapPair.SnapVertex : _mapControl.Map.ScreenToMap(e.GetPosition(_mapControl.Map));
			RefreshMeasuringCircle(_origin, destination);
		}

		void Map_KeyDown(object sender, KeyEventArgs e)
		{
			if (IsMeasuring && e.Key == Key.Escape)
			{
				ResetMeasuring();
			}
		}

		void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (IsMeasuring)
			{
				ResetMeasuring();
			}
		}

		void StartMeasuring(MapPoint center)
		{
			_mapControl.Map.Cursor = CustomCursors.CrossRotated;
			_origin = center;
			InitMeasuringGraphics(center);
		}

		void ResetMeasuring()
		{
			_mapControl.Map.Cursor = CustomCursors.Cross;
			// This also runs when no measurement is active, for example from DeactivateCore, so
			// these fields may be null here.
			_mapControl.DrawingLayer.Graphics.Remove(_measuringLine);
			_mapControl.DrawingLayer.Graphics.Remove(_measuringCircle);
			_mapControl.DrawingLayer.Graphics.Remove(_distanceLabel);
			_origin = null;
			_measuringCircle = null;
			_measuringLine = null;
			_distanceLabel = null;
			_distanceLabelSymbol = null;
			// A null distance tells listeners that no measurement is shown.
			Messenger.Default.Send(new MeasureDistanceMessage(null));
		}

		void RefreshMeasuringCircle(MapPoint center, MapPoint destination)
		{
			// The circle's radius is the origin-to-cursor distance, so the circle passes through
			// the cursor.
			double distance = GeometryUtils.CalculateVertexDistance(center.X, center.Y, destination.X, destination.Y);
			_measuringCircle.Geometry = EsriUtils.CreateCircle(center, distance, 360);
			((Polyline) _measuringLine.Geometry).Paths[0][1] = destination;
			// Values above 1000 switch to kilometres: 1523.4 shows as 1.523 km, and 850.456 shows
			// as 850.46 m.
			_distanceLabelSymbol.Text = distance > 1000 ? $@"{Math.Round(distance / 1000, 3):n3} km" : $@"{Math.Round(distance, 2):n2} m";
			// The label follows the line's normal vector; the angle is mirrored, and angles in
			// (90, 270] are turned by 180 degrees. For example, 240 becomes 120 and then 300.
			double angle = GeometryUtils.GetAngleWithXaxis(GeometryUtils.GetOrthogonalVector(GeometryUtils.GetLineVector(destination.X, destination.Y, center.X, center.Y)));
			angle = 360 - angle;
			if (angle > 90 && angle <= 180)
			{
				angle += 180;
			}
			else if (angle > 180 && angle <= 270)
			{
				angle -= 180;
			}
			_distanceLabelSymbol.Angle = angle;
			// The label sits at the midpoint of the line, and the symbol's offsets shift it away
			// from the line.
			double centerX = center.X + (destination.X - center.X) / 2;
			double centerY = center.Y + (destination.Y - center.Y) / 2;
			_distanceLabel.Geometry = new MapPoint(centerX, centerY);
			Messenger.Default.Send(new MeasureDistanceMessage(distance));
		}

		void InitMeasuringGraphics(MapPoint center)
		{
			// The circle has no geometry yet; the first mouse move sets it.
			_measuringCircle = new Graphic() { Symbol = (new SimpleLineSymbol(_highlightColor, 1)) };
			_mapControl.DrawingLayer.Graphics.Add(_measuringCircle);
			var measuringLineGeom = new Polyline();
			// Both points start at the origin, so the line has zero length until the cursor moves.
			measuringLineGeom.Paths.Add(new PointCollection() { center, center });
			_measuringLine = new Graphic() { Symbol = (new SimpleLineSymbol(_highlightColor, 1)), Geometry = measuringLineGeom };
			_mapControl.DrawingLayer.Graphics.Add(_measuringLine);
			// The symbol is kept in a field so RefreshMeasuringCircle can change its text and
			// angle without rebuilding the graphic.
			_distanceLabelSymbol = new TextSymbol() { Foreground = (new System.Windows.Media.SolidColorBrush(_highlightColor)), FontSize = 11, OffsetX = 12, OffsetY = 12 };
			_distanceLabel = new Graphic() { Symbol = _distanceLabelSymbol };
			_mapControl.DrawingLayer.Graphics.Add(_distanceLabel);
		}

		bool IsMeasuring
		{
			get { return _origin != null;	}
		}
	}
}
