/*
 * Draws geometries over a map: each CanvasGeometry in the bound collection gets a shape child,
 * tracked in a dictionary so that later changes and removals find it. The canvas listens to the
 * collection, to each geometry's CoordinatesChanged and to the map's ExtentChanging, and on each
 * it converts map coordinates to screen positions with Map.MapToScreen and moves line and
 * rectangle shapes. Line endpoints off the canvas are pulled to where the line crosses the canvas
 * edge, while rectangles only clamp their start at zero. Mouse button presses are passed on as
 * click or double-click events unless Ctrl is held, and key handlers are routed to the main
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ESRI.ArcGIS.Client;
using Welnevel.Ted.Editor.Helpers;

namespace Welnevel.Ted.Editor.Controls.Canvas
{
    public class GalbevexDrawCanvas : System.Windows.Controls.Canvas
    {
        #region Dependency Properties

        public static readonly DependencyProperty MapProperty =
           DependencyProperty.Register("Map", typeof(ESRI.ArcGIS.Client.Map), typeof(GalbevexDrawCanvas),
           new UIPropertyMetadata(null, OnMapPropertyChanged));

        public static readonly DependencyProperty CanvasGeometryProperty =
           DependencyProperty.Register("CanvasGeometry", typeof(ObservableCollection<CanvasGeometry>),
           typeof(GalbevexDrawCanvas), new UIPropertyMetadata(OnCanvasGeometryPropertyChanged));

        #endregion

        /// <summary>
        /// Maps each tracked geometry to the shape added for it in Children; the add and remove
        /// helpers keep the two in step.
        /// </summary>
        private readonly IDictionary<CanvasGeometry, Shape> _geometries;

        #region Events Handling

        public event EventHandler<MouseButtonEventArgs> LeftMouseClick;

        public event EventHandler<MouseButtonEventArgs> LeftMouseDoubleClick;

        public event EventHandler<MouseButtonEventArgs> RightMouseClick;

        public event EventHandler<MouseButtonEventArgs> RightMouseDoubleClick;

        //Key events fired by window because canvas doesn't accept focus
        public event KeyEventHandler KeyDown
        {
            // Handlers attach to whichever window is MainWindow at subscribe time, and removal
            // works only while that same window is still MainWindow.
            add { System.Windows.Application.Current.MainWindow.KeyDown += value; }
            remove { System.Windows.Application.Current.MainWindow.KeyDown -= value; }
        }

        #endregion

        #region Constructor
        
        public GalbevexDrawCanvas() : base()
        {
            // The new collection is empty, so the change callback's add loop never reaches
            // _geometries, which is only assigned on the next line.
            CanvasGeometry = new ObservableCollection<CanvasGeometry>();

            _geometries = new Dictionary<CanvasGeometry, Shape>();
            MouseLeftButtonDown += GalbevexDrawCanvas_MouseLeftButtonDown;
            MouseRightButtonDown += GalbevexDrawCanvas_MouseRightButtonDown;
        }

        #endregion

        #region Map

        public ESRI.ArcGIS.Client.Map Map 
        {
            get { return (ESRI.ArcGIS.Client.Map)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        private static void OnMapPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GalbevexDrawCanvas)d).OnMapChanged(e);
        }

        /// <summary>
        /// Moves the ExtentChanging subscription from the old map to the new one, so only the
        /// current map drives recalculation; a null map in either slot is skipped.
        /// </summary>
        protected void OnMapChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (ESRI.ArcGIS.Client.Map)e.OldValue;
            var newValue = (ESRI.ArcGIS.Client.Map)e.NewValue;

            if (newValue != null)
            {
                newValue.ExtentChanging += Map_ExtentChanging;
            }

            if (oldValue != null)
            {
                oldValue.ExtentChanging -= Map_ExtentChanging;
            }
        }

        #endregion

        #region CanvastGeometry

        public ObservableCollection<CanvasGeometry> CanvasGeometry
        {
            get { return (ObservableCollection<CanvasGeometry>)GetValue(CanvasGeometryProperty); }
            set { SetValue(CanvasGeometryProperty, value); }
        }

        private static void OnCanvasGeometryPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GalbevexDrawCanvas)d).OnCanvasGeometryChanged(e);
        }

        /// <summary>
        /// Adds shapes for every item of the new collection and starts listening to it, then stops
        /// listening to the old one and removes its shapes, so the shapes follow whichever
        /// collection is bound.
        /// </summary>
        protected void OnCanvasGeometryChanged(DependencyPropertyChangedEventArgs e)
        {
            var newValue = (ObservableCollection<CanvasGeometry>)e.NewValue;
            var oldValue = (ObservableCollection<CanvasGeometry>)e.OldValue;

            if (newValue != null) 
            {
                AddGeometryToCanvas(newValue);
                newValue.CollectionChanged += CanvasGeometry_CollectionChanged;
            }

            if (oldValue != null)
            {
                oldValue.CollectionChanged -= CanvasGeometry_CollectionChanged;
                RemoveGeometryFromCanvas(oldValue);
            }
        }

        /// <summary>
        /// For Reset, OldItems is null, so every tracked geometry is removed from the canvas and
        /// the dictionary instead.
        /// </summary>
        private void CanvasGeometry_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveGeometryFromCanvas(new List<CanvasGeometry>(_geometries.Keys));
            }
            // For other actions OldItems and NewItems carry the affected items, e.g. a Replace
            // removes the old item's shape and adds one for the new item; a null list is treated
            // as empty by both helpers.
            RemoveGeometryFromCanvas(e.OldItems);
            AddGeometryToCanvas(e.NewItems);
        }

        #endregion

        #region Mouse Events Handling

        /// <summary>
        /// With Ctrl held the press is ignored. ClickCount 2 is marked handled, so later handlers
        /// on its route skip it, and is raised as LeftMouseDoubleClick; any other count, including
        /// 3, raises LeftMouseClick.
        /// </summary>
        public void GalbevexDrawCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                e.Handled = true;
            }

            FireMouseButtonEvent(e.ClickCount == 2 ? LeftMouseDoubleClick : LeftMouseClick, e);
        }

        /// <summary>
        /// Same Ctrl rule and click-count choice as the left button, but the double click is not
        /// marked handled.
        /// </summary>
        private void GalbevexDrawCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }
            FireMouseButtonEvent(e.ClickCount == 2 ? RightMouseDoubleClick : RightMouseClick, e);
        }
        
        #endregion

        /// <summary>
        /// Every pan or zoom step re-projects all tracked geometries, since their screen positions
        /// depend on the extent.
        /// </summary>
        private void Map_ExtentChanging(object sender, ESRI.ArcGIS.Client.ExtentEventArgs e)
        {
            foreach (var geometry in _geometries)
            {
                RecalculateGeometryCoordinates(geometry.Key);
            }
        }

        private void canvasGeometry_CoordinatesChanged(object sender, EventArgs e)
        {
            // MapToScreen needs a map; without one the shape keeps its last position until a later
            // extent or coordinate change.
            if (Map == null)
            {
                return;
            }

            RecalculateGeometryCoordinates((CanvasGeometry)sender);
        }

        /// <summary>
        /// Points are left where they are; lines and rectangles are recomputed and other types fall
        /// through unchanged. The casts assume ToShape produced a Line for a CanvasLine and a
        /// four-point Polygon for a CanvasRectangle.
        /// </summary>
        private void RecalculateGeometryCoordinates(CanvasGeometry geometry)
        {
            var point = geometry as CanvasPoint;
            if (point != null)
            {
                return;
            }

            var line = geometry as CanvasLine;
            if (line != null)
            {
                RecalculateLineCoordinates(line, (Line)_geometries[line]);
                return;
            }

            var rect = geometry as CanvasRectangle;
            if (rect != null)
            {
                RecalculateRectangleCoordinates(rect, (Polygon)_geometries[rect]);
            }
        }

        /// <summary>
        /// Each endpoint is clipped against the line through the other one. E.g. on a 200 by 100
        /// canvas, start (-50, 50) and end (150, 50) give a start of (0, 50), the end stays put,
        /// and the stored end becomes (149, 49) after the one-unit pull-back.
        /// </summary>
        private void RecalculateLineCoordinates(CanvasLine canvasLine, Line line)
        {
            var start = Map.MapToScreen(canvasLine.Start.AsMapPoint());

            var end = Map.MapToScreen(canvasLine.End.AsMapPoint());

            var startNormalized = NormalizeCoordinates(start, end);

            var endNormalized = NormalizeCoordinates(end, start);

            line.X1 = startNormalized.X;
            line.Y1 = startNormalized.Y;

            line.X2 = endNormalized.X - 1;
            line.Y2 = endNormalized.Y - 1;
        }

        /// <summary>
        /// Only the start is clamped at zero; the end is used as projected. E.g. start (-10, 20)
        /// and end (100, 80) give corners (0, 20), (100, 20), (99, 79) and (0, 80), the third
        /// pulled back one unit like a line end. The polygon must already hold four points.
        /// </summary>
        private void RecalculateRectangleCoordinates(CanvasRectangle canvasRect, Polygon polygon)
        {
            var start = Map.MapToScreen(canvasRect.Start.AsMapPoint());
            
            var end = Map.MapToScreen(canvasRect.End.AsMapPoint());

            var normStart = new Point(start.X < 0 ? 0 : start.X, start.Y < 0 ? 0 : start.Y);

            polygon.Points[0] = new Point(normStart.X, normStart.Y);
            polygon.Points[1] = new Point(end.X, normStart.Y);
            polygon.Points[2] = new Point(end.X - 1, end.Y - 1);
            polygon.Points[3] = new Point(normStart.X, end.Y);
        }

        /// <summary>
        /// Handlers get a new argument object built from the original's device, timestamp, button
        /// and stylus, so marking it handled does not touch the original event.
        /// </summary>
        private void FireMouseButtonEvent(EventHandler<MouseButtonEventArgs> eventHandler, MouseButtonEventArgs e)
        {
            var mouseEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice);

            if (eventHandler != null)
            {
                eventHandler(this, mouseEvent);
            }
        }

        /// <summary>
        /// Subscribes to each geometry's coordinate changes once its shape is in place.
        /// Dictionary.Add throws if the same geometry is added twice; null input adds nothing.
        /// </summary>
        private void AddGeometryToCanvas(IEnumerable geometryToAdd)
        {
            foreach (CanvasGeometry geometry in geometryToAdd ?? new List<CanvasGeometry>())
            {
                var shape = geometry.ToShape();

                _geometries.Add(geometry, shape);
                Children.Add(shape);
                geometry.CoordinatesChanged += canvasGeometry_CoordinatesChanged;
            }
        }

        /// <summary>
        /// Each geometry must already be tracked, since the dictionary indexer throws for an
        /// unknown key; its shape leaves Children and its handler is removed.
        /// </summary>
        private void RemoveGeometryFromCanvas(IEnumerable geometryToRemove)
        {
            foreach (CanvasGeometry geometry in geometryToRemove ?? new List<CanvasGeometry>())
            {
                Children.Remove(_geometries[geometry]);
                _geometries.Remove(geometry);
                geometry.CoordinatesChanged -= canvasGeometry_CoordinatesChanged;
            }
        }

        /// <summary>
        /// Point is a struct, so the argument is a copy. Y is clipped first against 0 or
        /// ActualHeight, then X against 0 or ActualWidth, each time moving along the line through
        /// the other point; the second step starts from the already moved point, so a point beyond
        /// a corner can be moved twice.
        /// </summary>
        private System.Windows.Point NormalizeCoordinates(System.Windows.Point pointToNormalize, System.Windows.Point anotherPointOnLine)
        {
            
            if (pointToNormalize.Y < 0)
            {
                pointToNormalize.X = GetIntersectionWithXAxis(pointToNormalize, anotherPointOnLine).X;
                pointToNormalize.Y = 0;
            }
            else if (pointToNormalize.Y > ActualHeight)
            {
                var intersection = GetIntersectionWithYMaxAxis(pointToNormalize, anotherPointOnLine, ActualHeight);
                pointToNormalize.X = intersection.X;
                pointToNormalize.Y = intersection.Y;
            }

            if (pointToNormalize.X < 0)
            {
                var intersection = GetIntersectionWithYAxis(pointToNormalize, anotherPointOnLine);
                pointToNormalize.X = 0;
                pointToNormalize.Y = intersection.Y;
            }
            else if (pointToNormalize.X > ActualWidth)
            {
                var intersection = GetIntersectionWithXMaxAxis(pointToNormalize, anotherPointOnLine, ActualWidth);
                pointToNormalize.X = intersection.X;
                pointToNormalize.Y = intersection.Y;
            }

            return new Point(pointToNormalize.X, pointToNormalize.Y);
        }

        private System.Windows.Point GetIntersectionWithXAxis(Point startLine, Point endLine)
        {
            var lineEquation = GeometryUtils.GetLineEquationCoeficients(startLine, endLine);
            // Uses the line written as Item1*x + Item2*y = Item3, with y = 0; for a horizontal
            // line Item1 is zero, so the start X is kept.
            if (lineEquation.Item1 == 0)
            {
                return new Point(startLine.X, 0);
            }
            return new Point(lineEquation.Item3 / lineEquation.Item1, 0);
        }

        /// <summary>
        /// Solves Item1*x + Item2*yMax = Item3 for x; e.g. coefficients (1, 1, 150) with yMax 100
        /// give (50, 100). A zero Item1 keeps the start X.
        /// </summary>
        private System.Windows.Point GetIntersectionWithYMaxAxis(Point startLine, Point endLine, double yMax)
        {
            var lineEquation = GeometryUtils.GetLineEquationCoeficients(startLine, endLine);
            if (lineEquation.Item1 == 0)
            {
                return new Point(startLine.X, yMax);
            }
            return new Point((lineEquation.Item3 - lineEquation.Item2 * yMax) / lineEquation.Item1, yMax);
        }

        private System.Windows.Point GetIntersectionWithYAxis(Point startLine, Point endLine)
        {
            var lineEquation = GeometryUtils.GetLineEquationCoeficients(startLine, endLine);
            // Same form with x = 0; Item2 is zero for a vertical line, so the start Y is kept.
            if (lineEquation.Item2 == 0)
            {
                return new Point(0, startLine.Y);
            }
            var y = lineEquation.Item3 / lineEquation.Item2;
            return new Point(0, y);
        }
        
        /// <summary>
        /// Solves for y at x = xMax as (Item3 - Item1*xMax) / Item2; e.g. coefficients (1, 2, 300)
        /// with xMax 200 give (200, 50). A zero Item2 keeps the start Y.
        /// </summary>
        private System.Windows.Point GetIntersectionWithXMaxAxis(Point startLine, Point endLine, double xMax)
        {
            var lineEquation = GeometryUtils.GetLineEquationCoeficients(startLine, endLine);
            if (lineEquation.Item2 == 0)
            {
                return new Point(xMax, startLine.Y);
            }
            var y = (lineEquation.Item3 - lineEquation.Item1 * xMax) / lineEquation.Item2;
            return new Point(xMax, y);
        }
    }
}
