/*
 * Returns the tree list's selected row as a ValidationErrorFeatureModel, or null for other items.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    class RowClickEventArgsToFeatureConverter : IEventArgsConverter
    {
        public object Convert(object sender, object args)
        {
            return ((TreeListView)sender).DataControl.SelectedItem as ValidationErrorFeatureModel;
        }
    }
}
