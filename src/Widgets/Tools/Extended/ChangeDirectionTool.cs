/*
 * Reverses the vertex order of a clicked line or polygon feature and saves the result as an
 * update. While active, the tool snaps to editable non-point features and follows snap-feature
 * changes to show a ban cursor over locked features. A click acts on the feature of the selected
 * snap pair. Point and multipoint features are skipped, and locked features only produce a
 * warning. A feature with any vertex outside the edit area is refused, with an offer to show the
 * edit area. Otherwise the reversed geometry is handed to CompleteUpdate.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using PointCollection = ESRI.ArcGIS.Client.Geometry.PointCollection;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using static ESRI.ArcGIS.Client.Map;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Welnevel.Ted.Editor.Widgets.Tools.Extended
{
    public class ChangeDirectionTool : EditorToolBase
    {
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        public ChangeDirectionTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager,
                   snapManager,
                   mapControl,
                   Assets.Messages.ChangeDirection,
                   Ribbon.RibbonPosition.ExtendedTools,
                   20,
                   ApplicationIcons.ChangeDirectionIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.Cursor = CustomCursors.Cross;

            SnapManager.EnableSnapping(SnapMode.FeaturesExceptPoints, SnapLayersMode.EditablesOnly, true);
            // The cursor follows the snapped feature, so a locked feature is flagged before the
            // user clicks on it.
            SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
        }

        protected override void DeactivateCore()
        {
            SnapManager.DisableSnapping();
            SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;

            MapControl.Map.MouseClick -= Map_MouseClick;
            MapControl.Map.Cursor = Cursors.Arrow;
        }

        private void Map_MouseClick(object sender, Map.MouseEventArgs e)
        {
            // Only a feature under the current snap is handled; a click with nothing snapped does
            // nothing.
            var feature = SnapManager.SelectedSnapPair != null ? SnapManager.SelectedSnapPair.Feature : null;

            // Points and multipoints are filtered out here because ChangeDirection handles only
            // polylines and polygons and throws for anything else.
            if (feature == null || feature.Geometry is MapPoint || feature.Geometry is MultiPoint)
            {
                return;
            }

            if (feature.IsLocked)
            {
                _messageBoxServiceFactory.Invoke().ShowWarning(Messages.LockedFeatureEditWarning);
                return;
            }

            // The whole feature must lie inside the edit area. If it does not, no change is made
            // whichever button is pressed; Yes additionally shows the edit area.
            if (DoesFeatureOverflowEditArea(feature))
            {
                if (_messageBoxServiceFactory.Invoke().Show(Messages.M111, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    Messenger.Default.Send(new ShowEditAreaMessage());
                }

                return;
            }

            var geometry = ChangeDirection(feature.Geometry);
            CompleteUpdate(feature, geometry);
        }

        private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            SetCursor(e.Feature);
        }

        private Geometry ChangeDirection(Geometry geometry)
        {
            if (geometry is Polyline)
            {
                var newPolyline = new Polyline();

                // Each vertex group is reversed on its own and added in its original order. For
                // example, a path A-B-C becomes C-B-A, while a second path stays second.
                foreach (var vertexGroup in EsriUtils.GetVertices(geometry, false))
                {
                    newPolyline.Paths.Add(new PointCollection(vertexGroup.Reverse()));
                }

                return newPolyline;
            }
            else if (geometry is Polygon)
            {
                var newPolygon = new Polygon();

                // Rings are reversed the same way, which flips each ring's orientation while
                // keeping the ring order.
                foreach (var vertexGroup in EsriUtils.GetVertices(geometry, false))
                {
                    newPolygon.Rings.Add(new PointCollection(vertexGroup.Reverse()));
                }

                return newPolygon;
            }

            // Reached for any geometry that is neither a Polyline nor a Polygon.
            throw new NotSupportedException("Unsuported geometry type for direction change!");
        }

        private void SetCursor(TedFeature feature)
        {
            // With nothing snapped (null) the normal cross cursor is shown; only a locked feature
            // gets the ban cursor.
            MapControl.Map.Cursor = feature != null && feature.IsLocked ? CustomCursors.CrossBan : CustomCursors.Cross;
        }

        private bool DoesFeatureOverflowEditArea(TedFeature feature)
        {
            if (CurrentProject.EditArea == null)
            {
                return false;
            }

            // Vertex groups are flattened, and a single vertex outside the edit area counts as
            // overflow. With no edit area, nothing overflows.
            return EsriUtils.GetVertices(feature.Geometry, true).SelectMany(x => x).Any(vertex => !EsriUtils.IsVertexInside(CurrentProject.EditArea, vertex));
        }
    }
}
