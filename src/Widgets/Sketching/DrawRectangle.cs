/*
 * Lets the user draw a rectangle on the draw surface with two left clicks. The first click fixes
 * one corner and mouse moves drag the opposite corner of a CanvasRectangle. The second click
 * reports an Envelope through OnDrawCompleted, and right click or Escape discards the rectangle.
 * Screen points are converted with DrawMap.ScreenToMap directly, without the GetPreliminaryVertex
 * lookup the other sketch tools use. Whether drawing is under way is tied to the canvas rectangle
 * existing.
 */
#region

using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Controls.Canvas;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

#endregion

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    public class DrawRectangle : DrawBase
    {
        private readonly GalbevexDrawCanvas _drawSurface;
        private CanvasRectangle _rectangle;
        
        /// <summary>
        /// A non-null rectangle means the first corner has been set.
        /// </summary>
        private bool IsDrawing => _rectangle != null;


        public DrawRectangle(IMapControl mapControl, ISnapManager snapManager) : base(mapControl, snapManager)
        {
            _drawSurface = mapControl.DrawSurface;
        }

        protected override void ActivateCore(bool useSnapping)
        {
            _drawSurface.Cursor = CustomCursors.Cross;
            _drawSurface.LeftMouseClick += _drawSurface_LeftMouseClick;
            _drawSurface.MouseMove += _drawSurface_MouseMove;
            _drawSurface.RightMouseClick += _drawSurface_RightMouseClick;
            _drawSurface.KeyDown += _drawSurface_KeyDown;
            _drawSurface.Visibility = Visibility.Visible;
        }

        protected override void DeactivateCore()
        {
            if (IsDrawing)
            {
                ClearRectangle();
            }
            _drawSurface.Visibility = Visibility.Hidden;
            _drawSurface.Cursor = Cursors.Arrow;
            _drawSurface.LeftMouseClick -= _drawSurface_LeftMouseClick;
            _drawSurface.MouseMove -= _drawSurface_MouseMove;
            _drawSurface.RightMouseClick -= _drawSurface_RightMouseClick;
            _drawSurface.KeyDown -= _drawSurface_KeyDown;
        }

        /// <summary>
        /// Empty override, so no symbol check is done for rectangle drawing.
        /// </summary>
        protected override void ValidateDrawSymbol(Symbol symbol)
        {
        }

        private void _drawSurface_LeftMouseClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsDrawing)
            {
                StartRectangle(DrawMap.ScreenToMap(e.GetPosition(DrawMap)));
            }
            else
            {
                // Any second click ends the rectangle, even if the mouse has not moved and both
                // corners are the same point.
                EndRectangle();
            }
        }

        private void _drawSurface_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDrawing)
            {
                UpdateRectangle(DrawMap.ScreenToMap(e.GetPosition(DrawMap)));
            }
        }

        private void _drawSurface_RightMouseClick(object sender, MouseButtonEventArgs e)
        {
            if (IsDrawing)
            {
                ClearRectangle();
            }
        }

        private void _drawSurface_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && IsDrawing)
            {
                ClearRectangle();
            }
        }

        private void StartRectangle(MapPoint mapPoint)
        {
            // Start and End begin at the same point, giving a zero-size rectangle until the mouse
            // moves.
            _rectangle = new CanvasRectangle(mapPoint, mapPoint);
            _drawSurface.CanvasGeometry.Add(_rectangle);
            _drawSurface.Cursor = CustomCursors.CrossRotated;
        }

        private void UpdateRectangle(MapPoint mapPoint)
        {
            // Only End follows the cursor; Start stays at the first click.
            _rectangle.End.MoveTo(mapPoint);
        }

        private void EndRectangle()
        {
            // Both corners are read before ClearRectangle sets _rectangle to null, which is why
            // ClearRectangle runs only after OnDrawCompleted.
            var envelope = new Envelope(_rectangle.Start.AsMapPoint(), _rectangle.End.AsMapPoint())
            {
                SpatialReference = DrawMap.SpatialReference
            };
            OnDrawCompleted(envelope);
            ClearRectangle();
        }

        private void ClearRectangle()
        {
            _drawSurface.CanvasGeometry.Remove(_rectangle);
            _drawSurface.Cursor = CustomCursors.Cross;
            _rectangle = null;
        }
    }
}
