/*
 * Lets the user move a single vertex of a feature with two clicks: the first click on a snapped
 * vertex picks it up, and the second click puts it down. While a move is in progress,
 * _featureOnMove and _pointOnMove hold the picked vertex, guide lines from its neighbours follow
 * the mouse, and a marker stays at its original position. Putting the vertex down edits a clone of
 * the geometry, rounds the new coordinates and hands the result to CompleteUpdate. ResetTool
 * clears all of this state and returns snapping to EditablesOnly; Escape, some right clicks, a
 * cancelled pick and deactivation all end there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Controls.Canvas;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors {
    public class MoveVerticesTool : EditorToolBase {
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        /// <summary>
        /// Marker shown at the vertex's starting position. The glyph comes from an icon font and is
        /// offset so it does not cover the vertex.
        /// </summary>
        private readonly TextSymbol _originalPositionVertexMarkerSymbol = new TextSymbol {
            FontFamily = new FontFamily("T-MAPY Icons"),
            Text = "1",
            FontSize = 12,
            Foreground = Brushes.Magenta,
            OffsetX = 6,
            OffsetY = 6
        };

        /// <summary>
        /// Guide lines from the neighbouring vertices to the moved vertex. Either one stays null
        /// when it is not drawn.
        /// </summary>
        private CanvasLine _firstLine;
        private TedFeature _featureOnMove;
        private Graphic _originalPositionMarker;
        private MapPoint _pointOnMove;
        private CanvasLine _secondLine;

        public MoveVerticesTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory) : base(projectManager, snapManager, mapControl,
            Messages.MoveVertices, RibbonPosition.BasicTools, 25, ApplicationIcons.MoveVerticesToolIcon) {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        private GraphicsLayer DrawingLayer {
            get { return MapControl.DrawingLayer; }
        }

        private GalbevexDrawCanvas DrawingCanvas {
            get { return MapControl.DrawSurface; }
        }

        /// <summary>
        /// A move counts as in progress exactly while a feature is held, and every input handler
        /// branches on this.
        /// </summary>
        private bool IsMovingVertex {
            get { return _featureOnMove != null; }
        }

        /// <summary>
        /// Snapping starts in EditablesOnly mode; StartMoving switches it to SnappablesOnly and
        /// ResetTool switches it back.
        /// </summary>
        protected override void ActivateCore() {
            SnapManager.EnableSnapping(SnapMode.Vertices, SnapLayersMode.EditablesOnly, false);
            
            SnapManager.SnapFeatureChanged += SnapManager_SnapChanged;
            SnapManager.SnapVertexChanged += SnapManager_SnapChanged;
            MapControl.Map.MouseMove += Map_MouseMove;
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            MapControl.Map.KeyDown += Map_KeyDown;

            DrawingCanvas.Cursor = CustomCursors.Cross;
            DrawingCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ResetTool runs first so that a move in progress leaves no marker, guide lines or changed
        /// snap mode behind.
        /// </summary>
        protected override void DeactivateCore() {
            ResetTool();
            MapControl.Map.MouseMove -= Map_MouseMove;
            MapControl.Map.MouseClick -= Map_MouseClick;
            MapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            MapControl.Map.KeyDown -= Map_KeyDown;

            SnapManager.SnapFeatureChanged -= SnapManager_SnapChanged;
            SnapManager.SnapVertexChanged -= SnapManager_SnapChanged;
            SnapManager.DisableSnapping();

            DrawingCanvas.Visibility = Visibility.Collapsed;
            DrawingCanvas.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// This is an async void event handler. A TaskCanceledException from the awaited picks
        /// aborts the move instead of escaping.
        /// </summary>
        private async void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e) {
            if (IsMovingVertex) {
                try {
                    // This first destination is only used for the edit-area check; if it fails,
                    // the move stays active so the user can click again.
                    var targetPoint = await GetDestination(e, null, true);
                    if (!CanPutDownVertex(targetPoint)) {
                        return;
                    }
                    // The second pick passes the vertex's original Z. Its flag is true only when
                    // the layer has no Z, so for Z-enabled layers it differs from the first pick.
                    EndMoving(await GetDestination(e, _pointOnMove.Z, !_featureOnMove.Layer.LayerInfo.HasZ));
                }
                catch (TaskCanceledException) {
                    ResetTool();
                }
            }
            else {
                // is not moving vertex
                if (SnapManager.SelectedSnapPair != null) {
                    // start moving
                    if (!CanMoveVertexOfFeature(SnapManager.SelectedSnapPair.Feature, null, true)) {
                        return;
                    }
                    if (!CanPutDownVertex(SnapManager.SelectedSnapPair.SnapVertex)) {
                        return;
                    }
                    try {
                        // If PickSnapVertex returns null, no move starts and the tool stays idle.
                        var selectedVertex = await PickSnapVertex(e.ScreenPoint, false);
                        if (selectedVertex != null) {
                            StartMoving(selectedVertex, SnapManager.SelectedSnapPair.Feature);
                        }
                    }
                    catch (TaskCanceledException) { }
                }
            }
        }

        private void Map_MouseMove(object sender, MouseEventArgs e) {
            if (!IsMovingVertex) {
                return;
            }
            // The guide lines follow the snapped vertex when one is selected, otherwise the raw
            // cursor position. The feature geometry itself is untouched until EndMoving.
            var destination = SnapManager.SelectedSnapPair != null
                ? SnapManager.SelectedSnapPair.SnapVertex
                : MapControl.Map.ScreenToMap(e.GetPosition(MapControl.Map));
            if (_firstLine != null) {
                _firstLine.End.MoveTo(destination);
            }
            if (_secondLine != null) {
                _secondLine.End.MoveTo(destination);
            }
        }

        private void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // A right click ends the move only while fewer than two vertices are snapped;
            // otherwise it is ignored here.
            if (IsMovingVertex && SnapManager.TotalSnapVerticesCount < 2) {
                ResetTool();
            }
        }

        private void Map_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape && IsMovingVertex) {
                ResetTool();
            }
        }

        /// <summary>
        /// Handles both snap events. The cursor shows whether a vertex can be moved only while
        /// idle, because during a move StartMoving has set the rotated cursor.
        /// </summary>
        private void SnapManager_SnapChanged(object sender, SnapFeatureChangedEventArgs e) {
            if (!IsMovingVertex) {
                SetCursor(e.Feature, e.Vertex);
            }
        }

        private void StartMoving(MapPoint vertexToMove, TedFeature featureOfVertex) {
            _featureOnMove = featureOfVertex;
            _pointOnMove = vertexToMove;

            // draw lines to the surrounding vertices
            if (featureOfVertex.Layer.GeometryType == GeometryTypeEnum.DiskretniBod || featureOfVertex.Layer.GeometryType == GeometryTypeEnum.HranicniBod) {
                // Guide lines are drawn only for these two layer geometry types. Either neighbour
                // may be null, for example at an open line's end, and CreateConnectionLines then
                // skips that line.
                var otherVertices = EsriUtils.GetSurroundingVertices(featureOfVertex.Geometry, vertexToMove);
                CreateConnectionLines(vertexToMove, otherVertices);
            }

            // draw a symbol on the original position
            CreateOriginalPositionMarker(vertexToMove);

            // set cursor symbol
            DrawingCanvas.Cursor = CustomCursors.CrossRotated;
            // Snapping switches to SnappablesOnly for the duration of the move; ResetTool restores
            // EditablesOnly.
            SnapManager.ChangeMode(SnapMode.Vertices, SnapLayersMode.SnappablesOnly, false);
        }

        private void EndMoving(MapPoint destination) {
            // The edit works on a clone, so the feature keeps its geometry until CompleteUpdate
            // receives the new one.
            var geometry = Geometry.Clone(_featureOnMove.Geometry);
            var geometryPoint = geometry as MapPoint;
            // For a point feature the clone is itself the vertex. Otherwise the point is found by
            // value equality in the path that contains it.
            if (geometryPoint == null) {
                var path = EsriUtils.GetPath(geometry, _pointOnMove);
                geometryPoint = path.First((x) => x.Equals(_pointOnMove));
                var indexOfPoint = path.IndexOf(geometryPoint);
                // A polygon ring stores its start twice, so moving either end puts the same point
                // object into both slots and keeps the ring closed. For example, in a 5-point
                // ring, index 0 or 4 updates both.
                if (indexOfPoint == 0 || indexOfPoint == path.Count - 1) {
                    if (geometry is Polygon) {
                        path[0] = path[path.Count - 1] = geometryPoint;
                    }
                }
            }
            // Coordinates are rounded to two decimals, so 1234.5678 becomes 1234.57; Z is rounded
            // the same way.
            geometryPoint.X = Math.Round(destination.X, 2);
            geometryPoint.Y = Math.Round(destination.Y, 2);
            geometryPoint.Z = Math.Round(destination.Z, 2);

            CompleteUpdate(_featureOnMove, geometry);

            ResetTool();
        }

        /// <summary>
        /// Clears all move state, which makes IsMovingVertex false again. It is also reached when
        /// idle, when the fields are already null.
        /// </summary>
        private void ResetTool() {
            DrawingLayer.Graphics.Remove(_originalPositionMarker);
            DrawingCanvas.CanvasGeometry.Remove(_firstLine);
            DrawingCanvas.CanvasGeometry.Remove(_secondLine);
            DrawingCanvas.Cursor = CustomCursors.Cross;
            SnapManager.ChangeMode(SnapMode.Vertices, SnapLayersMode.EditablesOnly, false);
            _featureOnMove = null;
            _pointOnMove = null;
            _originalPositionMarker = null;
            _firstLine = null;
            _secondLine = null;
        }

        /// <summary>
        /// Each line starts at a neighbour and ends at the moved vertex, so Map_MouseMove only has
        /// to move End.
        /// </summary>
        private void CreateConnectionLines(MapPoint point, Tuple<MapPoint, MapPoint> surroundingPoints) {
            if (surroundingPoints.Item1 != null) {
                _firstLine = new CanvasLine(surroundingPoints.Item1, point);
                DrawingCanvas.CanvasGeometry.Add(_firstLine);
            }
            if (surroundingPoints.Item2 != null) {
                _secondLine = new CanvasLine(surroundingPoints.Item2, point);
                DrawingCanvas.CanvasGeometry.Add(_secondLine);
            }
        }

        /// <summary>
        /// A new MapPoint built from X and Y only, so the marker stays at the start while the
        /// vertex moves.
        /// </summary>
        private void CreateOriginalPositionMarker(MapPoint mapPoint) {
            _originalPositionMarker = new Graphic {
                Geometry = new MapPoint(mapPoint.X, mapPoint.Y),
                Symbol = _originalPositionVertexMarkerSymbol
            };
            DrawingLayer.Graphics.Add(_originalPositionMarker);
        }

        /// <summary>
        /// When a vertex is given, it must also lie inside the edit area. That failure returns
        /// false without any dialog.
        /// </summary>
        private bool CanMoveVertexOfFeature(TedFeature feature, MapPoint vertex, bool showDialog = false) {
            if (feature.IsLocked) {
                if (showDialog) {
                    _messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);    
                }
                return false;
            }
            // A null edit area means there is no restriction, so any vertex passes.
            if (vertex != null && CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, vertex)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Outside the edit area the placement is refused. Answering Yes asks for the edit area to
        /// be shown, but the result is false for every answer.
        /// </summary>
        private bool CanPutDownVertex(MapPoint vertex) {
            if (CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, vertex)) {
                if (_messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Warning) == MessageBoxResult.Yes) {
                    Messenger.Default.Send(new ShowEditAreaMessage());
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// The ban cursor appears only for a snapped feature whose vertex cannot be moved; with no
        /// feature the plain cross is shown.
        /// </summary>
        private void SetCursor(TedFeature feature, MapPoint vertex) {
            DrawingCanvas.Cursor = feature != null && !CanMoveVertexOfFeature(feature, vertex) ?
                CustomCursors.CrossBan : CustomCursors.Cross;
        }
    }
}
