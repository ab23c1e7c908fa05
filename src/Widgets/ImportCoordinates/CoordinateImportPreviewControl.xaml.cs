/*
 * Hosts the import preview grid and, while a cell value is changing, posts the active editor so
 * the edited value reaches the bound row immediately.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Widgets.ImportCoordinates
{
    /// <summary>
    /// Kontrol s náhledem zadaných bodů.
    /// </summary>
    public partial class CoordinateImportPreviewControl : UserControl
    {
        public CoordinateImportPreviewControl()
        {
            InitializeComponent();
        }

        #region Event handlers
        private void GridViewBase_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            ((TableView) sender).PostEditor();
        }
        #endregion Event handlers
    }
}
