namespace Welnevel.Ted.Editor.Controls
{
    /// <summary>
    /// What a button's tooltip tells: the key that does the same, and the text shown when no
    /// other is given.
    /// </summary>
    public class TooltipInfo
    {
        public string HotKey { get; set; }

        public string FallbackText { get; set; }
    }
}
