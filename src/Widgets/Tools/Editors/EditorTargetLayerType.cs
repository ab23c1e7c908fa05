namespace Welnevel.Ted.Editor.Widgets.Tools.Editors
{
    /// <summary>
    /// Limits an editor to textual layers, nontextual layers or both.
    /// </summary>
    public enum EditorTargetLayerType
    {
        /// <summary>
        /// Editor target layer is both textual and nontextual.
        /// </summary>
        All,

        /// <summary>
        /// Editor target layer is nontextual.
        /// </summary>
        NonTextual,

        /// <summary>
        /// Editor target layer is textual.
        /// </summary>
        Textual
    }
}
