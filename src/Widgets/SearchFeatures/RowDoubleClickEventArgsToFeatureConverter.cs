/*
 * Turns a tree-list row double-click into the Feature of the row under the cursor. The row is
 * found by the hit-tested row handle, not by the current selection. The result is null unless the
 * left button hit a row cell whose row is a SearchFeatureInfo.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures
{
    internal class RowDoubleClickEventArgsToFeatureConverter : IEventArgsConverter
    {
        #region IEventArgsConverter Members

        public object Convert(object sender, object args)
        {
            var treeList = (TreeListView)sender;
            var rowDoubleClickEventArgs = (RowDoubleClickEventArgs)args;
            // A double-click outside a row cell, or with any button other than the left one, falls
            // through to the final null.
            if (((TreeListViewHitInfo)rowDoubleClickEventArgs.HitInfo).InRowCell && rowDoubleClickEventArgs.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                var item = treeList.DataControl.GetRow(rowDoubleClickEventArgs.HitInfo.RowHandle) as SearchFeatureInfo;
                if (item == null)
                {
                    return null;
                }

                return item.Feature;
            }

            return null;
        }


        #endregion
    }
}
