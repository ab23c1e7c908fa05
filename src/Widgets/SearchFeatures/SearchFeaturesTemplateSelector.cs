/*
 * Picks the cell template for the search tree by the type of the row behind each grid cell.
 * SearchLayerGroup and SearchLayer rows share LayerAndGroupTemplate, and SearchFeatureInfo rows
 * get FeatureInfoTemplate. Items that are not GridCellData, and rows of any other type, get null.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures
{
    internal class SearchFeaturesTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LayerAndGroupTemplate { get; set; }

        public DataTemplate FeatureInfoTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var dataItem = item as GridCellData;
            if (dataItem != null)
            {
                var rowData = dataItem.RowData.Row;
                if (rowData is SearchLayerGroup || rowData is SearchLayer)
                {
                    return LayerAndGroupTemplate;
                }
                if (rowData is SearchFeatureInfo)
                {
                    return FeatureInfoTemplate;
                }
            }

            return null;
        }
    }
}
