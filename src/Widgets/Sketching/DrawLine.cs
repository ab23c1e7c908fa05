/*
 * Polyline sketch tool whose temporary graphic on the drawing layer uses _currentPointCollection
 * as its only path, so the handlers edit the displayed points directly. A click adds a confirmed
 * vertex, with the area check and Z dialog, and starts the line if it is not started. After that,
 * each mouse move puts a trailing preview vertex at the cursor with no dialog. A left double-click
 * finishes the line through EndPolyline. A right button release drops the trailing entry and
 * finishes, if there are at least three points. EndPolyline copies the points into a new Polyline,
 * resets the state and raises DrawCompleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using MouseEventArgs=ESRI.ArcGIS.Client.Map.MouseEventArgs;
using MouseButtonEventArgs=System.Windows.Input.MouseButtonEventArgs;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    public class DrawLine : DrawBase
    {
        /// <summary>
        /// Set by the first accepted click; cleared on finish, on an abandoned one-point line and
        /// on deactivation.
        /// </summary>
        private bool _isPolylineStarted;
        /// <summary>
        /// True when the last entry of the collection was put there by MouseMove rather than by a
        /// click.
        /// </summary>
        private bool _hasPreviewVertex;
        private PointCollection _currentPointCollection;
        private Graphic _temporaryLineGraphic;

        public DrawLine(IMapControl mapControl, ISnapManager snapManager)
            : base(mapControl, snapManager)
        {
        }

        protected override void ActivateCore(bool useSnapping)
        {
            DrawMap.Cursor = CustomCursors.Cross;
            DrawMap.MouseClick += Map_MouseClick;
            DrawMap.MouseMove += Map_MouseMove;
            DrawMap.MouseDoubleClick += Map_MouseDoubleClick;
            DrawMap.MouseRightButtonUp += Map_MouseRightButtonUp;
            // A fresh collection per activation; the graphic below refers to this same instance.
            _currentPointCollection = new PointCollection();
            _temporaryLineGraphic = new ESRI.ArcGIS.Client.Graphic
                                        {
                                            Geometry = new Polyline
                                                           {
                                                               Paths = new ObservableCollection<PointCollection>
                                                                           { _currentPointCollection },
                                                               SpatialReference = DrawMap.SpatialReference
                                                           },
                                            Symbol = DrawSymbol
                                        };
            // The graphic stays on the layer until DeactivateCore removes it.
            DrawingLayer.Graphics.Add(_temporaryLineGraphic);
        }

        protected override void DeactivateCore()
        {
            DrawMap.Cursor = Cursors.Arrow;
            DrawMap.MouseClick -= Map_MouseClick;
            DrawMap.MouseMove -= Map_MouseMove;
            DrawMap.MouseDoubleClick -= Map_MouseDoubleClick;
            DrawMap.MouseRightButtonUp -= Map_MouseRightButtonUp;
            DrawingLayer.Graphics.Remove(_temporaryLineGraphic);
            _isPolylineStarted = false;
            _hasPreviewVertex = false;
            // Removes the first-vertex snap point that the first click registered.
            SnapManager.ClearAdditionalSnapPoints();
        }

        protected override void ValidateDrawSymbol(Symbol symbol)
        {
            base.ValidateDrawSymbol(symbol);
            // Runs after the base null check, so null gives ArgumentNullException and a wrong type
            // gives ArgumentOutOfRangeException.
            if (!(symbol is LineSymbol))
            {
                throw new ArgumentOutOfRangeException("symbol", "You must pass LineSymbol to DrawLine!");
            }
        }

        private async void Map_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_isPolylineStarted)
            {
                return;
            }

            // Position relative to the map control, which GetPreliminaryVertex converts to map
            // coordinates.
            Point cursorPosition = e.GetPosition(DrawMap);
            try
            {
                // Each move sets the preview vertex without dialogs and with no area check.
                MapPoint preview = await GetPreliminaryVertex(cursorPosition, false, supressDialogs: true);
                // The first move after a click appends, and later moves overwrite that entry, e.g.
                // [A,B] becomes [A,B,P1] and then [A,B,P2].
                if (_hasPreviewVertex && _currentPointCollection.Count > 0)
                {
                    _currentPointCollection[_currentPointCollection.Count - 1] = preview;
                }
                else
                {
                    _currentPointCollection.Add(preview);
                }
                _hasPreviewVertex = true;
            }
            catch (TaskCanceledException) { }
        }

        private async void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
        {
            try
            {
                // Awaited before any state changes, so a cancelled dialog or an out-of-area point
                // leaves the line as it was.
                MapPoint vertex = await GetPreliminaryVertex(e.MapPoint, true);
                if (!_isPolylineStarted)
                {
                    // Clears points left over from before the line started.
                    _currentPointCollection.Clear();
                    _isPolylineStarted = true;
                    // Registers the first vertex with the snap manager as an additional snap point
                    // for the rest of this line.
                    SnapManager.AddAdditionalSnapPoint(vertex);
                }

                // While only the first vertex exists, nothing is removed.
                if (_currentPointCollection.Count > 1)
                {
                    _currentPointCollection.RemoveAt(_currentPointCollection.Count - 1); // remove the last one, which has been added in MouseMove
                }
                _currentPointCollection.Add(vertex);
                _hasPreviewVertex = false;
            }
            catch (TaskCanceledException) { }
            catch (DrawingOutOfBoundsException) { }
        }

        /// <summary>
        /// Ignored until a line is started and for buttons other than left.
        /// </summary>
        private void Map_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!_isPolylineStarted || e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // A line with only one point is abandoned without raising DrawCompleted.
            if (_currentPointCollection.Count == 1)
            {
                _currentPointCollection.Clear();
                _isPolylineStarted = false;
                return;
            }

            EndPolyline();
            e.Handled = true;
        }

        private void Map_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Needs three entries because the last one is dropped, e.g. [A,B,P] becomes the
            // two-point line [A,B].
            if (_currentPointCollection.Count < 3)
            {
                return;
            }

            _currentPointCollection.RemoveAt(_currentPointCollection.Count - 1);
            EndPolyline();
        }

        private void EndPolyline()
        {
            // Copies the points so that clearing the working collection below does not empty the
            // result.
            Polyline finishedLine = new Polyline
                                        {
                                            Paths = new ObservableCollection<PointCollection>
                                                        {
                                                            new PointCollection(_currentPointCollection)
                                                        },
                                            SpatialReference = DrawMap.SpatialReference
                                        };
            _isPolylineStarted = false;
            _currentPointCollection.Clear();
            SnapManager.ClearAdditionalSnapPoints();
            // Raised after the reset, so handlers find the tool ready for a new line.
            OnDrawCompleted(finishedLine);
        }
    }
}
