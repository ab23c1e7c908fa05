/*
 * Collects three map clicks and turns them into an arc feature on the layer that was the project's
 * target when the tool was activated. Activation turns on vertex snapping and hooks the map's
 * mouse and key events. Deactivation unhooks those events and clears any arc in progress. The
 * first two clicks each leave a magenta cross marker. After that, mouse moves redraw a preview
 * built by EsriUtils.CreateArc from the two stored points and the cursor. The third click checks
 * every vertex of the resulting arc against the edit area, then commits it through CompleteCreate.
 * Escape, or a right-click when the snap manager has fewer than two snap vertices, discards the
 * points and the drawn graphics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using static ESRI.ArcGIS.Client.Map;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Welnevel.Ted.Editor.Widgets.Tools.Extended
{
    /// <summary>
    /// Tool for creating arc geometry.
    /// </summary>
    internal class ArcTool : EditorToolWithTargetLayer
    {
        #region Fields

        /// <summary>
        /// Clicked points in order. The list never holds more than three, because the third click
        /// calls EndArc, which clears it.
        /// </summary>
        private readonly IList<MapPoint> _arcPoints;
        /// <summary>
        /// Marker graphics for the first two clicks, kept so ClearArc can take them off the drawing
        /// layer again.
        /// </summary>
        private readonly IList<Graphic> _markers;

	    private readonly SimpleLineSymbol _temporaryArcSymbol;
	    private readonly SimpleMarkerSymbol _vertexMarkerSymbol;

        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        private TedFeatureLayer _targetLayer;
        /// <summary>
        /// The preview arc currently on the drawing layer, or null; it is replaced on every
        /// qualifying mouse move.
        /// </summary>
        private Graphic _temporaryArc;

        #endregion Fields

        public ArcTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager,
                snapManager,
                mapControl,
                EditorTargetLayerType.NonTextual,
                Messages.Arc,
                Ribbon.RibbonPosition.ExtendedTools,
                10,
                ApplicationIcons.ArcToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;

            _arcPoints = new List<MapPoint>(3);
            _markers = new List<Graphic>();

            _temporaryArcSymbol = new SimpleLineSymbol(SystemColors.WindowFrameColor, 1.0);

            _vertexMarkerSymbol = new SimpleMarkerSymbol
            {
                Color = Brushes.Magenta,
                Style = SimpleMarkerSymbol.SimpleMarkerStyle.Cross
            };
        }

        protected override void ActivateCore()
        {
            // The layer is captured once here, so EndArc commits to this layer and the click
            // handler reads its HasZ, even if the project's target changes while the tool is
            // active.
            _targetLayer = CurrentProject.TargetLayer;

            SnapManager.EnableSnapping(SnapMode.Vertices, SnapLayersMode.SnappablesOnly, false);

            MapControl.Map.MouseMove += Map_MouseMove;
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            MapControl.KeyDown += Map_KeyDown;
            MapControl.Map.Cursor = CustomCursors.Cross;
        }

        protected override void DeactivateCore()
        {
            SnapManager.DisableSnapping();
            MapControl.Map.Cursor = Cursors.Arrow;

            MapControl.Map.MouseMove -= Map_MouseMove;
            MapControl.Map.MouseClick -= Map_MouseClick;
            MapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            MapControl.KeyDown -= Map_KeyDown;

            _targetLayer = null;

            ClearArc();
        }

        public override bool CanBeActivated()
        {
            // Also requires the target layer's geometry type to be polyline, since the committed
            // arc is added to that layer.
            return base.CanBeActivated() && CurrentProject.TargetLayer.GeometryType == Model.Enums.GeometryTypeEnum.Polyline;
        }

        #region Private methods

        private void Map_MouseMove(object sender, MouseEventArgs e)
        {
            // The preview needs exactly two fixed points: with fewer there is no arc yet, and a
            // third point is never kept because EndArc clears the list.
            if (_arcPoints.Count != 2)
            {
                return;
            }

            // Uses the selected snap vertex when one exists; otherwise the cursor position is
            // converted to map coordinates.
            var destination = SnapManager.SelectedSnapPair != null ? SnapManager.SelectedSnapPair.SnapVertex : MapControl.Map.ScreenToMap(e.GetPosition(MapControl.Map));

            var arc = EsriUtils.CreateArc(_arcPoints[0], _arcPoints[1], destination);

            // The old preview is removed first, so at most one preview is on the layer. When
            // CreateArc returns null, the preview simply disappears.
            MapControl.DrawingLayer.Graphics.Remove(_temporaryArc);
            if (arc != null)
            {
                _temporaryArc = new Graphic{ Geometry = arc, Symbol = _temporaryArcSymbol };
                MapControl.DrawingLayer.Graphics.Add(_temporaryArc);
            }
            else
            {
                _temporaryArc = null;
            }
        }

        private async void Map_MouseClick(object sender, Map.MouseEventArgs e)
        {
            // This first resolution is used only for the edit-area checks; the point that is
            // actually stored is resolved again below with a different last argument.
            var destination = await GetDestination(e, default(double?), true);

            if (!CheckAndNotifyIfOutsideEditArea(destination, Messages.M102))
            {
                return;
            }

            // On the third click the whole arc is checked, not just the clicked point. A failure
            // returns early and keeps the two stored points, so the user can pick another third
            // point.
            if (_arcPoints.Count == 2)
            {
                var arc = EsriUtils.CreateArc(_arcPoints[0], _arcPoints[1], destination);

                if (arc == null)
                {
                    return;
                }

                // GetVertices returns groups of vertices, which SelectMany flattens. Any stops at
                // the first vertex outside the edit area, so at most one warning is shown.
                var allArcVertices = EsriUtils.GetVertices(arc, true).SelectMany(x => x);
                if (allArcVertices.Any(v => !CheckAndNotifyIfOutsideEditArea(v, Messages.M109)))
                {
                    return;
                }
            }

            // The last argument is true only when the target layer has no Z values.
            var endPoint = await GetDestination(e, default(double?), !_targetLayer.LayerInfo.HasZ);
            
            _arcPoints.Add(endPoint);

            // With one or two points, a marker is drawn; the third point triggers EndArc, which
            // commits and resets.
            if (_arcPoints.Count < 3)
            {
                CreateVertexMarker(endPoint);
            }
            else
            {
                EndArc();
            }
        }

        private void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SnapManager.TotalSnapVerticesCount < 2)
            {
                ClearArc();
            }
        }

        private void Map_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClearArc();
            }
        }

        private void EndArc()
        {
            // The arc is rebuilt from the stored points rather than reused from the preview, which
            // was derived from the mouse position.
            var arc = EsriUtils.CreateArc(_arcPoints[0], _arcPoints[1], _arcPoints[2]);

            if (arc != null)
            {
                var attributes = new Dictionary<string, object>();

                // The feature type code attribute is added only when the TOC layer defines one;
                // otherwise the feature is created with an empty attribute dictionary.
                if (CurrentProject.TargetTocLayer.FeatureTypeCode.HasValue)
                {
                    attributes.Add(CurrentProject.Configuration.FeatureTypeCodeFieldName, CurrentProject.TargetTocLayer.FeatureTypeCode);
                }

                CompleteCreate(arc, attributes, _targetLayer);
            }

            // Runs even when CreateArc returns null, so the next click always starts a new arc
            // from scratch.
            ClearArc();
        }

        private void ClearArc()
        {
            _arcPoints.Clear();

            MapControl.DrawingLayer.Graphics.Remove(_temporaryArc);
            _temporaryArc = null;

            foreach (var marker in _markers)
            {
                MapControl.DrawingLayer.Graphics.Remove(marker);
            }
            _markers.Clear();
        }

        private void CreateVertexMarker(MapPoint vertex)
        {
            // The marker copies only X and Y, so any Z value of the clicked point is not carried
            // into the graphic.
            var graphic = new Graphic { Geometry = new MapPoint(vertex.X, vertex.Y), Symbol = _vertexMarkerSymbol };
            _markers.Add(graphic);
            MapControl.DrawingLayer.Graphics.Add(graphic);
        }

	    private bool CheckAndNotifyIfOutsideEditArea(MapPoint vertex, string message)
	    {
	        // With no edit area, every vertex passes. For a vertex outside it, a Yes/No/Cancel
	        // warning is shown; Yes broadcasts ShowEditAreaMessage. The method returns false
	        // whichever button is chosen.
	        if (CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, vertex))
	        {
	            if (_messageBoxServiceFactory.Invoke().Show(message, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
	            {
	                Messenger.Default.Send(new ShowEditAreaMessage());
	            }

	            return false;
	        }

	        return true;
	    }

	    #endregion Private methods
    }
}
