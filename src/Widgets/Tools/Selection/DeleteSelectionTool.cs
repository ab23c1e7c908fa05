/*
 * Deletes the selected features of all editable layers after asking the user. Each selected
 * feature is sorted into one of three groups: locked, outside the edit area, or deletable, and a
 * delete change is built only for the last group. Those changes go to OnCompleted, and only if
 * ConfirmFeatureDelete agrees. The counts gathered in that pass decide which warning or question
 * the message box shows.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection
{
    /// <summary>
    /// Class <see cref="DeleteSelectionTool"/> implements single-run editor tool for deleting selected features
    /// </summary>
    public class DeleteSelectionTool : SingleRunEditorToolBase
    {
        /// <summary>
        /// Invoked each time a message box is needed rather than once in the constructor.
        /// </summary>
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteSelectionTool"/> class.
        /// </summary>
        /// <param name="projectManager">project manager</param>
        /// <param name="messageBoxServiceFactory">Factory for <c>IMessageBoxService</c>, needed to represent confirmation to user</param>
        public DeleteSelectionTool(IProjectManager projectManager, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, Messages.DeleteSelection, RibbonPosition.MassOperations,
            order: 9999, icon: ApplicationIcons.DeleteSelectionIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        /// <summary>
        /// Performs a specific action of this tool.
        /// </summary>
        protected override void PerformToolOperation()
        {
            DeleteSelectedFeatures();
        }

        public override bool CanBeActivated()
        {
            if (!base.CanBeActivated())
            {
                return false;
            }

            // Enabled only while some editable layer has a selection; e.g. selection counts 0 and
            // 2 sum to 2, so the tool can run.
            return CurrentProject.EditableLayers.Sum(x => x.SelectionCount) > 0;
        }

        private void DeleteSelectedFeatures()
        {
            var edits = new List<EditingChange>();
            // Skipped features are only counted, not collected; the counts feed the message texts.
            var lockedFeaturesCount = 0;
            var outsideFeaturesCount = 0;
            var affectedLayersCount = 0;
            // Ends up holding the name of the last layer that got a delete change; it is read only
            // when exactly one layer is affected, so it then names that layer.
            string layerTitle = null;

            foreach (var editableLayer in CurrentProject.EditableLayers)
            {
                bool isLayerRelevant = false;

                foreach (TedFeature selectedFeature in editableLayer.SelectedFeatures)
                {
                    // Locked is checked first, so a locked feature that is also outside the edit
                    // area is counted once, as locked.
                    if (selectedFeature.IsLocked)
                    {
                        lockedFeaturesCount++;
                    }
                    else if (!IsFeatureInsideEditArea(selectedFeature))
                    {
                        outsideFeaturesCount++;
                    }
                    else
                    {
                        edits.Add(EditingChange.GetDeleteEditingTuple(selectedFeature));
                        isLayerRelevant = true;
                    }
                }

                // A layer counts as affected only if at least one of its features will be deleted;
                // layers with only skipped features are left out.
                if (isLayerRelevant)
                {
                    affectedLayersCount++;
                    layerTitle = editableLayer.DisplayName;
                }
            }

            // Nothing is deleted unless this returns true; otherwise the built changes are
            // dropped.
            if (ConfirmFeatureDelete(affectedLayersCount, layerTitle, edits.Count, lockedFeaturesCount, outsideFeaturesCount))
            {
                OnCompleted(edits);
            }
        }

        private bool ConfirmFeatureDelete(int layersCount, string layerTitle, int deletedFeaturesCount, int lockedFeaturesCount, int outsideFeaturesCount)
        {
            // When nothing was skipped the user is not asked: zero deletable features returns
            // false quietly, and a single one returns true at once.
            if (lockedFeaturesCount == 0 && outsideFeaturesCount == 0)
            {
                if (deletedFeaturesCount == 0)
                {
                    return false;
                }
                if (deletedFeaturesCount == 1)
                {
                    return true;
                }
            }

            // Every selected feature was skipped: show a warning with the locked and outside
            // counts that apply, and delete nothing.
            if (deletedFeaturesCount == 0)
            {
                var message = Messages.M115 + Environment.NewLine;
                if (lockedFeaturesCount > 0)
                {
                    message = message + Environment.NewLine + GetLockedFeturesInfoMessage(lockedFeaturesCount);
                }
                if (outsideFeaturesCount > 0)
                {
                    message = message + Environment.NewLine + GetOutsideFeturesInfoMessage(outsideFeaturesCount);
                }

                _messageBoxServiceFactory().ShowWarning(message);
                return false;
            }

            // Example: 3 deletable, 1 locked and 0 outside give the confirmation text, a blank
            // line, then the locked note; deletion goes ahead only if the user answers Yes.
            var confirmationMessage = GetConfirmationMessage(layersCount, deletedFeaturesCount, layerTitle);
            if (lockedFeaturesCount > 0 || outsideFeaturesCount > 0)
            {
                confirmationMessage = confirmationMessage + Environment.NewLine;
            }

            if (lockedFeaturesCount > 0)
            {
                confirmationMessage = confirmationMessage + Environment.NewLine + GetLockedFeturesInfoMessage(lockedFeaturesCount);
            }

            if (outsideFeaturesCount > 0)
            {
                confirmationMessage = confirmationMessage + Environment.NewLine + GetOutsideFeturesInfoMessage(outsideFeaturesCount);
            }

            return _messageBoxServiceFactory().ShowQuestion(Messages.AttentionExclamation, confirmationMessage) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// With one layer the text names that layer and has separate forms for 1, 2 to 4, and 5 or
        /// more features. With several layers it gives the layer count, with forms for fewer than 5
        /// and for 5 or more.
        /// </summary>
        private string GetConfirmationMessage(int layersCount, int featuresCount, string layerTitle)
        {
            if (layersCount == 1)
            {
                if (featuresCount == 1)
                {
                    return string.Format(Messages.M062, layerTitle);
                }
                if (featuresCount < 5)
                {
                    return string.Format(Messages.M063, featuresCount, layerTitle);
                }
                return string.Format(Messages.M064, featuresCount, layerTitle);
            }
            if (featuresCount < 5)
            {
                return string.Format(Messages.M065, featuresCount, layersCount);
            }
            return string.Format(Messages.M066, featuresCount, layersCount);
        }

        /// <summary>
        /// Uses the same 1, 2 to 4, 5 or more split; callers pass a count here only when it is
        /// above zero.
        /// </summary>
        private string GetLockedFeturesInfoMessage(int lockedFeaturesCount)
        {
            if (lockedFeaturesCount == 1)
            {
                return Messages.M085;
            }
            if (lockedFeaturesCount < 5)
            {
                return string.Format(Messages.M086, lockedFeaturesCount);
            }
            return string.Format(Messages.M087, lockedFeaturesCount);
        }

        private string GetOutsideFeturesInfoMessage(int outsideFeaturesCount)
        {
            if (outsideFeaturesCount == 1)
            {
                return Messages.M112;
            }
            if (outsideFeaturesCount < 5)
            {
                return string.Format(Messages.M113, outsideFeaturesCount);
            }
            return string.Format(Messages.M114, outsideFeaturesCount);
        }
    }
}
