/*
 * Turns a tree-list row click into the Feature of the clicked grid's selected FeatureInfo, or null
 * when the selection is not a FeatureInfo.
 */
using System;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Widgets.Info
{
    class RowClickEventArgsToFeatureConverter : IEventArgsConverter
    {
        public object Convert(object sender, object args)
        {
            var data = (TreeListView)sender;
            var item = data.DataControl.SelectedItem as FeatureInfo;
            return item == null ? null : item.Feature;
        }
    }
}
