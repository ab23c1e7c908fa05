/*
 * Base for map sketch tools: Activate stores the symbol, allowed area, snapping and Z options,
 * optionally turns on vertex snapping and then calls the subclass's ActivateCore to hook its mouse
 * handlers, while Deactivate undoes the same steps and cancels the token source given to the
 * dialogs. Subclasses turn a click or mouse position into a vertex through GetPreliminaryVertex,
 * which prefers the selected snap vertex, rounds to two decimals, checks the allowed area and asks
 * for a Z value by dialog. While such a dialog is open the draw surface holds mouse capture with
 * an arrow cursor. The capture is released when the double-click-time timer ticks, or when
 * CheckForDrawCanvasMouseRelease sees the cursor move away.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using MouseEventArgs = ESRI.ArcGIS.Client.Map.MouseEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using SelectionMode = System.Windows.Controls.SelectionMode;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.Dialogs;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using System.Threading;

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    /// <summary>
    /// Subclasses implement ActivateCore and DeactivateCore, and may override ValidateDrawSymbol to
    /// demand a symbol type, calling the base null check first.
    /// </summary>
    public abstract class DrawBase
    {
        protected readonly ISnapManager SnapManager;
        private readonly IMapControl _mapControl;
        private bool _fillZ;
        /// <summary>
        /// Disabled until SetDrawCanvasMouseCapture starts it; its first tick releases the capture
        /// and stops it, so it fires once per dialog.
        /// </summary>
        private readonly DispatcherTimer _mouseClickTimer;
        /// <summary>
        /// Screen point where the last dialog was opened, used as the origin of the 10 pixel check
        /// in CheckForDrawCanvasMouseRelease.
        /// </summary>
        private Point _cursorPositionWhenShowingDialog;
        /// <summary>
        /// Cursor to put back on the draw surface when mouse capture is released.
        /// </summary>
        private Cursor _drawCanvasCursor;
        /// <summary>
        /// A new source is created on each Activate; its token goes to both dialogs and Deactivate
        /// cancels it.
        /// </summary>
        private CancellationTokenSource _drawingCancellationTokenSource;
        public bool IsActive { get; private set; }
        protected bool SnapingAllowed { get; private set; }
        protected GraphicsLayer DrawingLayer { get; private set; }
        protected Map DrawMap
        {
            get { return _mapControl.Map; }
        }
        protected Symbol DrawSymbol { get; private set; }

        /// <summary>
        /// Returns the system double-click interval in milliseconds, used as the timer interval.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        protected DrawBase(IMapControl mapControl, ISnapManager snapManager)
        {
            _mapControl = mapControl;
            SnapManager = snapManager;
            // Bound to the dispatcher of the thread running the constructor, so the tick runs on
            // that thread.
            _mouseClickTimer = new DispatcherTimer(
                TimeSpan.FromMilliseconds(GetDoubleClickTime()),
                DispatcherPriority.Background,
                _mouseClickTimer_Tick,
                Dispatcher.CurrentDispatcher)
            { IsEnabled = false };
        }

        public void Activate(Symbol symbol, Polygon allowedDrawArea, bool useSnapping = true, bool fillZ = true)
        {
            // A second Activate while active is ignored and keeps the earlier symbol, area and
            // options.
            if (IsActive)
            {
                return;
            }

            DrawingLayer = _mapControl.DrawingLayer;
            SnapingAllowed = useSnapping;
            AllowedDrawArea = allowedDrawArea;
            _fillZ = fillZ;
            // Runs before IsActive is set, so an invalid symbol throws and the tool stays
            // inactive.
            ValidateDrawSymbol(symbol);
            DrawSymbol = symbol;
            _drawingCancellationTokenSource = new CancellationTokenSource();

            if (SnapingAllowed)
            {
                SnapManager.EnableSnapping(SnapMode.Vertices, SnapLayersMode.SnappablesOnly, false);
            }

            ActivateCore(SnapingAllowed);
            // Read after ActivateCore, so it holds whatever cursor the draw surface has once the
            // subclass is set up.
            _drawCanvasCursor = _mapControl.DrawSurface.Cursor;
            IsActive = true;
        }

        public void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            // Cancelled first, so a vertex still waiting on a Z or point picker dialog gets a
            // cancellation that the subclass handlers catch.
            _drawingCancellationTokenSource.Cancel();
            DrawSymbol = null;
            AllowedDrawArea = null;

            // SnapingAllowed still holds the value from Activate, so snapping is only disabled if
            // it was enabled.
            if (SnapingAllowed)
            {
                SnapManager.DisableSnapping();
            }

            DeactivateCore();
            _drawCanvasCursor = null;
            DrawingLayer = null;
            IsActive = false;
        }

        protected abstract void ActivateCore(bool useSnapping);
        protected abstract void DeactivateCore();

        public event EventHandler<SketchCompletedEventArgs> DrawCompleted;
        public event EventHandler<SketchActiveSegmentChangedEventArgs> ActiveSegmentChanged;
        public event EventHandler DrawingOutsideDrawArea;

        protected void OnDrawCompleted(Geometry result)
        {
            var handler = DrawCompleted;
            if (handler != null)
            {
                handler(this, new SketchCompletedEventArgs(result));
            }
        }

        protected void OnActiveSegmentChanged(MapPoint start, MapPoint end)
        {
            var handler = ActiveSegmentChanged;
            if (handler != null)
            {
                handler(this, new SketchActiveSegmentChangedEventArgs(start, end));
            }
        }

        /// <summary>
        /// Converts the screen point to map coordinates and passes both to the private overload.
        /// </summary>
        protected async Task<MapPoint> GetPreliminaryVertex(Point screenPoint, bool validateAllowedDrawArea, bool supressDialogs = false)
        {
            return await GetPreliminaryVertex(DrawMap.ScreenToMap(screenPoint), screenPoint, validateAllowedDrawArea, supressDialogs);
        }

        /// <summary>
        /// Converts the map point to a screen point, which is where a Z dialog would be placed.
        /// </summary>
        protected async Task<MapPoint> GetPreliminaryVertex(MapPoint mapPoint, bool validateAllowedDrawArea, bool supressDialogs = false)
        {
            return await GetPreliminaryVertex(mapPoint, DrawMap.MapToScreen(mapPoint), validateAllowedDrawArea, supressDialogs);
        }

        protected Polygon AllowedDrawArea { get; private set; }

        /// <summary>
        /// Only rejects null; subclasses call this and then check the symbol type.
        /// </summary>
        protected virtual void ValidateDrawSymbol(Symbol symbol)
        {
            if (symbol == null) { throw new ArgumentNullException("symbol"); }
        }

        /// <summary>
        /// Releases capture once the cursor is more than 10 pixels from the dialog origin on either
        /// axis, e.g. origin (100,100) and position (105,112) gives a Y distance of 12 and
        /// releases.
        /// </summary>
        protected void CheckForDrawCanvasMouseRelease(Point position)
        {
            if (Math.Abs(position.X - _cursorPositionWhenShowingDialog.X) > 10 || Math.Abs(position.Y - _cursorPositionWhenShowingDialog.Y) > 10)
            {
                ReleaseDrawCanvasMouseCapture();
            }
        }
    
        /// <summary>
        /// Builds the vertex in a fixed order: choose the source point, round, check the area, then
        /// ask for Z, so no dialog opens for a point outside the area.
        /// </summary>
        private async Task<MapPoint> GetPreliminaryVertex(MapPoint mapPoint, Point screenPoint, bool validateAllowedDrawArea, bool supressDialogs)
        {
            MapPoint usedVertex;
            MapPoint precreatedVertex;

            // A selected snap pair overrides the cursor position whenever snapping is on.
            if (SnapingAllowed && SnapManager.SelectedSnapPair != null)
            {
                precreatedVertex = SnapManager.SelectedSnapPair.SnapVertex;
                // Rounds to two decimals, e.g. X 1234.5678 becomes 1234.57; the rounded point is
                // the one checked and returned.
                usedVertex = new MapPoint(Math.Round(precreatedVertex.X, 2), Math.Round(precreatedVertex.Y, 2),
                                          precreatedVertex.SpatialReference);
            }
            else
            {
                usedVertex = new MapPoint(Math.Round(mapPoint.X, 2), Math.Round(mapPoint.Y, 2), mapPoint.SpatialReference);
            }

            // Checked only when the caller asks for it and an area was given at activation.
            if (validateAllowedDrawArea && AllowedDrawArea != null && !AllowedDrawArea.IsVertexInside(usedVertex))
            {
                if (DrawingOutsideDrawArea != null)
                {
                    DrawingOutsideDrawArea(this, new EventArgs());
                }
                // Raised after the event; the click handlers catch it and drop the vertex.
                throw new DrawingOutOfBoundsException();
            }

            // Z is 0 when dialogs are suppressed or fillZ is off; otherwise the dialog result is
            // awaited.
            usedVertex.Z = supressDialogs || !_fillZ ? 0 : await GetZcoordinate(screenPoint);
            return usedVertex;
        }

        /// <summary>
        /// With a selected snap pair, first shows a picker over all snap pairs and returns the
        /// picked Z, with NaN read as 0; if nothing is picked it goes on to the plain Z dialog.
        /// </summary>
        private async Task<double> GetZcoordinate(Point cursorPosition)
        {
            bool skipZinput = false;

            if (SnapingAllowed && SnapManager.SelectedSnapPair != null)
            {
                // Capture is taken only while the draw surface is visible.
                if (_mapControl.DrawSurface.IsVisible)
                {
                    SetDrawCanvasMouseCapture();
                }

                _cursorPositionWhenShowingDialog = cursorPosition;
                MapPoint pickedPoint = await PointPickerDialog.ShowDialog(_mapControl, SnapManager, cursorPosition, SnapManager.GetAllSnapPairs(), _drawingCancellationTokenSource.Token);

                if (pickedPoint != null)
                {
                    return !double.IsNaN(pickedPoint.Z) ? pickedPoint.Z : 0;
                }

                // Only skips a second capture before the Z dialog; the Z dialog itself is still
                // shown.
                skipZinput = true;
            }

            if (_mapControl.DrawSurface.IsVisible && !skipZinput)
            {
                SetDrawCanvasMouseCapture();
            }

            _cursorPositionWhenShowingDialog = cursorPosition;
            double z = await ZcoordinateDialog.ShowDialog(_mapControl, cursorPosition, null, _drawingCancellationTokenSource.Token);
            return z;
        }

        /// <summary>
        /// Overwrites the cursor saved at activation with the current one, so release restores the
        /// cursor in place just before the dialog.
        /// </summary>
        private void SetDrawCanvasMouseCapture()
        {
            _drawCanvasCursor = _mapControl.DrawSurface.Cursor;
            _mapControl.DrawSurface.CaptureMouse();
            _mapControl.DrawSurface.Cursor = Cursors.Arrow;
            _mouseClickTimer.Start();
        }

        private void _mouseClickTimer_Tick(object sender, EventArgs e)
        {
            ReleaseDrawCanvasMouseCapture();
        }

        /// <summary>
        /// Stops the timer first, because a DispatcherTimer keeps ticking until stopped.
        /// </summary>
        private void ReleaseDrawCanvasMouseCapture()
        {
            _mouseClickTimer.Stop();
            if (_mapControl.DrawSurface.IsMouseCaptured)
            {
                _mapControl.DrawSurface.ReleaseMouseCapture();
            }
            _mapControl.DrawSurface.Cursor = _drawCanvasCursor;
        }

        /// <summary>
        /// Signals a vertex outside AllowedDrawArea; thrown by GetPreliminaryVertex and caught in
        /// the subclass click handlers.
        /// </summary>
        protected class DrawingOutOfBoundsException : Exception { }
    }
}
