/*
 * Deletes label (text) features from the map. While the tool is active, the pointer snaps to texts
 * on editable layers. The feature the snap manager currently holds is deleted on a mouse click, or
 * on the Delete key when that feature is also selected. ActivateCore and DeactivateCore attach and
 * detach the same handlers, and the cursor shows whether the hovered feature is locked. Both entry
 * points go through DeleteFeature, which refuses locked features and features outside the
 * project's edit area and passes the rest to the base class's CompleteDelete.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Labels
{
    public class DeleteLabelTool : EditorToolBase
    {
        /// <summary>
        /// A factory rather than an instance: each warning or question calls it to get a message
        /// box service.
        /// </summary>
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        public DeleteLabelTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl,
            Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, snapManager, mapControl, Messages.DeleteLabelTool, RibbonPosition.LabelTools, 10, ApplicationIcons.DeleteLabelToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            SnapManager.EnableSnapping(SnapMode.Texts, SnapLayersMode.EditablesOnly, false);
            SnapManager.SnapFeatureChanged += SnapManager_SnapFeatureChanged;
            MapControl.Map.MouseClick += Map_MouseClick;
            MapControl.Map.KeyUp += Map_KeyUp;
            MapControl.Map.Cursor = CustomCursors.CrossMinus;
        }

        /// <summary>
        /// Must remove every handler ActivateCore added, otherwise a later activation subscribes
        /// them a second time and each event runs its handler twice.
        /// </summary>
        protected override void DeactivateCore()
        {
            SnapManager.SnapFeatureChanged -= SnapManager_SnapFeatureChanged;
            SnapManager.DisableSnapping();
            MapControl.Map.Cursor = Cursors.Arrow;
            MapControl.Map.KeyUp -= Map_KeyUp;
            MapControl.Map.MouseClick -= Map_MouseClick;
        }

        private void Map_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (SnapManager.SelectedSnapPair != null)
                {
                    // The key path also requires the snapped feature to be selected, unlike the
                    // click path below.
                    if (SnapManager.SelectedSnapPair.Feature.IsSelected)
                        DeleteFeature(SnapManager.SelectedSnapPair.Feature);
                }
            }
        }

        private void Map_MouseClick(object sender, Map.MouseEventArgs e)
        {
            if (SnapManager.SelectedSnapPair == null)
                return;

            DeleteFeature(SnapManager.SelectedSnapPair.Feature);
        }

        private void SnapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            // Having no snapped feature counts as deletable, so the minus cross shows; only a
            // locked feature switches to the ban cursor.
            MapControl.Map.Cursor = (e.Feature == null || !e.Feature.IsLocked)
                ? CustomCursors.CrossMinus
                : CustomCursors.CrossBan;
        }

        private void DeleteFeature(TedFeature feature)
        {
            if (feature.IsLocked)
            {
                _messageBoxServiceFactory().ShowWarning(Messages.LockedFeatureEditWarning);
                return;
            }

            // The geometry is cast to a point for the inside test. Whatever the user answers, the
            // delete is cancelled; Yes also asks for the edit area to be shown.
            if (CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, (MapPoint)feature.Geometry))
            {
                if (_messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    Messenger.Default.Send(new ShowEditAreaMessage());
                }
                return;
            }

            CompleteDelete(feature);
        }
    }
}
