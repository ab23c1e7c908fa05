/*
 * Keeps an undo and redo history for feature edits. Each change set that an editor reports is
 * applied to its feature layers at once and pushed onto the undo stack. Undo and redo move a set
 * between the two stacks, reverting or reapplying it on the way. Every apply or revert ends with
 * one save per distinct layer touched. Undo and redo each get a ribbon command in two ribbon
 * positions; each command is enabled while its stack has entries, and its tooltip follows the set
 * on top. Both stacks are emptied when the project closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Editors.Helpers;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Base;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools
{
    public class EditorManager : RibbonWidgetBase
    {
        #region Private Fields

        private readonly IProjectManager _projectManager;
        /// <summary>
        /// The newest set is on top. A new edit clears the redo stack, so redo only replays sets
        /// undone since the last edit.
        /// </summary>
        private readonly ObservableStack<EditingChangeSet> _undoStack;
        private readonly ObservableStack<EditingChangeSet> _redoStack;

        /// <summary>
        /// These are pairs of view models for the same action, one per ribbon position, so both in
        /// a pair get the same tooltip update.
        /// </summary>
        private readonly RibbonCommandViewModel _undoCommandViewModel1;
        private readonly RibbonCommandViewModel _undoCommandViewModel2;
        private readonly RibbonCommandViewModel _redoCommandViewModel1;
        private readonly RibbonCommandViewModel _redoCommandViewModel2;

        #endregion

        public EditorManager(IProjectManager projectManager, IEditor[] editors)
        {
            _projectManager = projectManager;
            _projectManager.ProjectClosing += _projectManager_ProjectClosing;
            editors.ForEach(editor => editor.Completed += editor_Completed);

            _undoStack = new ObservableStack<EditingChangeSet>();
            _redoStack = new ObservableStack<EditingChangeSet>();

            // The can-execute lambdas read the stacks each time they are queried, so the buttons
            // follow the stacks without extra notification code.
            _undoCommandViewModel1 = CreateRibbonCommand(RibbonPosition.ManageTools, 0, Messages.Undo, Undo, () => _undoStack.Any(), ApplicationIcons.UndoIcon);
            _undoCommandViewModel2 = CreateRibbonCommand(RibbonPosition.SelectionEditationManagement, 0, Messages.Undo, Undo, () => _undoStack.Any(), ApplicationIcons.UndoIcon);
            _redoCommandViewModel1 = CreateRibbonCommand(RibbonPosition.ManageTools, 1, Messages.Redo, Redo, () => _redoStack.Any(), ApplicationIcons.RedoIcon);
            _redoCommandViewModel2 = CreateRibbonCommand(RibbonPosition.SelectionEditationManagement, 1, Messages.Redo, Redo, () => _redoStack.Any(), ApplicationIcons.RedoIcon);

            // The tooltip shows the description of the set that the next undo would revert, or
            // nothing when the stack is empty.
            _undoStack.CollectionChanged += (s, e) =>
            {
                _undoCommandViewModel1.Tooltip = _undoStack.IsEmpty ? null : _undoStack.Peek().EditingActionDecription;
                _undoCommandViewModel2.Tooltip = _undoStack.IsEmpty ? null : _undoStack.Peek().EditingActionDecription;
            };
            _redoStack.CollectionChanged += (s, e) =>
            {
                _redoCommandViewModel1.Tooltip = _redoStack.IsEmpty ? null : _redoStack.Peek().EditingActionDecription;
                _redoCommandViewModel2.Tooltip = _redoStack.IsEmpty ? null : _redoStack.Peek().EditingActionDecription;
            };
        }

        /// <summary>
        /// The set is applied here, not only recorded. Any pending redo history is dropped, because
        /// it was built on a state this edit has replaced.
        /// </summary>
        private void editor_Completed(object sender, EditingCompletedEventArgs e)
        {
            ApplyEdits(e.ChangeSet);
            _undoStack.Push(e.ChangeSet);
            _redoStack.Clear();
        }

        private void _projectManager_ProjectClosing(object sender, EventArgs e)
        {
            // Emptied so that no set from the closing project can be undone or redone afterwards.
            _undoStack.Clear();
            _redoStack.Clear();
        }

        #region Undo/Redo

        private void Undo()
        {
            // Returns without effect on an empty stack rather than popping it.
            if (!_undoStack.Any()) return;

            var changeSet = _undoStack.Pop();
            ApplyEdits(changeSet, true);
            _redoStack.Push(changeSet);
        }

        private void Redo()
        {
            if (!_redoStack.Any()) return;

            var changeSet = _redoStack.Pop();
            ApplyEdits(changeSet);
            _undoStack.Push(changeSet);
        }

        /// <summary>
        /// Sends each change to ApplyChange or RevertChange, then calls SaveEdits once per distinct
        /// FeatureLayer. For example, five changes on two layers give two saves.
        /// </summary>
        private void ApplyEdits(IList<EditingChange> changes, bool reverse = false)
        {
            if (!reverse)
            {
                changes.ForEach(ApplyChange);
            }
            else
            {
                changes.ForEach(RevertChange);
            }

            changes.Select(x => x.FeatureLayer)
                .Distinct()
                .ForEach(layer => layer.SaveEdits());
        }

        private void ApplyChange(EditingChange change)
        {
            // Because && binds tighter than ||, this also matches a creation whose Feature is
            // already set. On the first apply Feature is null, so the change goes to AddFeature,
            // which stores the new feature. After undo deletes it, redo undeletes that same
            // feature instead of adding a duplicate.
            if (change.UndeleteFeature || change.OldGeometry == null && change.Feature != null)
            {
                change.FeatureLayer.UndeleteFeature(change.Feature);
            }
            else if (change.OldGeometry == null)
            {
                change.Feature = change.FeatureLayer.AddFeature(change.NewGeometry, change.NewAttributes, change.SetEditorAttributes);
            }
            else if (change.NewGeometry == null)
            {
                // A null new geometry marks a deletion of an existing feature.
                change.FeatureLayer.DeleteFeature(change.Feature, false);
            }
            else
            {
                // Captures the feature's current editor fields before UpdateFeature changes them,
                // so RevertChange can restore them.
                AddEditorFieldsToOldAttributes(change);

                // With SupressGeometrySetting set, only attributes are written and null is passed
                // as the geometry.
                var geometry = change.SupressGeometrySetting ? null : change.NewGeometry;
                change.FeatureLayer.UpdateFeature(change.Feature, geometry, change.NewAttributes, null);
            }
        }

        private void RevertChange(EditingChange change)
        {
            // Mirrors ApplyChange case for case: an undelete or a creation is undone by deleting,
            // a deletion by undeleting, and an update by writing back the old geometry and
            // attributes.
            if (change.UndeleteFeature)
            {
                change.FeatureLayer.DeleteFeature(change.Feature, false);
            }
            else if (change.OldGeometry == null)
            {
                change.FeatureLayer.DeleteFeature(change.Feature, false);
            }
            else if (change.NewGeometry == null)
            {
                change.FeatureLayer.UndeleteFeature(change.Feature);
            }
            else
            {
                var editorField = _projectManager.CurrentProject.Configuration.EditorFieldName;
                var editedField = _projectManager.CurrentProject.Configuration.EditedFieldName;
                // The as casts give null when the stored value is not an int or DateTime, and the
                // key check gives null when it is missing. The pair goes to UpdateFeature as the
                // editor and edited values to restore.
                var editor = change.OldAttributes.ContainsKey(editorField) ? change.OldAttributes[editorField] as int? : null;
                var edited = change.OldAttributes.ContainsKey(editedField) ? change.OldAttributes[editedField] as DateTime? : null;

                var geometry = change.SupressGeometrySetting ? null : change.OldGeometry;
                change.FeatureLayer.UpdateFeature(change.Feature, geometry, change.OldAttributes, new Tuple<int?, DateTime?>(editor, edited));
            }
        }

        private void AddEditorFieldsToOldAttributes(EditingChange change)
        {
            var editorField = _projectManager.CurrentProject.Configuration.EditorFieldName;
            var editedField = _projectManager.CurrentProject.Configuration.EditedFieldName;

            // Only missing keys are added, so a value captured on the first apply is kept when the
            // same set is redone.
            if (!change.OldAttributes.ContainsKey(editorField) && change.Feature.Attributes.ContainsKey(editorField))
            {
                change.OldAttributes.Add(editorField, change.Feature.Attributes[editorField]);
            }

            if (!change.OldAttributes.ContainsKey(editedField) && change.Feature.Attributes.ContainsKey(editedField))
            {
                change.OldAttributes.Add(editedField, change.Feature.Attributes[editedField]);
            }
        }

        #endregion

        public override IEnumerable<RibbonCommandViewModel> GetRibbonCommands()
        {
            // Returns the same four instances on every call, the undo pair first and then the redo
            // pair.
            yield return _undoCommandViewModel1;
            yield return _undoCommandViewModel2;

            yield return _redoCommandViewModel1;
            yield return _redoCommandViewModel2;
        }
    }
}
