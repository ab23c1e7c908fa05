/*
 * Event data for a completed edit that bundles the action description and its changes into a
 * single EditingChangeSet when constructed.
 */
using System.Collections.Generic;
using System;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base
{
	public class EditingCompletedEventArgs : EventArgs
	{
		public EditingChangeSet ChangeSet { get; private set; }

		public EditingCompletedEventArgs(string actionDescription, IEnumerable<EditingChange> changes)
		{
			ChangeSet = new EditingChangeSet(actionDescription, changes);
		}
	}
}
