/*
 * Code-behind for the changeset grid that replaces the grid's ordering for the caption and marker
 * columns with comparisons on the underlying ChangesetModel rows.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Environment = System.Environment;

namespace Welnevel.Ted.Editor.Widgets.Changesets
{
    /// <summary>
    /// Interaction logic for ChangesetListControl.xaml
    /// </summary>
    public partial class ChangesetListControl
    {
        public ChangesetListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Caption sorting compares the numeric Id instead of the formatted caption text, so Id 9
        /// sorts before Id 10.
        /// </summary>
        private void GridControl_OnCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            var row1 = (ChangesetModel) ((DataControlBase) e.Source).GetRowByListIndex(e.ListSourceRowIndex1);
            var row2 = (ChangesetModel) ((DataControlBase) e.Source).GetRowByListIndex(e.ListSourceRowIndex2);            

            if (e.Column.FieldName == nameof(ChangesetModel.ChangesetCaption))
            {
                e.Result = row1.Id.CompareTo(row2.Id);
            }
            else if (e.Column.FieldName == nameof(ChangesetModel.UserMarker))
            {
                // In ascending order, rows without a marker go after marked rows: no marker
                // against Marker2 gives 1, so the unmarked row comes last. Two unmarked rows fall
                // back to Id order.
                if (!row1.UserMarker.HasValue && !row2.UserMarker.HasValue)
                {
                    e.Result = row1.Id.CompareTo(row2.Id);
                }
                else if (!row1.UserMarker.HasValue)
                {                    
                    e.Result = 1;
                }
                else if (!row2.UserMarker.HasValue)
                {                    
                    e.Result = - 1;
                }
                else
                {
                    e.Result = row1.UserMarker.Value.CompareTo(row2.UserMarker.Value);
                }                
            }

            e.Handled = true;
        }
    }
}
