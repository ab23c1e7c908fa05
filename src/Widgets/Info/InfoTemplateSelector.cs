/*
 * Chooses the cell template in the info tree list by the type of the row behind a grid cell. Layer
 * groups and layers share one template, and features use another.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Welnevel.Ted.Editor.Settings;
using FeatureInfo = Welnevel.Ted.Editor.Widgets.Info.FeatureInfo;

namespace Welnevel.Ted.Editor.Widgets.Info
{
    internal class InfoTemplateSelector : DataTemplateSelector
    {

        public DataTemplate LayerAndGroupTemplate { get; set; }
        public DataTemplate FeatureInfoTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var data = item as GridCellData;

            if (data != null)
            {
                var controller = data.RowData.Row;

                if (controller is InfoLayerGroup || controller is InfoLayer)
                {
                    return LayerAndGroupTemplate;
                }

                if (controller is FeatureInfo)
                {                    
                    return FeatureInfoTemplate;
                }
            }

            // Returns null for an item that is not a grid cell and for any other row type, so the
            // selector supplies no template.
            return null;
        }
    }
}
