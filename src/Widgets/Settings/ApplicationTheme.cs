namespace Welnevel.Ted.Editor.Widgets.Settings
{
    /// <summary>
    /// Enumeration of all available ApplicationThemes.
    /// </summary>
    public enum ApplicationTheme
    {
        /// <summary>
        /// Light theme; the other members give darker variants.
        /// </summary>
        White,
        LightGray,
        DarkGray
    }
}
