/*
 * Lets the user sketch a polyline on the map's draw surface. Each left click adds a vertex from
 * the base class's GetPreliminaryVertex, and a rubber-band CanvasLine follows the cursor from the
 * last vertex. A double click, right click or Escape finishes or discards the line. ActivateCore
 * hooks the mouse and key handlers and adds a temporary graphic whose path is the same
 * PointCollection the clicks fill; DeactivateCore unhooks them and removes the graphic. A
 * DrawingOutOfBoundsException captures the mouse, and mouse moves then go to
 * CheckForDrawCanvasMouseRelease. The finished line goes out through OnDrawCompleted and segment
 * changes through OnActiveSegmentChanged.
 */
#region

using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Controls.Canvas;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

#endregion

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    internal class DrawLineCanvas : DrawBase
    {
        /// <summary>
        /// True from the first added vertex until ClearPolyline. It gates the mouse-move preview,
        /// right click and Escape.
        /// </summary>
        private bool _isPolylineStarted;
        private PointCollection _currentPointCollection;

        private ESRI.ArcGIS.Client.Graphic _temporaryLineGraphic;


       
        private readonly GalbevexDrawCanvas _drawSurface;

        public DrawLineCanvas(IMapControl mapControl, ISnapManager snapManager) : base(mapControl, snapManager)
        {
            _drawSurface = mapControl.DrawSurface;
        }

        protected override void ActivateCore(bool useSnapping)
        {
           
            _currentPointCollection = new PointCollection();
            // The path holds the same instance as _currentPointCollection, not a copy, so vertices
            // added by AddVertexToLine become part of this graphic's geometry without rebuilding
            // it.
            _temporaryLineGraphic = new ESRI.ArcGIS.Client.Graphic
            {
                Geometry = new Polyline
                {
                    Paths = new System.Collections.ObjectModel.ObservableCollection<PointCollection>
                    {
                        _currentPointCollection
                    },
                    SpatialReference = DrawMap.SpatialReference
                },
                Symbol = DrawSymbol
            };
            DrawingLayer.Graphics.Add(_temporaryLineGraphic);

            _drawSurface.Cursor = CustomCursors.Cross;
            _drawSurface.LeftMouseClick += _drawSurface_LeftMouseClick;
            _drawSurface.LeftMouseDoubleClick += _drawSurface_LeftMouseDoubleClick;
            _drawSurface.RightMouseClick += _drawSurface_RightMouseClick;
            _drawSurface.MouseMove += _drawSurface_MouseMove;
            _drawSurface.Visibility = Visibility.Visible;
            _drawSurface.KeyDown += _drawSurface_KeyDown;
        }

        protected override void DeactivateCore()
        {
            _drawSurface.Visibility = Visibility.Hidden;

            _drawSurface.Cursor = Cursors.Arrow;
            _drawSurface.LeftMouseClick -= _drawSurface_LeftMouseClick;
            _drawSurface.LeftMouseDoubleClick -= _drawSurface_LeftMouseDoubleClick;
            _drawSurface.RightMouseClick -= _drawSurface_RightMouseClick;
            _drawSurface.MouseMove -= _drawSurface_MouseMove;
            _drawSurface.KeyDown -= _drawSurface_KeyDown;

            // This must run before the collection is nulled, because ClearPolyline calls Clear on
            // it and removes the active segment.
            ClearPolyline();

            DrawingLayer.Graphics.Remove(_temporaryLineGraphic);
            _temporaryLineGraphic = null;
            _currentPointCollection = null;
        }

        /// <summary>
        /// Set when a single click arrives while the mouse is captured, so that the matching double
        /// click is then ignored. It is reset after the next vertex-add completes.
        /// </summary>
        private bool _hasCapturedSingleClick;
        /// <summary>
        /// The latest vertex-add, which the double-click handler awaits before it counts vertices.
        /// </summary>
        private Task _addVertexToLineTask;
        private CanvasLine _activeSegment;

        private async void _drawSurface_LeftMouseClick(object sender, MouseButtonEventArgs e)
        {
            if (_drawSurface.IsMouseCaptured)
            {
                _hasCapturedSingleClick = true;
                return;
            }

            var cursorPosition = e.GetPosition(DrawMap);
            try
            {
                _addVertexToLineTask = AddVertexToLine(cursorPosition);
                await _addVertexToLineTask;
                _hasCapturedSingleClick = false;
                // Re-reads the mouse position instead of reusing the click point, so the rubber
                // band ends where the cursor is once the awaited add has finished.
                await UpdateActiveSegment(Mouse.GetPosition(DrawMap));
            }
            catch (TaskCanceledException) {}
            catch (DrawingOutOfBoundsException)
            {
                // No vertex was added in this case. Capturing the mouse routes later moves to
                // CheckForDrawCanvasMouseRelease in the MouseMove handler.
                _drawSurface.CaptureMouse();
            }
        }

        private async void _drawSurface_LeftMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_drawSurface.IsMouseCaptured && _hasCapturedSingleClick)
            {
                return;
            }

            try
            {
                // Waiting for a pending vertex-add lets the count below include it. With one
                // earlier vertex plus the pending one the count is 2 and the line ends; with only
                // the pending one it is 1 and drawing goes on.
                await Task.WhenAll(_addVertexToLineTask);
                if (_currentPointCollection.Count > 1)
                {
                    EndPolyline();
                }
            }
            catch (DrawingOutOfBoundsException)
            {
                // ignored; the single-click handler already captured the mouse
            }
            catch (TaskCanceledException)
            {
                // ignored
            }            
        }

        private void _drawSurface_RightMouseClick(object sender, MouseButtonEventArgs e)
        {
            if (_drawSurface.IsMouseCaptured)
            {
                return;
            }

            // Acts only when the snap manager reports fewer than two snap vertices. Then two or
            // more vertices finish the line, and a lone vertex is discarded.
            if (_isPolylineStarted && SnapManager.TotalSnapVerticesCount < 2)
            {
                if (_currentPointCollection.Count > 1)
                {
                    EndPolyline();
                }
                else
                {
                    ClearPolyline();
                }
            }
        }

        private async void _drawSurface_MouseMove(object sender, MouseEventArgs e)
        {
            var cursorPosition = e.GetPosition(DrawMap);

            if (_drawSurface.IsMouseCaptured)
            {
                CheckForDrawCanvasMouseRelease(cursorPosition);
                return;
            }


            // No preview is shown before the first vertex, and none while the left button is held.
            if (!_isPolylineStarted || e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            try
            { 
                await UpdateActiveSegment(cursorPosition);
            }
            catch (TaskCanceledException)
            {
                // ignored
            }
        }

        private void _drawSurface_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _isPolylineStarted)
            {
                if (_currentPointCollection.Count > 1)
                {
                    EndPolyline();
                }
                else
                {
                    ClearPolyline();
                }
            }
        }

        private async Task AddVertexToLine(Point cursorPosition)
        {
            var nextVertex = await GetPreliminaryVertex(cursorPosition, true, false);
            _currentPointCollection.Add(nextVertex);
            // Once the line has exactly three vertices, the first vertex is handed to the snap
            // manager as an extra snap point. ClearPolyline removes it again through
            // ClearAdditionalSnapPoints.
            if (_currentPointCollection.Count == 3)
                {
                SnapManager.AddAdditionalSnapPoint(_currentPointCollection[0]);
                }
            if (!_isPolylineStarted)
                {
                _isPolylineStarted = true;
                // The first vertex creates the rubber-band segment as a zero-length line and
                // switches the cursor.
                _activeSegment = new CanvasLine(nextVertex, nextVertex);
                _drawSurface.CanvasGeometry.Add(_activeSegment);
                _drawSurface.Cursor = CustomCursors.CrossRotated;
            }
            // Both ends jump to the new vertex, so the segment restarts from the latest vertex.
            // UpdateActiveSegment then stretches only End toward the cursor.
            _activeSegment.Start.MoveTo(nextVertex);
            _activeSegment.End.MoveTo(nextVertex);
        }

        private async Task UpdateActiveSegment(Point cursorPosition)
        {
            var preliminaryVertex = await GetPreliminaryVertex(cursorPosition, false, true);
            // The segment can be gone by the time the await finishes, for example if Escape ran
            // ClearPolyline meanwhile.
            if (_activeSegment == null)
            {
                return;
            }
            _activeSegment.End.MoveTo(preliminaryVertex);
            OnActiveSegmentChanged(_activeSegment.Start.AsMapPoint(), _activeSegment.End.AsMapPoint());
        }

        private void EndPolyline()
        {
            // Copies the points because ClearPolyline empties the shared _currentPointCollection
            // next. Without the copy, the reported polyline's path would be emptied too.
            var polyline = new Polyline
            {
                Paths = new System.Collections.ObjectModel.ObservableCollection<PointCollection>
                {
                    new PointCollection(_currentPointCollection)
                },
                SpatialReference = DrawMap.SpatialReference
            };
            ClearPolyline();
            OnDrawCompleted(polyline);
        }

        private void ClearPolyline()
        {
            _drawSurface.Cursor = CustomCursors.Cross;
            _drawSurface.CanvasGeometry.Remove(_activeSegment);
            _activeSegment = null;
            _currentPointCollection.Clear();
            _isPolylineStarted = false;
            SnapManager.ClearAdditionalSnapPoints();
            // Reports null start and end, so no active segment remains.
            OnActiveSegmentChanged(null, null);
        }
    }
}
