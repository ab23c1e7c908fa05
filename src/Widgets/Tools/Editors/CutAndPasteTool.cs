/*
 * Moves the selected features of visible layers whose geometry type matches the target layer into
 * the target layer, as one edit that adds copies and deletes the originals. PerformToolOperation
 * collects each layer's selection, and ValidateFeatures warns the user and prunes those lists in
 * place. CutAndPasteFeatures then turns the survivors into geometry and attribute pairs and passes
 * them, with the deletions, to CompleteEdit. For a selectable target, two handlers are attached to
 * the target layer before the edit, and whichever fires first detaches both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;

using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;


namespace Welnevel.Ted.Editor.Widgets.Tools.Editors
{
    public partial class CutAndPasteTool : SingleRunEditorToolWithTargetLayer
    {
        /// <summary>
        /// Invoked anew for every message, so each warning or question uses whatever instance the
        /// factory returns at that moment.
        /// </summary>
        private readonly Func<DevExpress.Mvvm.IMessageBoxService> _messageBoxServiceFactory;

        #region Constructor

        public CutAndPasteTool(IProjectManager projectManager,
                               Func<DevExpress.Mvvm.IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, EditorTargetLayerType.All, Messages.CutAndPaste, RibbonPosition.MassOperations, 1, ApplicationIcons.CutAndPasteToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        #endregion

        #region Method

        protected override void PerformToolOperation()
        {
            var targetLayer = base.CurrentProject.TargetLayer;
            var targetTocLayer = base.CurrentProject.TargetTocLayer;
            // ToList gives each layer its own list, because ValidateFeatures removes entries from
            // these lists in place. The cast cannot fail here, since FilterTocLayers already
            // rejected layers that are not TedFeatureLayer.
            var featuresToCopy = CurrentProject.TocLayers.Where(
                tocLayer => this.FilterTocLayers(tocLayer, targetLayer)).
                ToDictionary(x => x, y => ((TedFeatureLayer)y.TedLayer).SelectedFeatures.ToList());

            // Returns false after a warning; on true the lists may be shorter than the original
            // selections.
            if (!this.ValidateFeatures(featuresToCopy, targetTocLayer))
                return;

            // Only a selectable target gets the handlers that reselect the newly created features
            // once the edit lands.
            if (targetTocLayer.IsSelectable)
            {
                targetLayer.FeaturesChanged += this.targetLayer_FeaturesChanged;
                targetLayer.SaveEditsFailed += this.targetLayer_SaveEditsFailed;
            }

            this.CutAndPasteFeatures(featuresToCopy, targetTocLayer);
        }

        public override bool CanBeActivated()
        {
            if (!base.CanBeActivated())
                return false;

            // A selection on any non-editable layer disables the tool, even when editable layers
            // also have selections.
            if (CurrentProject.TocLayers.Where(
                    x => !x.CanBeEditable).
                    Select(x => x.TedLayer).
                    OfType<TedFeatureLayer>().
                    Sum(x => x.SelectionCount) > 0)
                return false;

            // This counts every feature layer in Layers, including hidden ones, so the tool can be
            // enabled while PerformToolOperation finds no qualifying layer and shows the M019
            // warning.
            return CurrentProject.Layers.OfType<TedFeatureLayer>().Sum(x => x.SelectionCount) > 0;
        }

        /// <summary>
        /// Detaches both handlers first, so later changes to the target do not reset the selection
        /// again. It then clears the selection on every feature layer and selects only the features
        /// reported as new.
        /// </summary>
        private void targetLayer_FeaturesChanged(object sender, FeaturesChangedEventArgs e)
        {
            var targetLayer = (TedFeatureLayer)sender;

            targetLayer.FeaturesChanged -= this.targetLayer_FeaturesChanged;
            targetLayer.SaveEditsFailed -= this.targetLayer_SaveEditsFailed;

            foreach (var tedLayer in CurrentProject.Layers.OfType<TedFeatureLayer>())
                tedLayer.ClearSelection();

            targetLayer.SelectFeaturesByObjectId(e.NewFeatures.Select(x => x.ObjectId));
        }

        /// <summary>
        /// A failed save only detaches the handlers and leaves all selections as they were.
        /// </summary>
        private void targetLayer_SaveEditsFailed(object sender, EventArgs e)
        {
            var targetLayer = (TedFeatureLayer)sender;

            targetLayer.FeaturesChanged -= this.targetLayer_FeaturesChanged;
            targetLayer.SaveEditsFailed -= this.targetLayer_SaveEditsFailed;
        }

        /// <summary>
        /// For example, with a polygon target, a visible polygon layer with 3 selected features
        /// qualifies, but a hidden one or a line layer does not. The target layer itself qualifies
        /// when it is visible and has a selection.
        /// </summary>
        private bool FilterTocLayers(TocLayerViewModel tocLayer, TedFeatureLayer targetLayer)
        {
            var tedLayer = tocLayer.TedLayer as TedFeatureLayer;

            if (!tocLayer.IsVisible || tedLayer == null)
                return false;

            return tedLayer.SelectionCount > 0 && tedLayer.LayerInfo.GeometryType == targetLayer.LayerInfo.GeometryType;
        }

        private void CutAndPasteFeatures(Dictionary<TocLayerViewModel, List<TedFeature>> featuresToCopy,
                                         TocLayerViewModel targetTocLayer)
        {
            var targetLayer = (TedFeatureLayer)targetTocLayer.TedLayer;
            var newFeatures = new List<KeyValuePair<Geometry, IDictionary<string, object>>>();

            // The source Geometry object is reused as it is. Only the attributes are copied into a
            // new dictionary.
            foreach (var sourceFeature in featuresToCopy.SelectMany(x => x.Value))
            {
                var attributes = CopyAttributes(sourceFeature);
                var newFeature = new KeyValuePair<Geometry, IDictionary<string, object>>(sourceFeature.Geometry, attributes);
                newFeatures.Add(newFeature);
            }

            // Locked features are pasted into the target but are not deleted from their source, so
            // for them the tool acts as a copy. The query is deferred and reads IsLocked when it
            // is enumerated.
            var featuresToDelete = featuresToCopy.SelectMany(x => x.Value).Where(x => !x.IsLocked);

            base.CompleteEdit(new Dictionary<TedFeatureLayer, IEnumerable<KeyValuePair<Geometry, IDictionary<string, object>>>>
            {
                { targetLayer, newFeatures }
            }, featuresToDelete);
        }

        private bool ValidateFeatures(Dictionary<TocLayerViewModel, List<TedFeature>> features,
                                      TocLayerViewModel targetTocLayer)
        {
            var targetLayer = (TedFeatureLayer)targetTocLayer.TedLayer;
            // An empty dictionary means no visible layer of the target's geometry type had a
            // selection.
            if (!features.Any())
            {
                this._messageBoxServiceFactory().ShowWarning(string.Format(Messages.M019, targetLayer.LayerInfo.GeometryType));
                return false;
            }

            // Text and non-text sources cannot be mixed, and text sources need a text target.
            if (features.Keys.Any(tocLayer => tocLayer.IsForTextLayer))
            {
                if (features.Keys.Any(tocLayer => !tocLayer.IsForTextLayer))
                {
                    this._messageBoxServiceFactory().ShowWarning(Messages.M050);
                    return false;
                }

                if (!targetTocLayer.IsForTextLayer)
                {
                    this._messageBoxServiceFactory().ShowWarning(Messages.M051);
                    return false;
                }
            }

            // Conversely, a text target accepts only text sources.
            if (targetTocLayer.IsForTextLayer)
            {
                if (features.Keys.Any(tocLayer => !tocLayer.IsForTextLayer))
                {
                    this._messageBoxServiceFactory().ShowWarning(Messages.M052);
                    return false;
                }
            }

            // Deleted features are dropped in place. If all of them were deleted, for example 2 of
            // 2, the tool stops with M020.
            var totalFeatureCount = features.Values.SelectMany(x => x).Count();
            var removedDeletedFeatureCount = 0;
            foreach (var tedFeatures in features.Select(x => x.Value))
            {
                foreach (var deletedFeature in tedFeatures.Where(x => x.IsDeleted).ToList())
                {
                    tedFeatures.Remove(deletedFeature);
                    removedDeletedFeatureCount++;
                }
            }

            if (removedDeletedFeatureCount == totalFeatureCount)
            {
                this._messageBoxServiceFactory().ShowWarning(Messages.M020);
                return false;
            }

            var removedOutsideFeatureCount = 0;
            // Recounted after the deleted features are removed, so the check below compares
            // against what remains. For example, 5 selected, 1 deleted and 4 outside gives 4 == 4,
            // and the tool stops.
            totalFeatureCount = features.Values.SelectMany(x => x).Count();
            var lockedFeatureExists = false;

            if (CurrentProject.EditArea != null)
            {
                foreach (var tedFeatures in features.Select(x => x.Value))
                {
                    // Locked state is checked before features outside the area are removed, so a
                    // locked feature outside the area still counts. Without an edit area this flag
                    // stays false.
                    lockedFeatureExists = lockedFeatureExists || tedFeatures.Any(x => x.IsLocked);

                    foreach (var outsideFeature in tedFeatures.Where(x => !this.IsFeatureInsideEditArea(x)).ToList())
                    {
                        tedFeatures.Remove(outsideFeature);
                        removedOutsideFeatureCount++;
                    }
                }

                if (removedOutsideFeatureCount == totalFeatureCount)
                {
                    // A Yes answer asks for the edit area to be shown. Every answer still cancels
                    // the operation.
                    if (this._messageBoxServiceFactory().Show(Messages.M116, Messages.AttentionExclamation, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                    {
                        DevExpress.Mvvm.Messenger.Default.Send(new ShowEditAreaMessage());
                    }

                    return false;
                }
            }

            // The warning is chosen by which removals happened. When a locked feature exists, a
            // message is shown even if nothing was removed (M090). Without one, no removals means
            // no message.
            if (lockedFeatureExists)
            {
                if (removedDeletedFeatureCount > 0 && removedOutsideFeatureCount > 0)
                    this._messageBoxServiceFactory().ShowWarning(Messages.M119);
                else if (removedDeletedFeatureCount > 0 && removedOutsideFeatureCount == 0)
                    this._messageBoxServiceFactory().ShowWarning(Messages.M089);
                else if (removedDeletedFeatureCount == 0 && removedOutsideFeatureCount > 0)
                    this._messageBoxServiceFactory().ShowWarning(Messages.M120);
                else
                    this._messageBoxServiceFactory().ShowWarning(Messages.M090);
            }
            else
            {
                if (removedDeletedFeatureCount > 0 && removedOutsideFeatureCount > 0)
                    this._messageBoxServiceFactory().ShowWarning(Messages.M118);
                else if (removedDeletedFeatureCount > 0 && removedOutsideFeatureCount == 0)
                    this._messageBoxServiceFactory().ShowWarning(Messages.M021);
                else if (removedDeletedFeatureCount == 0 && removedOutsideFeatureCount > 0)
                    this._messageBoxServiceFactory().ShowWarning(Messages.M117);
            }

            return true;
        }

        /// <summary>
        /// The dictionary is new, but the attribute values are the same objects as in the source.
        /// </summary>
        private static IDictionary<string, object> CopyAttributes(TedFeature sourceFeature)
        {
            return sourceFeature.Attributes.ToDictionary(attribute => attribute.Key, attribute => attribute.Value);
        }

        #endregion
    }
}
