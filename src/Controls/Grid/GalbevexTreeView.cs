using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Controls.Grid
{
    /// <summary>
    /// The program's view of a tree list control.
    /// </summary>
    public class GalbevexTreeView : TreeListView
    {
    }
}
