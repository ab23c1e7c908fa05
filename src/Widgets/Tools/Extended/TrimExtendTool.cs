/*
 * Trims or extends a polyline up to the line through a segment picked first. The first click
 * stores that segment's line equation and highlights the segment. The second click intersects the
 * clicked polyline segment's line with it, cuts or lengthens that path at the intersection and
 * checks the edit area. It then hands update edits for both features to OnCompleted. The stored
 * line and highlight are the shared state, and right click, Escape or deactivation clear them. Map
 * and snap handlers are attached in ActivateCore and detached in DeactivateCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Ribbon.Customization;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using static Welnevel.Ted.Editor.Settings.UserPreferences;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.Tools.Extended
{
    public class TrimExtendTool : EditorToolBase
    {
        /// <summary>
        /// Coefficients of the line through the first picked segment. Null means no cutting segment
        /// is chosen yet; this decides what a click does and whether polygons may be picked.
        /// </summary>
        private Tuple<double, double, double> _cutingLine;
        /// <summary>
        /// Feature owning the cutting segment; if its layer is editable, the intersection vertex is
        /// inserted into it.
        /// </summary>
        private TedFeature _cutingFeature;
        /// <summary>
        /// Added to the drawing layer on the first pick and removed by ResetTool.
        /// </summary>
        private Graphic _segmentHighlightGraphic;
        /// <summary>
        /// Called anew each time a warning or question has to be shown.
        /// </summary>
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        public TrimExtendTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, snapManager, mapControl, Messages.TrimExtendTool, RibbonPosition.ExtendedTools, 30, ApplicationIcons.TrimExtendToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            // Handlers attached here must stay paired with the removals in DeactivateCore, or they
            // would keep firing after the tool is switched off.
            SnapManager.EnableSnapping(SnapMode.FeaturesExceptPoints, SnapLayersMode.EditablesOnly, false);
            SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            MapControl.Map.KeyDown += Map_KeyDown;
            MapControl.Map.Cursor = CustomCursors.Cross;
        }

        protected override void DeactivateCore()
        {
            // Runs before the cursor is set, so the Cross cursor ResetTool restores is replaced by
            // the Arrow below.
            ResetTool();
            SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
            SnapManager.DisableSnapping();
            MapControl.Map.MouseClick -= Map_MouseClick;
            MapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            MapControl.Map.KeyDown -= Map_KeyDown;
            MapControl.Map.Cursor = Cursors.Arrow;
        }

        private async void Map_MouseClick(object sender, Map.MouseEventArgs e)
        {
            // Both clicks are checked the same way, except that the first pick may also be a polygon.
            // Locked features are rejected with a warning before any state changes.
            if (SnapManager.SelectedSnapPair == null || !CanTrimOrExtendFeature(SnapManager.SelectedSnapPair.Feature, showDialog: true))
            {
                return;
            }

            // No stored line means this click picks the cutting segment; otherwise it picks the
            // segment to trim or extend.
            if (_cutingLine == null)
            {
                StartTrimmingExtending(SnapManager.SelectedSnapPair);
            }
            else
            {
                await TrimExtend(e.ScreenPoint, SnapManager.SelectedSnapPair.Feature, SnapManager.SelectedSnapPair.SnapVertex);
            }
        }

        private void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetTool();
        }

        private void Map_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ResetTool();
            }
        }

        private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            SetCursor(e.Feature);
        }

        /// <summary>
        /// The snap vertex selects which segment of the feature's geometry defines the cutting
        /// line.
        /// </summary>
        private void StartTrimmingExtending(SnapPair snapPair)
        {
            var segment = EsriUtils.GetPathSegment(snapPair.Feature.Geometry, snapPair.SnapVertex);
            var segmentStart = segment.Item1;
            var segmentEnd = segment.Item2;
            _cutingLine = GeometryUtils.GetLineEquationCoeficients(segmentStart.X, segmentStart.Y, segmentEnd.X, segmentEnd.Y);
            _cutingFeature = snapPair.Feature;
            HighlightSegment(segment);
        }

        private void HighlightSegment(Tuple<MapPoint, MapPoint> segment)
        {
            var polyline = new Polyline();
            polyline.Paths.Add(new PointCollection(new[] { segment.Item1, segment.Item2 }));
            _segmentHighlightGraphic = new Graphic
            {
                Geometry = polyline,
                Symbol = new SimpleLineSymbol(UserSymbolSettings.FeatureHighlightColor, 2)
            };
            MapControl.DrawingLayer.Graphics.Add(_segmentHighlightGraphic);
        }

        /// <summary>
        /// Does nothing when no cutting segment is stored, so Escape or right click before the
        /// first pick leaves the map untouched.
        /// </summary>
        private void ResetTool()
        {
            if (_cutingLine == null)
            {
                return;
            }

            MapControl.DrawingLayer.Graphics.Remove(_segmentHighlightGraphic);
            MapControl.Map.Cursor = CustomCursors.Cross;
            _cutingLine = null;
            _cutingFeature = null;
            _segmentHighlightGraphic = null;
        }

        /// <summary>
        /// Only polyline layers pass, and polygon layers also pass while no cutting line is picked
        /// yet. Locked features are refused. The warning is shown only
        /// when showDialog is set, so the cursor update on every snap change stays silent.
        /// </summary>
        private bool CanTrimOrExtendFeature(TedFeature feature, bool showDialog = false)
        {
            // Polygons fail here once _cutingLine is set, which is why TrimExtend can cast the
            // second pick to Polyline.
            if (feature.Layer.GeometryType != GeometryTypeEnum.Polyline
                && !(_cutingLine == null && feature.Layer.GeometryType == GeometryTypeEnum.Polygon))
            {
                return false;
            }

            if (feature.IsLocked)
            {
                if (showDialog)
                {
                    _messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);
                }

                return false;
            }

            return true;
        }

        private async Task TrimExtend(Point screenPoint, TedFeature featureToCut, MapPoint cutDefinitionPoint)
        {
            // Safe as a cast only because CanTrimOrExtendFeature accepts just polylines for the
            // second click.
            var polylineToCut = (Polyline)featureToCut.Geometry;

            // Layers without Z skip the dialog and get Z = 0.
            var intersectionVertex = await GetIntersectionVertex(screenPoint, polylineToCut, cutDefinitionPoint, _cutingLine, !featureToCut.Layer.LayerInfo.HasZ);
            if (intersectionVertex == null)
            {
                return;
            }

            var trimExtendResult = TrimOrExtendPolyline(polylineToCut, intersectionVertex, cutDefinitionPoint, _cutingLine);

            // Returning here discards the trim without recording any edit.
            if (!IsTrimExtendInsideEditArea(intersectionVertex, trimExtendResult, polylineToCut))
            {
                return; // zrusena zaver. transakce
            }

            // Picking a segment of the cutting feature itself makes this one feature and one
            // update.
            var isSameFeature = featureToCut.Equals(_cutingFeature);

            var editingChanges = new List<EditingChange>();
            if (_cutingFeature.Layer.Editable)
            {
                // For the same feature the vertex goes into the already trimmed result. Otherwise
                // a separate update from the old geometry would lose the trim.
                var geometry = isSameFeature ? trimExtendResult : _cutingFeature.Geometry;
                // A null result, when no segment is found at the intersection, leaves the cutting
                // feature unchanged.
                var cuttedGeometry = InsertVertexToGeometry(geometry, intersectionVertex);

                if (cuttedGeometry != null)
                {
                    editingChanges.Add(EditingChange.GetUpdateEditingTuple(_cutingFeature, cuttedGeometry));
                }
            }

            // The trimmed polyline is only added separately when it differs from the cutting
            // feature, to avoid two updates of one feature.
            if (!isSameFeature)
            {
                editingChanges.Add(EditingChange.GetUpdateEditingTuple(featureToCut, trimExtendResult));
            }

            OnCompleted(editingChanges);
        }

        private bool IsTrimExtendInsideEditArea(MapPoint intersectionVertex, Polyline trimExtendResult, Polyline originalPolyline)
        {
            // Without an edit area every trim is accepted.
            if (CurrentProject.EditArea == null)
            {
                return true; // zaverecna transakce není
            }

            var insideEditArea = EsriUtils.IsVertexInside(CurrentProject.EditArea, intersectionVertex);

            if (insideEditArea)
            {
                // Vertices dropped by the trim must also lie inside the area, not just the new
                // intersection vertex.
                var originalVertices = EsriUtils.GetVertices(originalPolyline, true).SelectMany(x => x);
                var newVertices = EsriUtils.GetVertices(trimExtendResult, true).SelectMany(x => x).ToList();
                insideEditArea = originalVertices
                    .Where(vertex => !newVertices.Contains(vertex))
                    .All(vertex => EsriUtils.IsVertexInside(CurrentProject.EditArea, vertex));
            }

            // Yes additionally asks to show the edit area; whatever the answer, an outside result
            // is still rejected.
            if (!insideEditArea && _messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                Messenger.Default.Send(new MessengerMessages.ShowEditAreaMessage());
            }

            return insideEditArea;
        }

        private async Task<MapPoint> GetIntersectionVertex(Point screenPoint, Polyline polyline, MapPoint cutDefinitionPoint, Tuple<double, double, double> cutingLine, bool suppressDialogs)
        {
            // The clicked segment is extended to an infinite line, so the intersection can lie
            // beyond it, which is how extension works.
            var segment = EsriUtils.GetPathSegment(polyline, cutDefinitionPoint);
            var segmentStart = segment.Item1;
            var segmentEnd = segment.Item2;
            var lineToIntersect = GeometryUtils.GetLineEquationCoeficients(segmentStart.X, segmentStart.Y, segmentEnd.X, segmentEnd.Y);

            try
            {
                var intersection = GeometryUtils.GetLinesIntersection(lineToIntersect, cutingLine);
                // The Z dialog runs under ToolCancellationToken, which Deactivate and Reactivate
                // cancel.
                var z = suppressDialogs
                    ? 0d
                    : await Widgets.Dialogs.ZcoordinateDialog.ShowDialog(MapControl, screenPoint, null, ToolCancellationToken);

                return new MapPoint(intersection.X, intersection.Y) { Z = z };
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the intersection or the dialog is treated as no usable
                // intersection, and TrimExtend then does nothing.
                return null;
            }
        }

        private Polyline TrimOrExtendPolyline(Polyline polyline, MapPoint firstOrLastVertex, MapPoint cutDefinitionPoint, Tuple<double, double, double> cutingLine)
        {
            var segment = EsriUtils.GetPathSegment(polyline, cutDefinitionPoint);
            var segmentStart = segment.Item1;
            var segmentEnd = segment.Item2;
            var newPolyline = new Polyline();
            foreach (var path in polyline.Paths)
            {
                // Only the path holding the clicked segment is rebuilt; other paths are copied
                // unchanged.
                if (path.Contains(segmentStart))
                {
                    newPolyline.Paths.Add(TrimOrExtendPath(path, segmentStart, segmentEnd, cutDefinitionPoint, cutingLine, firstOrLastVertex));
                }
                else
                {
                    newPolyline.Paths.Add(new PointCollection(path));
                }
            }

            return newPolyline;
        }

        private PointCollection TrimOrExtendPath(IEnumerable<MapPoint> path, MapPoint segmentStart, MapPoint segmentEnd, MapPoint definitionPoint, Tuple<double, double, double> cutingLine, MapPoint firstOrLastVertex)
        {
            // Both segment ends on one side of the cutting line means extension. The end nearer
            // the line is replaced by the intersection. Example: segment (0,0)-(10,0) and cutting
            // line x = 15 give distances 15 and 5, so the path keeps (0,0) and ends at (15,0).
            if (GeometryUtils.ArePointsOnSameSideOfLine(new Point(segmentStart.X, segmentStart.Y), new Point(segmentEnd.X, segmentEnd.Y), cutingLine))
            {
                var segmentStartDistance = GeometryUtils.CalculateVertexToLineDistance(segmentStart.X, segmentStart.Y, cutingLine);
                var segmentEndDistance = GeometryUtils.CalculateVertexToLineDistance(segmentEnd.X, segmentEnd.Y, cutingLine);

                return segmentStartDistance <= segmentEndDistance
                    ? CreatePathFromNewVertexToEnd(path, segmentEnd, firstOrLastVertex)
                    : CreatePathFromStartToNewVertex(path, segmentEnd, firstOrLastVertex);
            }

            // The segment crosses the line, so the side holding the clicked point is kept.
            // Example: segment (0,0)-(10,0), line x = 4, click at (2,0): start and click share a
            // side, giving (0,0),(4,0).
            return GeometryUtils.ArePointsOnSameSideOfLine(new Point(segmentStart.X, segmentStart.Y), new Point(definitionPoint.X, definitionPoint.Y), cutingLine)
                ? CreatePathFromStartToNewVertex(path, segmentEnd, firstOrLastVertex)
                : CreatePathFromNewVertexToEnd(path, segmentEnd, firstOrLastVertex);
        }

        private PointCollection CreatePathFromStartToNewVertex(IEnumerable<MapPoint> path, MapPoint firstVertexToExclude, MapPoint newVertex)
        {
            // Keeps vertices up to but not including segmentEnd, then appends the new vertex.
            var pointCollection = new PointCollection(path.TakeWhile(vertex => !vertex.Equals(firstVertexToExclude)));
            // X and Y are rounded to two decimals and Z is copied, e.g. 4.12345 becomes 4.12.
            pointCollection.Add(new MapPoint(Math.Round(newVertex.X, 2), Math.Round(newVertex.Y, 2)) { Z = newVertex.Z });

            return pointCollection;
        }

        private PointCollection CreatePathFromNewVertexToEnd(IEnumerable<MapPoint> path, MapPoint firstVertexToInclude, MapPoint newVertex)
        {
            var pointCollection = new PointCollection();
            pointCollection.Add(new MapPoint(Math.Round(newVertex.X, 2), Math.Round(newVertex.Y, 2)) { Z = newVertex.Z });
            // The new vertex comes first, followed by segmentEnd and every vertex after it.
            pointCollection.AddRange(path.SkipWhile(vertex => !vertex.Equals(firstVertexToInclude)));

            return pointCollection;
        }

        private Geometry InsertVertexToGeometry(Geometry geometry, MapPoint vertexToInsert)
        {
            // Locates the segment of the cutting geometry the intersection lies on; the new vertex
            // is placed between its ends.
            var cuttingSegment = EsriUtils.GetPathSegment(geometry, vertexToInsert);
            if (cuttingSegment == null)
            {
                return null;
            }

            var segmentStart = cuttingSegment.Item1;
            var segmentEnd = cuttingSegment.Item2;

            // Rounded the same way as the trimmed path's vertex, so both features hold identical
            // coordinates at the join.
            var roundedVertex = new MapPoint(Math.Round(vertexToInsert.X, 2), Math.Round(vertexToInsert.Y, 2)) { Z = vertexToInsert.Z };
            if (geometry is Polyline polyline)
            {
                return InsertVertexToPolyline(roundedVertex, polyline, segmentStart, segmentEnd);
            }

            if (geometry is Polygon polygon)
            {
                return InsertVertexToPolygon(roundedVertex, polygon, segmentStart, segmentEnd);
            }

            // Only polyline and polygon cutting geometries are handled.
            throw new NotSupportedException();
        }

        private static Polyline InsertVertexToPolyline(MapPoint vertexToInsert, Polyline polyline, MapPoint segmentStart, MapPoint segmentEnd)
        {
            var newPolyline = new Polyline();

            foreach (var path in polyline.Paths)
            {
                if (path.Contains(segmentStart))
                {
                    // Vertices before segmentEnd are copied, the new vertex follows, then
                    // segmentEnd and the rest of the path.
                    var pointCollection = new PointCollection(path.TakeWhile(vertex => vertex != segmentEnd));
                    pointCollection.Add(vertexToInsert);
                    pointCollection.AddRange(path.SkipWhile(vertex => vertex != segmentEnd));
                    newPolyline.Paths.Add(pointCollection);
                }
                else
                {
                    newPolyline.Paths.Add(new PointCollection(path));
                }
            }

            return newPolyline;
        }

        private static Geometry InsertVertexToPolygon(MapPoint vertexToInsert, Polygon polygon, MapPoint segmentStart, MapPoint segmentEnd)
        {
            var newPolygon = new Polygon();

            foreach (var ring in polygon.Rings)
            {
                if (ring.Contains(segmentStart))
                {
                    // Same splice as for polylines, applied to the ring containing segmentStart.
                    var pointCollection = new PointCollection(ring.TakeWhile(vertex => vertex != segmentEnd));
                    pointCollection.Add(vertexToInsert);
                    pointCollection.AddRange(ring.SkipWhile(vertex => vertex != segmentEnd));
                    newPolygon.Rings.Add(pointCollection);
                }
                else
                {
                    newPolygon.Rings.Add(new PointCollection(ring));
                }
            }

            return newPolygon;
        }

        private void SetCursor(TedFeature feature)
        {
            // No snapped feature shows the normal cross; a snapped feature this tool cannot use
            // shows the crossed-out cursor, without a warning dialog.
            MapControl.Map.Cursor = feature == null || CanTrimOrExtendFeature(feature)
                ? CustomCursors.Cross
                : CustomCursors.CrossBan;
        }
    }
}
