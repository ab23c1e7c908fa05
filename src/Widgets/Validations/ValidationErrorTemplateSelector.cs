/*
 * Picks a grid cell template from the type of the row behind the cell, so that group, layer,
 * feature and single-error rows of the validation tree each get the template set through the
 * matching property.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    internal class ValidationErrorTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ErrorGroupItemTemplate { get; set; }
        public DataTemplate ErrorLayerTemplate { get; set; }
        public DataTemplate ErrorFeatureTemplate { get; set; }
        public DataTemplate ErrorTemplate { get; set; }
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Items that are not grid cells, and rows of any other type, fall through to null.
            var cell = item as GridCellData;
            if (cell != null)
            {
                object row = cell.RowData.Row;

                // Checking the abstract group base covers ValidationErrorGroupModel and every
                // other group row with one template.
                if (row is ValidationErrorGroupItemModel)
                    return ErrorGroupItemTemplate;

                if (row is ValidationErrorLayerModel)
                    return ErrorLayerTemplate;

                if (row is ValidationErrorFeatureModel)
                    return ErrorFeatureTemplate;

                if (row is ValidationErrorModel)
                    return ErrorTemplate;
            }

            return null;
        }
    }
}
