/*
 * Copies the direction of a line segment onto text labels. The first click on a snapped non-point
 * feature takes the segment under the snap vertex, stores its angle with the X axis rounded to
 * whole degrees, highlights the segment and switches snapping to labels. Each later click on an
 * unlocked label inside the edit area writes that angle into the project's configured angle field
 * through ChangeAttributes. The angle stays until right-click, Escape or deactivation clears it,
 * so several labels can be rotated in a row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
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

namespace Welnevel.Ted.Editor.Widgets.Tools.Labels
{
    internal class RotateLabelTool : EditorToolBase
    {
        /// <summary>
        /// Null means the tool is waiting for a segment; a value means clicks apply it to labels.
        /// </summary>
        private int? _rotationAngle;
        private Graphic _segmentHighlightGraphic;
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        public RotateLabelTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl,
            Func<IMessageBoxService> messageBoxServiceFactory)
            : base(
                projectManager, snapManager, mapControl, Messages.RotateLabelTool, RibbonPosition.LabelTools, 20,
                ApplicationIcons.RotateLabelToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            _rotationAngle = null;
            // The first phase snaps to line and polygon features of snappable layers, from which
            // the segment is taken.
            SnapManager.EnableSnapping(SnapMode.FeaturesExceptPoints, SnapLayersMode.SnappablesOnly, true);
            SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.MouseRightButtonDown += Map_MouseRightButtonDown;
            MapControl.Map.KeyUp += Map_KeyUp;
            MapControl.Map.Cursor = CustomCursors.Cross;
        }

        protected override void DeactivateCore()
        {
            ResetTool();
            SnapManager.DisableSnapping();
            SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
            MapControl.Map.Cursor = Cursors.Arrow;
            MapControl.Map.MouseRightButtonDown -= Map_MouseRightButtonDown;
            MapControl.Map.KeyUp -= Map_KeyUp;
            MapControl.Map.MouseClick -= Map_MouseClick;
        }

        private void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
        {
            // Both phases need a snapped feature; clicks on empty map are ignored.
            if (SnapManager.SelectedSnapPair == null) return;
            if (_rotationAngle == null)
            {
                // The segment's feature is only read, so it is not checked for a lock here.
                StartRotating(SnapManager.SelectedSnapPair);
            }
            else
            {
                if (SnapManager.SelectedSnapPair.Feature.IsLocked)
                {
                    _messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);
                    return;
                }
                // The angle is kept after writing, so the next label clicked gets the same
                // rotation.
                RotateLabel(SnapManager.SelectedSnapPair.Feature, _rotationAngle.Value);
            }
        }

        private void Map_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetTool();
        }

        private void Map_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) ResetTool();
        }

        private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            // The ban cursor is shown only while picking labels; in the segment phase locked
            // features can still be used and the cursor stays a cross.
            if (_rotationAngle != null) SetCursor(e.Feature);
        }

        private void StartRotating(SnapPair snapPair)
        {
            // The segment is the pair of path points around the snap vertex; its order sets the
            // direction of the vector.
            Tuple<MapPoint, MapPoint> segment = EsriUtils.GetPathSegment(snapPair.Feature.Geometry,
                snapPair.SnapVertex);
            Vector segmentVector = new Vector(segment.Item2.X - segment.Item1.X, segment.Item2.Y - segment.Item1.Y);
            // Math.Round uses banker's rounding by default, so an angle of 44.5 is stored as 44
            // and 45.5 as 46.
            _rotationAngle = (int)Math.Round(GeometryUtils.GetAngleWithXaxis(segmentVector));
            HighlightSegment(segment);
            SnapManager.ChangeMode(SnapMode.Texts, SnapLayersMode.EditablesOnly, false);
        }

        private void RotateLabel(TedFeature textFeature, int rotationAngleInDegrees)
        {
            // The label's point must lie inside the edit area; otherwise nothing is written and
            // the tool stays in the label phase with its angle.
            if (CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, (MapPoint) textFeature.Geometry))
            {
                if (_messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
                    Messenger.Default.Send(new MessengerMessages.ShowEditAreaMessage());
                return;
            }
            // Only the configured angle field changes; other attributes are left as they are.
            Dictionary<string, object> newValues = new Dictionary<string, object>
            {{CurrentProject.Configuration.TextPointAngleFieldName, rotationAngleInDegrees}};
            ChangeAttributes(textFeature, newValues);
        }

        private void HighlightSegment(Tuple<MapPoint, MapPoint> segment)
        {
            Polyline polyine = new Polyline();
            polyine.Paths.Add(new PointCollection(new[] { segment.Item1, segment.Item2 }));
            _segmentHighlightGraphic = new Graphic
            {
                Geometry = polyine,
                Symbol = new SimpleLineSymbol(UserSymbolSettings.FeatureHighlightColor, 2)
            };
            MapControl.DrawingLayer.Graphics.Add(_segmentHighlightGraphic);
        }

        private void ResetTool()
        {
            // The guard makes right-click, Escape and deactivation do nothing before a segment is
            // picked.
            if (_rotationAngle == null) return;
            // The cursor may still show the ban symbol from the label phase, so it is set back to
            // the cross.
            MapControl.Map.Cursor = CustomCursors.Cross;
            MapControl.DrawingLayer.Graphics.Remove(_segmentHighlightGraphic);
            // Restores the segment-picking snap mode set in ActivateCore.
            SnapManager.ChangeMode(SnapMode.FeaturesExceptPoints, SnapLayersMode.SnappablesOnly, true);
            _rotationAngle = null;
            _segmentHighlightGraphic = null;
        }

        private void SetCursor(TedFeature feature)
        {
            MapControl.Map.Cursor = feature == null || !feature.IsLocked
                ? CustomCursors.Cross
                : CustomCursors.CrossBan;
        }
    }
}
