/*
 * Lets the user sketch a polygon on the draw surface. The first left click starts it, later clicks
 * add vertices, a double click closes and reports it, and right click or Escape discards it. While
 * drawing, two CanvasLines preview the open edges: one from the last vertex to the cursor, and one
 * from the cursor back to the first vertex. The clicked vertices live in one PointCollection that
 * is also the path of a temporary outline graphic, and IsDrawing is derived from that collection
 * being non-empty. ActivateCore and DeactivateCore hook and unhook the handlers and add and remove
 * the outline graphic.
 */
#region

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Controls.Canvas;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

#endregion

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    public class DrawPolygon : DrawBase
    {
        private readonly GalbevexDrawCanvas _drawSurface;

        /// <summary>
        /// Clicked vertices in order. This collection is shared with the outline graphic, and
        /// emptying it in ClearPolygon is what ends IsDrawing.
        /// </summary>
        private PointCollection _polygonPointCollection;

        private Graphic _temporaryPolygonLineGraphic;
        /// <summary>
        /// Runs from the last vertex to the cursor. AddVertex moves its Start and UpdateLastSegment
        /// moves its End.
        /// </summary>
        private CanvasLine _segmentToCursor;
        /// <summary>
        /// Runs from the cursor back to the first vertex. Only its Start follows the cursor; its
        /// End stays at the start vertex.
        /// </summary>
        private CanvasLine _segmentFromCursor;

        private bool IsDrawing
        {
            get { return _polygonPointCollection.Any(); }
        }

        public DrawPolygon(IMapControl mapControl, ISnapManager snapManager) : base(mapControl, snapManager)
        {
            _drawSurface = mapControl.DrawSurface;
        }

        protected override void ActivateCore(bool useSnapping)
        {
            _drawSurface.Cursor = CustomCursors.Cross;
            _drawSurface.LeftMouseClick += _drawSurface_LeftMouseClick;
            _drawSurface.LeftMouseDoubleClick += _drawSurface_LeftMouseDoubleClick;
            _drawSurface.MouseMove += _drawSurface_MouseMove;
            _drawSurface.RightMouseClick += _drawSurface_RightMouseClick;
            _drawSurface.KeyDown += _drawSurface_KeyDown;
            _drawSurface.Visibility = Visibility.Visible;

            _polygonPointCollection = new PointCollection();

            // The outline uses a fixed one-pixel line in the system window-frame colour rather
            // than DrawSymbol.
            _temporaryPolygonLineGraphic = new Graphic
            {
                Geometry = new Polyline
                {
                    Paths = new ObservableCollection<PointCollection>
                    {
                        _polygonPointCollection
                    },
                    SpatialReference = DrawMap.SpatialReference
                },
                Symbol = new SimpleLineSymbol(SystemColors.WindowFrameBrush.Color, 1.0)
            };
            DrawingLayer.Graphics.Add(_temporaryPolygonLineGraphic);
        }

        protected override void DeactivateCore()
        {
            // Clearing first removes the preview lines from the canvas while the fields still
            // point at them.
            if (IsDrawing)
            {
                ClearPolygon();
            }
            _drawSurface.Visibility = Visibility.Hidden;

            _drawSurface.Cursor = Cursors.Arrow;
            _drawSurface.LeftMouseClick -= _drawSurface_LeftMouseClick;
            _drawSurface.LeftMouseDoubleClick -= _drawSurface_LeftMouseDoubleClick;
            _drawSurface.MouseMove -= _drawSurface_MouseMove;
            _drawSurface.RightMouseClick -= _drawSurface_RightMouseClick;
            _drawSurface.KeyDown -= _drawSurface_KeyDown;

            DrawingLayer.Graphics.Remove(_temporaryPolygonLineGraphic);
            _temporaryPolygonLineGraphic = null;
            _polygonPointCollection = null;
        }

        /// <summary>
        /// Empty override, so no symbol check is done for polygon drawing.
        /// </summary>
        protected override void ValidateDrawSymbol(Symbol symbol)
        {
        }

        private async void _drawSurface_LeftMouseClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsDrawing)
            {
                await StartPolygon(e.GetPosition(DrawMap));
            }
            else
            {
                await AddVertex(e.GetPosition(DrawMap));
            }
        }

        private void _drawSurface_LeftMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Closes the polygon as soon as at least one vertex exists; the vertex count is not
            // checked here.
            if (IsDrawing)
            {
                EndPolygon();
            }
        }

        private async void _drawSurface_MouseMove(object sender, MouseEventArgs e)
        {
            var cursorPosition = e.GetPosition(DrawMap);

            // While the mouse is captured after an out-of-bounds click, moves only feed
            // CheckForDrawCanvasMouseRelease and the preview stays still.
            if (_drawSurface.IsMouseCaptured)
            {
                CheckForDrawCanvasMouseRelease(cursorPosition);
                return;
            }

            if (!IsDrawing)
            {
                return;
            }

            await UpdateLastSegment(cursorPosition);
        }

        private void _drawSurface_RightMouseClick(object sender, MouseButtonEventArgs e)
        {
            if (_drawSurface.IsMouseCaptured)
            {
                return;
            }

            if (IsDrawing)
            {
                ClearPolygon();
            }
        }

        private void _drawSurface_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && IsDrawing)
            {
                ClearPolygon();
            }
        }

        private async Task StartPolygon(Point cursorPosition)
        {
            try
            {
                // Both preview lines start as zero-length lines at this vertex until the mouse
                // moves.
                var startVertex = await GetPreliminaryVertex(cursorPosition, true, false);
                _polygonPointCollection.Add(startVertex);
                _segmentToCursor = new CanvasLine(startVertex, startVertex);
                _segmentFromCursor = new CanvasLine(startVertex, startVertex);
                _drawSurface.Cursor = CustomCursors.CrossRotated;
                _drawSurface.CanvasGeometry.Add(_segmentToCursor);
                _drawSurface.CanvasGeometry.Add(_segmentFromCursor);
            }
            catch (TaskCanceledException) {}
            catch (DrawingOutOfBoundsException)
            {
                // No vertex was added, so IsDrawing stays false and the next click tries
                // StartPolygon again.
                _drawSurface.CaptureMouse();
            }
        }

        private async Task AddVertex(Point cursorPosition)
        {
            try
            {
                var nextVertex = await GetPreliminaryVertex(cursorPosition, true, false);
                // Escape, right click or deactivation can run during the await and null these
                // fields. This check keeps a late result out of a cleared sketch.
                if (_polygonPointCollection == null || _segmentToCursor == null) return;
                _polygonPointCollection.Add(nextVertex);
                // Only the to-cursor segment is re-anchored; the from-cursor segment keeps ending
                // at the first vertex.
                _segmentToCursor.Start.MoveTo(nextVertex);
            }
            catch (TaskCanceledException) { }
            catch (DrawingOutOfBoundsException)
            {
                _drawSurface.CaptureMouse();
            }
        }

        private async Task UpdateLastSegment(Point cursorPosition)
        {
            var nextVertex = await GetPreliminaryVertex(cursorPosition, false, true);
            if (_segmentToCursor == null || _segmentFromCursor == null) return;
            _segmentToCursor.End.MoveTo(nextVertex);
            _segmentFromCursor.Start.MoveTo(nextVertex);
        }

        private void EndPolygon()
        {
            // Closes the ring by repeating the first vertex: clicks A, B, C give the ring A, B, C,
            // A.
            _polygonPointCollection.Add(_polygonPointCollection[0]);
            // The ring is a copy because ClearPolygon empties the shared collection next. Without
            // the copy, the reported polygon's ring would be emptied too.
            var polygon = new Polygon
            {
                Rings = new ObservableCollection<PointCollection>
                {
                    new PointCollection(_polygonPointCollection)
                },
                SpatialReference = DrawMap.SpatialReference
            };
            ClearPolygon();
            OnDrawCompleted(polygon);
        }

        private void ClearPolygon()
        {
            _polygonPointCollection.Clear();
            _drawSurface.CanvasGeometry.Remove(_segmentToCursor);
            _drawSurface.CanvasGeometry.Remove(_segmentFromCursor);
            _drawSurface.Cursor = CustomCursors.Cross;
            _segmentToCursor = null;
            _segmentFromCursor = null;
        }
    }
}
