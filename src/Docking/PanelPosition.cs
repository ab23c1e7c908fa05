namespace Welnevel.Ted.Editor.Docking
{
    /// <summary>
    /// Enumeration which defines where a Panel should be or is docked.
    /// </summary>
    public enum PanelPosition
    {
        /// <summary>
        /// Panel is not docked and floats in its own window.
        /// </summary>
        Float,
        Left,
        Bottom,
        Central
    }
}
