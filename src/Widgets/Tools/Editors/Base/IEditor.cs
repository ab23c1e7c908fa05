using System;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base
{
    /// <summary>
    /// Common interface for all editors.
    /// </summary>
    public interface IEditor
    {
        /// <summary>
        /// Description of the editor's action. Used for the Undo/Redo actions.
        /// </summary>
        string EditorActionDescription { get; }

        /// <summary>
        /// Event which is raised when the editing process ends.
        /// </summary>
        event EventHandler<EditingCompletedEventArgs> Completed;
    }
}
