namespace Welnevel.Ted.Editor.Widgets.StatusBar.Base
{
    /// <summary>
    /// Enumeration of the existing positions within a Status Bar.
    /// </summary>
    public enum StatusBarPosition
    {
        /// <summary>
        /// Items are aligned to the left or right end of the status bar.
        /// </summary>
        Left,
        Right
    }
}
