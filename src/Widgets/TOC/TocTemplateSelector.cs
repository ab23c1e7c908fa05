/*
 * Chooses one of four settable data templates for a DevExpress grid cell by the view model type of
 * the cell's row, so each kind of row renders with its own template.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.TOC
{
    internal class TocTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A template left unset stays null, so rows of that type get null.
        /// </summary>
        public DataTemplate TocGroupTemplate { get; set; }
        public DataTemplate TocLayerTemplate { get; set; }
        public DataTemplate LegendGroupTemplate { get; set; }
        public DataTemplate LegendSymbolTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not grid cell data, and rows of any other type, get null.
            if (item is GridCellData cellData)
            {
                object row = cellData.RowData.Row;
                // The checks run in order, so a row matching several types through inheritance
                // gets the first matching template.
                if (row is TocGroupViewModel)
                    return TocGroupTemplate;

                if (row is TocLayerViewModel)
                    return TocLayerTemplate;

                if (row is LegendGroupViewModel)
                    return LegendGroupTemplate;

                if (row is LegendSymbolViewModel)
                    return LegendSymbolTemplate;
            }
            return null;
        }
    }
}
