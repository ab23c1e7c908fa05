/*
 * Tracks the current snap for the map cursor and tells listeners when the snapped feature or
 * vertex changes. While snapping is enabled, mouse moves, the space key and edits to snapped
 * features or their layers rerun the active calculator at the cursor position. The result is a
 * list of SnapPairs with one selected pair and a selected vertex within it, and right-clicks or
 * SelectSnapVertexByIndex move that selection. Before each new result is stored, the change
 * handlers are removed from the old result's features and layers and then attached to the new
 * ones, so only currently snapped features trigger a rerun. EnableSnapping must run before
 * additional snap points can be added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping.Calculators;

namespace Welnevel.Ted.Editor.Widgets.Snapping
{
    public class SnapManager : ISnapManager
    {
        private readonly IMapControl _mapControl;
        private readonly IProjectManager _projectManager;

        private SnapMode _activeSnapMode;
        private SnapLayersMode _activeLayersMode;
        private bool _showOrientation;

        private SnapResult _snapResult;
        private IList<MapPoint> _additionalSnapPoints;

        private SnapCalculatorBase _activeSnapCalculator;

        private readonly SnapHighlighter _snapHighlighter;

        public event EventHandler<SnapFeatureChangedEventArgs> SnapFeatureChanged;
        public event EventHandler<SnapFeatureChangedEventArgs> SnapVertexChanged;

        public bool IsSnappingEnabled { get; private set; }

        /// <summary>
        /// Callers use this as the guard that a selected pair exists before touching
        /// SnapResult.SnapPair.
        /// </summary>
        private bool IsSnapped { get { return SnapResult.Any(); } }

        private SnapResult SnapResult
        {
            get
            {
                return _snapResult;
            }
            // Null is stored as an empty result, so the field is never null and readers can
            // enumerate it freely.
            set
            {
                var newValue = value ?? new SnapResult();

                if (Equals(_snapResult, newValue))
                {
                    return;
                }

                // The previously selected feature is captured before the swap, because the choice
                // of event depends on comparing old and new.
                var selectedFeature = _snapResult.SnapPair != null ? _snapResult.SnapPair.Feature : null;

                _snapResult = newValue;

                // Going from no feature to no feature, for example between two different empty
                // results, counts as unchanged and raises SnapVertexChanged with a null pair.
                if (!Equals(selectedFeature, newValue.SnapPair != null ? newValue.SnapPair.Feature : null))
                {
                    RaiseEvent(SnapFeatureChanged, _snapResult.SnapPair);
                }
                else
                {
                    RaiseEvent(SnapVertexChanged, _snapResult.SnapPair);
                }
            }
        }

        public SnapManager(IMapControl mapControl, IProjectManager projectManager)
        {
            _mapControl = mapControl;
            _projectManager = projectManager;

            // Starting with an empty result lets the setter and IsSnapped read _snapResult without
            // null checks.
            _snapResult = new SnapResult();

            _snapHighlighter = new SnapHighlighter(mapControl, this);

            // Key handlers stay attached for the object's whole life; the handlers check state
            // themselves, unlike the mouse handlers, which are attached only while snapping is
            // enabled.
            _mapControl.KeyDown += _mapControl_KeyDown;
            _mapControl.KeyUp += _mapControl_KeyUp;
        }

        public int SnapResultCount
        {
            get { return SnapResult.Count; }
        }

        public int TotalSnapVerticesCount
        {
            // Counts vertices across all pairs, which is the range that SelectSnapVertexByIndex
            // accepts.
            get { return SnapResult.Sum(x => x.VerticesCount); }
        }

        public SnapPair SelectedSnapPair
        {
            get { return SnapResult.SnapPair; }
        }

        public IEnumerable<SnapPair> GetAllSnapPairs()
        {
            return SnapResult;
        }

        /// <summary>
        /// Calling again with identical settings does nothing, and calling with new settings while
        /// enabled only switches mode, so the mouse handlers are never attached twice.
        /// </summary>
        public void EnableSnapping(SnapMode snapMode, SnapLayersMode layersMode = SnapLayersMode.SnappablesOnly, bool showOrientation = false)
        {
            if (IsSnappingEnabled && _activeSnapMode == snapMode && _activeLayersMode == layersMode
                && _showOrientation == showOrientation)
            {
                return;
            }

            if (IsSnappingEnabled)
            {
                ChangeMode(snapMode, layersMode, showOrientation);
                return;
            }

            _activeSnapMode = snapMode;
            _activeLayersMode = layersMode;
            _showOrientation = showOrientation;

            // A fresh list is created on each enable, so additional points from an earlier session
            // do not carry over.
            _additionalSnapPoints = new List<MapPoint>();

            _activeSnapCalculator = GetSnapCalculator(snapMode);

            _mapControl.Map.MouseMove += Map_MouseMove;
            _mapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            _mapControl.Map.MouseLeave += Map_MouseLeave;

            // EditablesOnly is the only layers mode the highlighter is told about; other modes are
            // passed as false.
            _snapHighlighter.EnableHighlighting(showOrientation, layersMode == SnapLayersMode.EditablesOnly);

            IsSnappingEnabled = true;
        }

        /// <summary>
        /// Clearing the result both detaches the feature and layer handlers and raises a change
        /// event for the now empty result.
        /// </summary>
        public void DisableSnapping()
        {
            if (!IsSnappingEnabled)
            {
                return;
            }

            _mapControl.Map.MouseMove -= Map_MouseMove;
            _mapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            _mapControl.Map.MouseLeave -= Map_MouseLeave;

            _snapHighlighter.DisableHighlighting();

            ClearSnapResult();

            _activeSnapCalculator = null;
            _additionalSnapPoints = null;

            IsSnappingEnabled = false;
        }

        /// <summary>
        /// The highlighter is always restarted so new orientation and layer settings apply; the
        /// current snap result is kept until the next recalculation.
        /// </summary>
        public void ChangeMode(SnapMode snapMode, SnapLayersMode layersMode = SnapLayersMode.SnappablesOnly,
            bool showOrientation = false)
        {
            if (!IsSnappingEnabled)
            {
                return;
            }

            _activeLayersMode = layersMode;
            _showOrientation = showOrientation;

            _snapHighlighter.DisableHighlighting();
            _snapHighlighter.EnableHighlighting(showOrientation, layersMode == SnapLayersMode.EditablesOnly);

            // A calculator is rebuilt only when the snap mode actually changes.
            if (_activeSnapMode != snapMode)
            {
                _activeSnapCalculator = GetSnapCalculator(snapMode);
                _activeSnapMode = snapMode;
            }
        }

        /// <summary>
        /// Added points are held in the list the calculator receives on every PerformSnap, so they
        /// influence all later snaps until cleared or snapping is disabled.
        /// </summary>
        public void AddAdditionalSnapPoint(MapPoint additionalSnapPoint)
        {
            if (!IsSnappingEnabled)
            {
                // The list exists only while snapping is enabled, so adding earlier has nowhere to
                // go.
                throw new System.InvalidOperationException("You have to enable snapping first!");
            }

            if (additionalSnapPoint == null)
            {
                return;
            }

            _additionalSnapPoints.Add(additionalSnapPoint);
        }

        /// <summary>
        /// Safe to call while disabled, when the list is null.
        /// </summary>
        public void ClearAdditionalSnapPoints()
        {
            if (_additionalSnapPoints != null)
            {
                _additionalSnapPoints.Clear();
            }
        }

        /// <summary>
        /// vertexIndex is a flat index over all pairs in order. With pairs of 2 and 3 vertices,
        /// index 3 skips the first pair (3 &gt; 1, leaving 1) and selects vertex 1 of the second
        /// pair.
        /// </summary>
        public void SelectSnapVertexByIndex(int vertexIndex)
        {
            // Nothing to choose when there is no result or just one pair with a single vertex.
            if (!IsSnapped || (SnapResult.Count < 2 && SnapResult.SnapPair.VerticesCount < 2))
            {
                return;
            }

            var pairIndex = 0;
            var vertexIndexInPair = 0;
            var found = false;

            for (var i = 0; i < SnapResult.Count; i++)
            {
                var snapPair = SnapResult[i];

                var verticesCount = snapPair.VerticesCount;

                if (vertexIndex <= verticesCount - 1)
                {
                    pairIndex = i;
                    vertexIndexInPair = vertexIndex;
                    found = true;
                    break;
                }

                vertexIndex -= verticesCount;
            }

            // An index past the total vertex count falls back to the first vertex of the first
            // pair.
            if (!found)
            {
                pairIndex = vertexIndexInPair = 0;
            }

            var previousFeature = SnapResult.SnapPair.Feature;

            SnapResult.SelectSnapPairByIndex(pairIndex);
            SnapResult.SnapPair.SelectSnapVertexByIndex(vertexIndexInPair);

            // A feature change raises SnapFeatureChanged. A selection within the same pair
            // raises SnapVertexChanged.
            if (!Equals(previousFeature, SnapResult.SnapPair.Feature))
            {
                RaiseEvent(SnapFeatureChanged, SnapResult.SnapPair);
            }
            else
            {
                RaiseEvent(SnapVertexChanged, SnapResult.SnapPair);
            }
        }

        private void Map_MouseMove(object sender, MouseEventArgs e)
        {
            var cursorPosition = e.GetPosition(_mapControl.Map);

            PerformSnap(cursorPosition);
        }

        /// <summary>
        /// Right-click cycles the selection. It steps through the current pair's vertices, and
        /// after the last one it resets that pair to its first vertex and moves to the next pair.
        /// </summary>
        private void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsSnapped || (SnapResult.Count < 2 && SnapResult.SnapPair.VerticesCount < 2))
            {
                return;
            }

            if (SnapResult.SnapPair.VerticesCount > 1 && !SnapResult.SnapPair.IsSelectedLastVertex)
            {
                SnapResult.SnapPair.SelectNextSnapVertex();

                RaiseEvent(SnapVertexChanged, SnapResult.SnapPair);
            }
            else
            {
                SnapResult.SnapPair.SelectSnapVertexByIndex(0);

                SnapResult.SelectNextSnapPair();

                // Moving to another pair raises SnapFeatureChanged without checking whether that
                // pair's feature actually differs.
                RaiseEvent(SnapFeatureChanged, SnapResult.SnapPair);
            }
        }

        private void Map_MouseLeave(object sender, MouseEventArgs e)
        {
            // While an overlay is shown, leaving the map keeps the current snap.
            if (_mapControl.HasMapOverlay)
            {
                return;
            }

            ClearSnapResult();
        }

        private void _mapControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsSnappingEnabled)
            {
                return;
            }

            if (e.Key != Key.Space)
            {
                return;
            }

            var cursorPosition = Mouse.GetPosition(_mapControl.Map);

            // Coordinates at or below zero mean the mouse is at or beyond the map's top or left
            // edge, so no snap is computed.
            if (cursorPosition.X <= 0 || cursorPosition.Y <= 0)
            {
                return;
            }

            PerformSnap(cursorPosition);
        }

        /// <summary>
        /// Checking IsSnapped also covers the disabled state, because disabling empties the result,
        /// so the calculator is never null here.
        /// </summary>
        private void _mapControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsSnapped)
            {
                return;
            }

            if (e.Key != Key.Space)
            {
                return;
            }

            var cursorPosition = Mouse.GetPosition(_mapControl.Map);

            PerformSnap(cursorPosition);
        }

        /// <summary>
        /// Snapped features and their layers trigger these reruns at the current mouse position, so
        /// the snap follows edits and deletions without the mouse moving.
        /// </summary>
        private void snapFeature_DeletedStateChanged(object sender, System.EventArgs e)
        {
            var cursorPosition = Mouse.GetPosition(_mapControl.Map);

            PerformSnap(cursorPosition);
        }

        private void snapFeature_GeometryChanged(object sender, System.EventArgs e)
        {
            var cursorPosition = Mouse.GetPosition(_mapControl.Map);

            PerformSnap(cursorPosition);
        }

        private void featureLayer_FeaturesChanged(object sender, FeaturesChangedEventArgs e)
        {
            var cursorPosition = Mouse.GetPosition(_mapControl.Map);

            PerformSnap(cursorPosition);
        }

        private void PerformSnap(Point cursorPosition)
        {
            // Handlers are removed from the old features while the old result is kept, so the
            // setter below can still compare old and new selections to choose the event.
            ClearSnapResult(true);

            // This is the public calculator entry that takes screen coordinates, layers mode and
            // extra points.
            SnapResult = _activeSnapCalculator.CalculateSnap(cursorPosition, _activeLayersMode, _additionalSnapPoints);

            var candidateFeatures = SnapResult
                .Where(x => x.Feature != null)
                .Select(x => x.Feature)
                .ToList();

            // Subscribing and unsubscribing use the same projection of the result, so a feature
            // appearing in several pairs gets as many removals as it got additions.
            foreach (var candidateFeature in candidateFeatures)
            {
                candidateFeature.GeometryChanged += snapFeature_GeometryChanged;
                candidateFeature.DeletedStateChanged += snapFeature_DeletedStateChanged;
            }

            var candidateLayers = candidateFeatures
                .Select(x => x.Layer)
                .Distinct();

            // Distinct keeps one FeaturesChanged subscription per layer even when several snapped
            // features share it.
            foreach (var candidateLayer in candidateLayers)
            {
                candidateLayer.FeaturesChanged += featureLayer_FeaturesChanged;
            }
        }

        private void ClearSnapResult(bool supressSnapResultReset = false)
        {
            var oldCandidateFeatures = SnapResult
                .Where(x => x.Feature != null)
                .Select(x => x.Feature)
                .ToList();

            foreach (var candidateFeature in oldCandidateFeatures)
            {
                candidateFeature.GeometryChanged -= snapFeature_GeometryChanged;
                candidateFeature.DeletedStateChanged -= snapFeature_DeletedStateChanged;
            }

            var oldCandidateLayers = oldCandidateFeatures
                .Select(x => x.Layer)
                .Distinct();

            foreach (var candidateLayer in oldCandidateLayers)
            {
                candidateLayer.FeaturesChanged -= featureLayer_FeaturesChanged;
            }

            // Passing true keeps the current result; only the handlers are removed.
            if (!supressSnapResultReset)
            {
                SnapResult = null;
            }
        }

        /// <summary>
        /// The three feature modes differ only in the two boolean arguments passed to
        /// FeatureSnapCalculator. A mode not listed throws NotSupportedException.
        /// </summary>
        private SnapCalculatorBase GetSnapCalculator(SnapMode snapMode)
        {
            switch (snapMode)
            {

                case SnapMode.Vertices:
                    return new VertexSnapCalculator(_mapControl.Map, _projectManager);

                case SnapMode.FeaturesExceptPoints:
                    return new FeatureSnapCalculator(_mapControl.Map, _projectManager, false, false);

                case SnapMode.Features:
                    return new FeatureSnapCalculator(_mapControl.Map, _projectManager, true, false);

                case SnapMode.FeaturesInclTexts:
                    return new FeatureSnapCalculator(_mapControl.Map, _projectManager, true, true);

                case SnapMode.Texts:
                    return new TextSnapCalculator(_mapControl.Map, _projectManager);

                default:
                    throw new System.NotSupportedException(string.Format("Unsupported SnapMode: '{0}'", snapMode));
            }
        }

        /// <summary>
        /// Skips raising when nobody subscribed; listeners receive this manager as sender and the
        /// pair, which may be null.
        /// </summary>
        private void RaiseEvent(EventHandler<SnapFeatureChangedEventArgs> handler, SnapPair snapPair)
        {
            if (handler != null)
            {
                handler(this, new SnapFeatureChangedEventArgs(snapPair));
            }
        }
    }
}
