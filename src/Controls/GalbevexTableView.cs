using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Controls
{
    /// <summary>
    /// The program's table view of a grid control.
    /// </summary>
    public class GalbevexTableView : TableView
    {
    }
}
