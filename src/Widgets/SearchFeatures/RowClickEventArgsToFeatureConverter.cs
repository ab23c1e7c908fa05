/*
 * Turns a tree-list row click into the Feature of the selected row. The event args are ignored.
 * The result is null when nothing is selected or when the selected row is not a SearchFeatureInfo.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures
{
    internal class RowClickEventArgsToFeatureConverter : IEventArgsConverter
    {
        #region IEventArgsConverter Members

        public object Convert(object sender, object args)
        {
            var treeList = (TreeListView)sender;
            var item = treeList.DataControl.SelectedItem as SearchFeatureInfo;
            if (item == null)
            {
                return null;
            }
            return item.Feature;
        }


        #endregion
    }
}
