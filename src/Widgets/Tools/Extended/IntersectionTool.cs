/*
 * Lets the user split polyline features where they cross each other on the map. The first click on
 * an unlocked polyline picks and highlights it as the cutter. The second click picks the feature
 * to cut, and Intersect splits it segment by segment along the cutter; when the cutter is a
 * different, editable feature, the cutter is split by the target as well. A first pass that asks
 * for no Z value checks that every crossing lies inside the project's edit area before the real
 * passes run. The first piece of each split feature becomes that feature's update, and the other
 * pieces become new features with copied attributes, all reported through OnCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using JetBrains.Annotations;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using static Welnevel.Ted.Editor.Settings.UserPreferences;
using Welnevel.Ted.Editor.Widgets.Dialogs;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.Tools.Extended
{
    public class IntersectionTool : EditorToolBase
    {
        /// <summary>
        /// The first clicked polyline, used as the cutter. It is null until the first click, and
        /// its presence tells Map_MouseClick whether a click starts or finishes an intersection.
        /// </summary>
        [CanBeNull]
        TedFeature _intersectingFeature;
        /// <summary>
        /// Z given to new split vertices. It is asked from the user at most once per Intersect call
        /// and reused by every later split in that call; Intersect and ResetTool clear it.
        /// </summary>
        double? _intersectionZ;
        /// <summary>
        /// Screen point of the finishing click, where the Z dialog is placed.
        /// </summary>
        Point _cursorPosition;
        /// <summary>
        /// Highlight of the cutter in the drawing layer, kept so ResetTool can remove it.
        /// </summary>
        [CanBeNull]
        Graphic _intersectingPolylineHighlightGraphic;
        readonly Func<IMessageBoxService> _messageBoxServiceFactory;
        public IntersectionTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, snapManager, mapControl, Messages.IntersectionTool, RibbonPosition.ExtendedTools, 40, ApplicationIcons.IntersectionToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            // Snaps to non-point features in editable layers, so SelectedSnapPair names the
            // feature under the cursor when a click arrives.
            SnapManager.EnableSnapping(SnapMode.FeaturesExceptPoints, SnapLayersMode.EditablesOnly, false);
            SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;

            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            MapControl.Map.KeyDown += Map_KeyDown;

            MapControl.Map.Cursor = CustomCursors.Cross;
        }

        protected override void DeactivateCore()
        {
            // Reset runs before the handlers are removed, so an unfinished selection does not
            // leave its highlight on the map.
            ResetTool();

            SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
            SnapManager.DisableSnapping();

            MapControl.Map.MouseClick -= Map_MouseClick;
            MapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            MapControl.Map.KeyDown -= Map_KeyDown;

            MapControl.Map.Cursor = Cursors.Arrow;
        }

        async void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
        {
            // Both clicks need a snapped, unlocked polyline; clicking a locked one shows the
            // warning dialog and the click is ignored.
            if (SnapManager.SelectedSnapPair == null || !CanIntersectFeature(SnapManager.SelectedSnapPair.Feature, true))
                return;

            if (_intersectingFeature == null)
            {
                StartIntersecting(SnapManager.SelectedSnapPair);
                return;
            }

            // Stored before the awaits so the Z dialog opens at this click.
            _cursorPosition = e.ScreenPoint;
            await Intersect(SnapManager.SelectedSnapPair.Feature, _intersectingFeature);

            // Runs whether the split was applied or stopped at the edit area check, so every
            // second click ends the operation.
            ResetTool();
        }

        void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetTool();
        }

        void Map_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ResetTool();
            }
        }

        void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            // Empty space keeps the normal cross, while a non-polyline or locked feature shows the
            // ban cursor, without any dialog.
            MapControl.Map.Cursor = e.Feature == null || CanIntersectFeature(e.Feature) ? CustomCursors.Cross : CustomCursors.CrossBan;
        }

        void StartIntersecting(SnapPair snapPair)
        {
            _intersectingFeature = snapPair.Feature;

            // The cast holds because Map_MouseClick only calls this for features that passed
            // CanIntersectFeature, which requires a polyline layer.
            var polyline = (Polyline)_intersectingFeature.Geometry;
            HighlightIntersectingPolyline(polyline);

            SnapManager.ChangeMode(SnapMode.FeaturesExceptPoints, SnapLayersMode.EditablesOnly, false);
        }

        void ResetTool()
        {
            // There is nothing to undo before the first click, so repeated Escape or right clicks
            // do nothing.
            if (_intersectingFeature == null)
            {
                return;
            }

            SnapManager.ChangeMode(SnapMode.FeaturesExceptPoints, SnapLayersMode.EditablesOnly, false);
            // Clears every piece of selection state, including the Z entered for the last
            // intersection.
            MapControl.DrawingLayer.Graphics.Remove(_intersectingPolylineHighlightGraphic);
            MapControl.Map.Cursor = CustomCursors.Cross;
            _intersectingFeature = null;
            _intersectingPolylineHighlightGraphic = null;
            _intersectionZ = null;
        }

        void HighlightIntersectingPolyline(Polyline intersectingPolyline)
        {
            _intersectingPolylineHighlightGraphic = new Graphic
            {
                Geometry = intersectingPolyline,
                Symbol = new SimpleLineSymbol(UserSymbolSettings.FeatureHighlightColor, 2)
            };

            MapControl.DrawingLayer.Graphics.Add(_intersectingPolylineHighlightGraphic);
        }

        bool CanIntersectFeature(TedFeature feature, bool showDialog = false)
        {
            if (feature.Layer.GeometryType != GeometryTypeEnum.Polyline)
                return false;

            // Unlocked polylines pass; a locked one fails and warns only when the caller asks for
            // the dialog.
            if (!feature.IsLocked) return true;

            if (showDialog)
            {
                var messageBoxService = _messageBoxServiceFactory.Invoke();
                messageBoxService.ShowWarning(Messages.LockedFeatureEditWarning);
            }
            return false;
        }

        async Task Intersect(TedFeature feature, TedFeature intersectingFeature)
        {
            var intersectionChanges = new List<EditingChange>();
            var polyline = (Polyline)feature.Geometry;
            var intersectingPolyline = (Polyline)intersectingFeature.Geometry;
            // Clicking the same feature twice splits it by its own segments. Vertices shared by
            // adjacent segments must then not count as crossings, which the
            // doNotSplitBySameSegments flag handles.
            bool intersectingBySelf = feature.Equals(intersectingFeature);
            _intersectionZ = null;

            // Trial split with dialogs suppressed, which gives every crossing Z 0, so the
            // crossings can be checked against the edit area before the user is asked for a Z
            // value.
            var intersectionResult = await SplitPolylineByPolyline(polyline, intersectingPolyline, intersectingBySelf, supressDialogs: true);

            if (!IsIntersectionInsideEditArea(intersectionResult))
                return;

            // Real split of the clicked feature. A Z prompt appears only if its layer has Z,
            // otherwise crossings get Z 0, and a Z entered here stays in _intersectionZ for the
            // next pass.
            var intersectionResult2 = await SplitPolylineByPolyline(polyline, intersectingPolyline, intersectingBySelf, !feature.Layer.LayerInfo.HasZ);
            intersectionChanges.AddRange(GetEditingChanges(feature, intersectionResult2));

            if (!intersectingBySelf && intersectingFeature.Layer.Editable)
            {
                // The cutter is split by the target with the roles swapped, so both features get a
                // vertex at each crossing; a cutter on a read-only layer is left untouched.
                var intersectionResult3 = await SplitPolylineByPolyline(intersectingPolyline, polyline, false, !intersectingFeature.Layer.LayerInfo.HasZ);
                intersectionChanges.AddRange(GetEditingChanges(intersectingFeature, intersectionResult3));
            }

            // Nothing is reported when neither feature was split.
            if (intersectionChanges.Any())
                OnCompleted(intersectionChanges);
        }

        /// <summary>
        /// Pairs each vertex with the next one within each path, so a path of n points gives n - 1
        /// segments and a one-point path gives none.
        /// </summary>
        IList<Tuple<MapPoint, MapPoint>> BreakPolylineIntoSegments(Polyline polyline)
        {
            var segments = new List<Tuple<MapPoint, MapPoint>>();

            foreach (var path in polyline.Paths)
            {
                for (int i = 0; i < path.Count - 1; i++)
                {
                    segments.Add(new Tuple<MapPoint, MapPoint>(path[i], path[i + 1]));
                }
            }

            return segments;
        }

        /// <summary>
        /// Compares X and Y only, with a tolerance of 0.01 map units; for example, (5, 0) and
        /// (5.004, 0.009) count as equal, and Z is ignored.
        /// </summary>
        static bool AreVerticesEqual(MapPoint vertex1, MapPoint vertex2)
        {
            //null check as problem that null == null evaluates to false is what causes ArgumentException: Insufficient_Path_Size
            if ((object)vertex1 == null && (object)vertex2 == null) return true;
            if ((object)vertex1 == null || (object)vertex2 == null) return false;
            return Math.Abs(vertex1.X - vertex2.X) < 0.01 && Math.Abs(vertex1.Y - vertex2.Y) < 0.01;
        }

        /// <summary>
        /// Cuts by each cutter segment in turn, feeding all pieces from one round into the next. A
        /// cutter with segments A and B first splits the line at A, then splits each resulting
        /// piece at B.
        /// </summary>
        async Task<IList<Polyline>> SplitPolylineByPolyline(Polyline polyline, Polyline intersectingPolyline, bool doNotSplitBySameSegments, bool supressDialogs = false)
        {
            var intersectingSegments = BreakPolylineIntoSegments(intersectingPolyline);
            var polylinesResult = new List<Polyline> { polyline };

            foreach (var intersectingSegment in intersectingSegments)
            {
                var splitPolylines = await SplitPolylinesBySegment(polylinesResult, intersectingSegment, doNotSplitBySameSegments, supressDialogs);
                polylinesResult.Clear();
                polylinesResult.AddRange(splitPolylines);
            }

            return polylinesResult;
        }

        async Task<IList<Polyline>> SplitPolylinesBySegment(IEnumerable<Polyline> polylines, Tuple<MapPoint, MapPoint> intersectingSegment, bool doNotSplitBySameSegments, bool supressDialogs)
        {
            var result = new List<Polyline>();

            foreach (Polyline polyline in polylines)
            {
                result.AddRange(await SplitPolylineBySegment(polyline, intersectingSegment, doNotSplitBySameSegments, supressDialogs));
            }

            return result;
        }

        /// <summary>
        /// Walks each path segment by segment, building the current path from segment starts. At a
        /// crossing it closes the current path at the rounded crossing, emits the polyline built so
        /// far as one piece and starts a new one from the crossing. Paths after the last crossing
        /// collect into one final piece, so with no crossing the result is a single polyline
        /// holding all the input's paths.
        /// </summary>
        async Task<IList<Polyline>> SplitPolylineBySegment(Polyline polyline, Tuple<MapPoint, MapPoint> intersectingSegment, bool doNotSplitBySameSegments, bool supressDialogs)
        {
            var result = new List<Polyline>();
            var currentPolyline = new Polyline();

            foreach (var path in polyline.Paths)
            {
                PointCollection currentPath = new PointCollection();

                for (int i = 0; i < path.Count - 1; i++)
                {
                    var currentStart = path[i];
                    var currentEnd = path[i + 1];
                    var currentSegment = new Tuple<MapPoint, MapPoint>(currentStart, currentEnd);
                    currentPath.Add(currentStart);

                    var intersection = EsriUtils.GetLineSegmentsIntersection(currentSegment, intersectingSegment);

                    // A crossing at the segment's start was already handled as the previous
                    // segment's end, or it is the path's first vertex, so it is skipped.
                    if ((object)intersection != null && !AreVerticesEqual(currentStart, intersection))
                    {
                        // When a feature cuts itself, a crossing at the end vertex is the vertex
                        // shared with the next segment, so no split is made; on the last segment
                        // the end vertex is still added to close the path.
                        if (doNotSplitBySameSegments && AreVerticesEqual(currentEnd, intersection))
                        {
                            if (i == path.Count - 2)
                                currentPath.Add(currentEnd);
                            continue;
                        }

                        // Rounded to two decimals, e.g. (5.127, 3.004) becomes (5.13, 3.0), in
                        // line with the 0.01 tolerance of AreVerticesEqual.
                        var roundedIntersection = new MapPoint(Math.Round(intersection.X, 2), Math.Round(intersection.Y, 2));

                        // With dialogs suppressed Z is 0; otherwise a Z already entered in this
                        // Intersect call is reused.
                        var intersectionZ = !supressDialogs ? _intersectionZ : 0;
                        // if resulting Z of intersection is not set yet, we need to let user to do so and save that value so that we don't need to ask user several times
                        if (intersectionZ == null)
                        {
                            intersectionZ = await ZcoordinateDialog.ShowDialog(MapControl, _cursorPosition, null, ToolCancellationToken);
                            _intersectionZ = intersectionZ;
                        }

                        roundedIntersection.Z = intersectionZ.Value;
                        // Example: path (0,0)-(10,0) cut by segment (5,-5)-(5,5) emits (0,0)-(5,0)
                        // here, and (5,0)-(10,0) follows as the final piece.
                        currentPath.Add(roundedIntersection);
                        currentPolyline.Paths.Add(currentPath);
                        result.Add(currentPolyline);

                        currentPolyline = new Polyline();
                        currentPath = new PointCollection();
                        // If the crossing is exactly at the end vertex, the next segment's start
                        // adds that point, so adding it here would duplicate it.
                        if (!AreVerticesEqual(currentEnd, intersection))
                        {
                            //to prevent sharing paths with shared vertex only
                            currentPath.Add(roundedIntersection);
                        }
                    }

                    // On the last segment the end vertex closes the path unless the crossing just
                    // fell on it. With no crossing, the null intersection never equals the end, so
                    // the end is added.
                    if (i == path.Count - 2 && !AreVerticesEqual(intersection, currentEnd))
                    {
                        currentPath.Add(currentEnd);
                    }
                }

                // A path that ended exactly at a crossing is left with fewer than two points and
                // is dropped.
                if (currentPath.Count > 1)
                {
                    currentPolyline.Paths.Add(currentPath);
                }
            }

            // Holds the paths after the last crossing, or the whole input when nothing crossed.
            if (currentPolyline.Paths.Any())
            {
                result.Add(currentPolyline);
            }

            return result;
        }

        /// <summary>
        /// The crossings, where one piece ends and the next begins, must lie inside the edit area;
        /// otherwise the user is told and may have the edit area shown.
        /// </summary>
        bool IsIntersectionInsideEditArea(IList<Polyline> intersectionResult)
        {
            if (CurrentProject.EditArea == null)
                return true;

            // Every piece except the last ends at a crossing, so checking those end vertices
            // checks each crossing. A result with one piece or none has nothing to check and
            // passes.
            var insideEditArea = intersectionResult.Take(intersectionResult.Count - 1)
                .All(x => EsriUtils.IsVertexInside(CurrentProject.EditArea, x.Paths.Last().Last()));

            // If any crossing lies outside, the M102 message is shown; a Yes answer asks for the
            // edit area to be displayed, while No and Cancel only abort.
            if (!insideEditArea && _messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                Messenger.Default.Send(new MessengerMessages.ShowEditAreaMessage());

            return insideEditArea;
        }

        IEnumerable<EditingChange> GetEditingChanges(TedFeature affectedFeature, IList<Polyline> intersectionResult)
        {
            // Fewer than two pieces means no crossing was found, so the feature is left unchanged.
            if (intersectionResult == null || intersectionResult.Count < 2)
            {
                yield break;
            }

            // The original feature keeps its identity and takes the first piece as its new
            // geometry.
            yield return EditingChange.GetUpdateEditingTuple(affectedFeature, intersectionResult[0]);

            // One snapshot of the attributes is built and passed to each created piece.
            var copiedAttributes = affectedFeature.Attributes.ToDictionary(kvp => kvp.Key, keyValuePair => keyValuePair.Value);

            for (int i = 1; i < intersectionResult.Count; i++)
            {
                yield return EditingChange.GetCreateEditingTuple(intersectionResult[i], copiedAttributes, affectedFeature.Layer, true);
            }
        }
    }
}
