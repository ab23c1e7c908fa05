/*
 * Bundles a list of editing changes with a description of the action that produced them. The
 * single-change and enumerable constructors both lead to the IList constructor, which wraps the
 * list in a read-only collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base {
    public class EditingChangeSet : ReadOnlyCollection<EditingChange> {
        public string EditingActionDecription { get; private set; }

        public EditingChangeSet(string editingActionDecription, EditingChange change) : this(editingActionDecription, new[] { change }) { }

        public EditingChangeSet(string editingActionDecription, IEnumerable<EditingChange> changes) : this(editingActionDecription, changes.ToList()) { }

        /// <summary>
        /// Callers that pass an IList directly get a read-only view over their own list, so it is
        /// not copied.
        /// </summary>
        public EditingChangeSet(string editingActionDecription, IList<EditingChange> changes) : base(changes) {
            EditingActionDecription = editingActionDecription;
        }
    }
}
