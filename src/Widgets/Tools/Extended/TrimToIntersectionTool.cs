/*
 * Lets the user pick a segment on each of two editable, unlocked polylines and moves the nearby
 * ends of both onto the point where the two segments' infinite lines cross, trimming or extending
 * each one. The first click stores the feature and its snap vertex and highlights the picked
 * segment. The second click computes the crossing, asks for a Z value when either layer has Z,
 * rebuilds both polylines, checks them against the project edit area and reports both updates
 * through OnCompleted. A right click, Escape or deactivation clears the stored first pick and its
 * highlight.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Ribbon.Customization;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using MessageBox = System.Windows.MessageBox;
using System.Collections.Generic;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using static Welnevel.Ted.Editor.Settings.UserPreferences;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Editor.Widgets.Dialogs;

namespace Welnevel.Ted.Editor.Widgets.Tools.Extended
{
    public class TrimToIntersectionTool : EditorToolBase
    {
        /// <summary>
        /// Holds the first pick between clicks; null means the next valid click starts a new
        /// operation rather than finishing one.
        /// </summary>
        private TedFeature _firstFeature;
        /// <summary>
        /// Snap vertex of the first click, used again on the second click to find the same segment
        /// and to choose which side of the crossing is kept.
        /// </summary>
        private MapPoint _firstFeatureCutDefinitionPoint;
        /// <summary>
        /// Screen position of the second click, passed to the Z coordinate dialog.
        /// </summary>
        private Point _clickPoint;
        /// <summary>
        /// Highlight drawn for the first picked segment; ResetTool removes it from the drawing
        /// layer.
        /// </summary>
        private Graphic _segmentHighlightGraphic;
        /// <summary>
        /// The factory is called each time a warning or question is shown.
        /// </summary>
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        public TrimToIntersectionTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, snapManager, mapControl, Messages.TrimToIntersectionTool, RibbonPosition.ExtendedTools, 50, ApplicationIcons.TrimToIntersectionToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            // Point features are excluded from snapping because only polylines can be trimmed.
            SnapManager.EnableSnapping(SnapMode.FeaturesExceptPoints, SnapLayersMode.EditablesOnly, false);
            SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            MapControl.Map.KeyDown += Map_KeyDown;
            MapControl.Map.Cursor = CustomCursors.Cross;
        }

        protected override void DeactivateCore()
        {
            // Clears any pending first pick and its highlight before the handlers are unhooked.
            ResetTool();

            SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
            SnapManager.DisableSnapping();
            MapControl.Map.MouseClick -= Map_MouseClick;
            MapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            MapControl.Map.KeyDown -= Map_KeyDown;
            MapControl.Map.Cursor = Cursors.Arrow;
        }

        private async void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
        {
            // Both clicks need a snapped feature that passes the check; showDialog is true here so
            // a locked feature produces a warning, unlike the silent check on hover.
            if (SnapManager.SelectedSnapPair == null || !CanPerformOperation(SnapManager.SelectedSnapPair.Feature, true))
            {
                return;
            }

            if (_firstFeature == null)
            {
                StartTrimToIntersection(SnapManager.SelectedSnapPair);
            }
            else
            {
                _clickPoint = e.ScreenPoint;

                // Awaited so the stored first pick stays set until the Z dialog and the edit
                // finish; ResetTool runs afterwards whatever the outcome, including parallel lines
                // or a rejected edit.
                await TrimToIntersection(_firstFeature, _firstFeatureCutDefinitionPoint, SnapManager.SelectedSnapPair.Feature, SnapManager.SelectedSnapPair.SnapVertex);
                ResetTool();
            }
        }

        private void Map_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ResetTool();
        }

        private void Map_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                ResetTool();
            }
        }

        private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            // Runs on hover: the ban cursor appears only for a non-polyline or locked feature, and
            // no dialog is shown.
            MapControl.Map.Cursor = e.Feature == null || CanPerformOperation(e.Feature)
                ? CustomCursors.Cross
                : CustomCursors.CrossBan;
        }

        private void StartTrimToIntersection(SnapPair snapPair)
        {
            _firstFeature = snapPair.Feature;
            _firstFeatureCutDefinitionPoint = snapPair.SnapVertex;
            // The highlight covers only the segment under the snap vertex, not the whole polyline.
            var pathSegment = EsriUtils.GetPathSegment(snapPair.Feature.Geometry, snapPair.SnapVertex);
            HighlightSegment(pathSegment);
        }

        private void HighlightSegment(Tuple<MapPoint, MapPoint> segment)
        {
            var polyline = new Polyline();
            polyline.Paths.Add(new PointCollection() { segment.Item1, segment.Item2 });
            _segmentHighlightGraphic = new Graphic()
            {
                Geometry = polyline,
                Symbol = new SimpleLineSymbol(UserSymbolSettings.FeatureHighlightColor, 2),
            };

            MapControl.DrawingLayer.Graphics.Add(_segmentHighlightGraphic);
        }

        private void ResetTool()
        {
            // Nothing to undo when no first pick is pending, so the highlight is not removed
            // twice.
            if (_firstFeature == null)
            {
                return;
            }

            MapControl.DrawingLayer.Graphics.Remove(_segmentHighlightGraphic);
            MapControl.Map.Cursor = CustomCursors.Cross;
            _firstFeature = null;
            _firstFeatureCutDefinitionPoint = null;
            _segmentHighlightGraphic = null;
        }
        private bool CanPerformOperation(TedFeature feature, bool showDialog = false)
        {
            // Non-polyline layers are rejected silently, even when showDialog is true.
            if (feature.Layer.GeometryType != Model.Enums.GeometryTypeEnum.Polyline)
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
        private async Task TrimToIntersection(TedFeature feature1, MapPoint feature1CutDefinitionPoint, TedFeature feature2, MapPoint feature2CutDefinitionPoint)
        {
            var originalPolyline1 = (Polyline)feature1.Geometry;
            var originalPolyline2 = (Polyline)feature2.Geometry;
            var segment1 = EsriUtils.GetPathSegment(originalPolyline1, feature1CutDefinitionPoint);
            var segment2 = EsriUtils.GetPathSegment(originalPolyline2, feature2CutDefinitionPoint);

            // The Z dialog is skipped only when neither layer has Z; if either has Z the user is
            // asked, and without Z the new vertex gets Z = 0.
            bool suppressZDialog = !feature1.Layer.LayerInfo.HasZ && !feature2.Layer.LayerInfo.HasZ;
            var intersectionVertex = await GetIntersectionVertex(segment1, segment2, suppressZDialog);
            if (intersectionVertex == null)
            {
                return; // No valid intersection could be calculated (parallel lines)
            }
            // Each polyline is cut by the infinite line through the other polyline's picked
            // segment, so the coefficients are computed here and passed crosswise below.
            var cuttingLine2 = GeometryUtils.GetLineEquationCoeficients(segment2.Item1.X, segment2.Item1.Y, segment2.Item2.X, segment2.Item2.Y);
            var cuttingLine1 = GeometryUtils.GetLineEquationCoeficients(segment1.Item1.X, segment1.Item1.Y, segment1.Item2.X, segment1.Item2.Y);
            var trimExtendResult1 = TrimOrExtendPolyline(originalPolyline1, intersectionVertex, feature1CutDefinitionPoint, cuttingLine2);
            var trimExtendResult2 = TrimOrExtendPolyline(originalPolyline2, intersectionVertex, feature2CutDefinitionPoint, cuttingLine1);

            // The || stops after the first failed check, so at most one edit-area message is shown
            // and nothing is saved.
            if (!IsTrimExtendInsideEditArea(intersectionVertex, trimExtendResult1, originalPolyline1)
                || !IsTrimExtendInsideEditArea(intersectionVertex, trimExtendResult2, originalPolyline2))
            {
                return;
            }

            // Both updates go out together in one change list, so the two features are edited as a
            // single operation.
            var editingChanges = new List<EditingChange>
            {
                EditingChange.GetUpdateEditingTuple(feature1, trimExtendResult1),
                EditingChange.GetUpdateEditingTuple(feature2, trimExtendResult2)
            };

            OnCompleted(editingChanges);
        }

        /// <summary>
        /// Calculate intersection of 2 lines, which are defined by given segments. Return <c>null</c> if lines are parallel.
        /// </summary>
        private async Task<MapPoint> GetIntersectionVertex(Tuple<MapPoint, MapPoint> segment1, Tuple<MapPoint, MapPoint> segment2, bool suppressZDialog)
        {
            var segment1Start = segment1.Item1;
            var segment1End = segment1.Item2;
            var line1Equation = GeometryUtils.GetLineEquationCoeficients(segment1Start.X, segment1Start.Y, segment1End.X, segment1End.Y);

            var segment2Start = segment2.Item1;
            var segment2End = segment2.Item2;
            var line2Equation = GeometryUtils.GetLineEquationCoeficients(segment2Start.X, segment2Start.Y, segment2End.X, segment2End.Y);

            try
            {
                // The segments are treated as infinite lines, so the crossing may lie beyond
                // either segment; the tool then extends rather than trims.
                var intersection = GeometryUtils.GetLinesIntersection(line1Equation, line2Equation);
                double zValue;
                if (suppressZDialog)
                {
                    zValue = 0;
                }
                else
                {
                    zValue = await ZcoordinateDialog.ShowDialog(MapControl, _clickPoint, null, ToolCancellationToken);
                }
                
                // Only X and Y come from the crossing; Z comes from the dialog or is zero.
                return new MapPoint(intersection.X, intersection.Y) { Z = zValue };
            }
            catch (ArgumentException) // lines are parallel
            {
                return null;
            }
        }

        /// <summary>
        /// Trim or extend polyline segment (find segment by <paramref name="cutDefinitionPoint"/>). Starting or ending point of extended segment will be <paramref name="firstOrLastVertex"/>
        /// </summary>
        private static Polyline TrimOrExtendPolyline(Polyline polyline, MapPoint firstOrLastVertex, MapPoint cutDefinitionPoint, Tuple<double, double, double> cutingLine)
        {
            // The segment is found again from the cut definition point so its start vertex can
            // identify the path to change.
            var segment = EsriUtils.GetPathSegment(polyline, cutDefinitionPoint);
            var segmentStart = segment.Item1;
            var segmentEnd = segment.Item2;
            var trimExtendResult = new Polyline();
            foreach (var path in polyline.Paths)
            {
                // Paths that do not contain the segment start are copied unchanged, keeping
                // multi-part polylines intact.
                if (path.Contains(segmentStart))
                {
                    trimExtendResult.Paths.Add(TrimOrExtendPath(path, segmentStart, segmentEnd, cutDefinitionPoint, cutingLine, firstOrLastVertex));
                }
                else
                {
                    trimExtendResult.Paths.Add(new PointCollection(path));
                }
            }
            return trimExtendResult;
        }

        private static PointCollection TrimOrExtendPath(IEnumerable<MapPoint> path, MapPoint segmentStart, MapPoint segmentEnd, MapPoint definitionPoint, Tuple<double, double, double> cutingLine, MapPoint firstOrLastVertex)
        {
            // Both ends on one side means the segment does not reach the cutting line and is
            // extended. Example: cutting line x = 5 and segment (0,0)-(3,0): distances are 5 and
            // 2, so the start side is kept and the path ends at (5,0).
            if (GeometryUtils.ArePointsOnSameSideOfLine(new System.Windows.Point(segmentStart.X, segmentStart.Y), new System.Windows.Point(segmentEnd.X, segmentEnd.Y), cutingLine))
            {
                double startVertexToLineDistance = GeometryUtils.CalculateVertexToLineDistance(segmentStart.X, segmentStart.Y, cutingLine);
                double endVertexToLineDistance = GeometryUtils.CalculateVertexToLineDistance(segmentEnd.X, segmentEnd.Y, cutingLine);

                // the end with larger distance from cutting line is kept
                return startVertexToLineDistance > endVertexToLineDistance
                    ? CreatePathFromStartToNewVertex(path, segmentEnd, firstOrLastVertex)
                    : CreatePathFromNewVertexToEnd(path, segmentEnd, firstOrLastVertex);
            }

            // if the definition point lies on the same side of cutting line as the start of original path, the start part of the path is kept
            bool pathAtStart = GeometryUtils.ArePointsOnSameSideOfLine(new System.Windows.Point(segmentStart.X, segmentStart.Y), new System.Windows.Point(definitionPoint.X, definitionPoint.Y), cutingLine);

            // Here the segment crosses the cutting line and is trimmed. Example: cutting line x =
            // 5, segment (0,0)-(10,0), click at (2,0): the click and the start share a side, so
            // vertices before (10,0) are kept and (5,0) is appended.
            return pathAtStart
                ? CreatePathFromStartToNewVertex(path, segmentEnd, firstOrLastVertex)
                : CreatePathFromNewVertexToEnd(path, segmentEnd, firstOrLastVertex);
        }

        /// <summary>
        /// Keeps the vertices before firstVertexToExclude and appends the new vertex as the last
        /// point. The new vertex is rounded to two decimals in X and Y and keeps its Z, e.g. (10.004, 5.126)
        /// becomes (10, 5.13). If firstVertexToExclude is never matched, the whole path is kept and
        /// the new vertex is appended.
        /// </summary>
        private static PointCollection CreatePathFromStartToNewVertex(IEnumerable<MapPoint> path, MapPoint firstVertexToExclude, MapPoint newVertex)
        {
            // TakeWhile stops at the first vertex equal to firstVertexToExclude, so it and every
            // later vertex are dropped.
            var result = new PointCollection(path.TakeWhile(vertex => vertex != firstVertexToExclude));
            result.Add(new MapPoint(Math.Round(newVertex.X, 2), Math.Round(newVertex.Y, 2)) { Z = newVertex.Z });
            return result;
        }

        private static PointCollection CreatePathFromNewVertexToEnd(IEnumerable<MapPoint> path, MapPoint firstVertexToInclude, MapPoint newVertex)
        {
            // Mirror of CreatePathFromStartToNewVertex: the rounded new vertex, with its Z kept,
            // comes first, then the path from firstVertexToInclude to the end. If that vertex is
            // never matched, SkipWhile yields nothing and only the new vertex remains.
            var result = new PointCollection();
            result.Add(new MapPoint(Math.Round(newVertex.X, 2), Math.Round(newVertex.Y, 2)) { Z = newVertex.Z });
            result.AddRange(path.SkipWhile(vertex => vertex != firstVertexToInclude));
            return result;
        }

        /// <summary>
        /// Determines if TrimToIntersection result is valid (equivalent to GeometryOperations.IsValidEditingResult)
        /// </summary>
        /// <param name="intersectionVertex">Resulting intersection of segments defined by <paramref name="originalPolyline"/> and <paramref name="trimExtendResult"/>.</param>
        /// <param name="trimExtendResult">Polyline which comes as a result of TrimToIntersection operation.</param>
        /// <param name="originalPolyline">Polyline before TrimToIntersection operation.</param>
        private bool IsTrimExtendInsideEditArea(MapPoint intersectionVertex, Polyline trimExtendResult, Polyline originalPolyline)
        {
            // With no edit area defined, every result is accepted.
            if (CurrentProject.EditArea == null)
            {
                return true;
            }
            // The new crossing vertex must lie inside the edit area before the removed vertices
            // are checked.
            bool resultInsideEditArea = EsriUtils.IsVertexInside(CurrentProject.EditArea, intersectionVertex);
            if (resultInsideEditArea)
            {
                // Vertex lists from all paths are flattened so the original and new polylines can
                // be compared vertex by vertex.
                var originalVertices = EsriUtils.GetVertices(originalPolyline, true).SelectMany(x => x);
                var newVertices = EsriUtils.GetVertices(trimExtendResult, true).SelectMany(x => x).ToList();
                // Vertices of the original that are missing from the result are the ones the trim
                // removed; each of them must also lie inside the edit area.
                resultInsideEditArea = originalVertices.Where(vertex => !newVertices.Contains(vertex)).All(vertex => EsriUtils.IsVertexInside(CurrentProject.EditArea, vertex));
            }
            // The answer only decides whether the edit area is shown; the result is rejected
            // whether the user picks Yes, No or Cancel.
            if (!resultInsideEditArea && _messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                Messenger.Default.Send(new ShowEditAreaMessage());
            }
            return resultInsideEditArea;
        }
    }
}
