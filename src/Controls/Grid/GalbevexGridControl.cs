using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Controls.Grid
{
    /// <summary>
    /// The program's grid control.
    /// </summary>
    public class GalbevexGridControl : GridControl
    {
    }
}
