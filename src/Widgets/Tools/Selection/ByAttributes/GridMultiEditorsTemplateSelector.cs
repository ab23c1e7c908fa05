/*
 * Chooses which editor template a DevExpress grid cell gets for an attribute row. A row whose
 * field has a coded value domain always gets the combo editor. Otherwise the field type picks a
 * date, decimal, whole-number or text editor, with text as the fallback for every other type; a
 * template left unset comes back as null.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using ESRI.ArcGIS.Client;

namespace Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes
{
    /// <summary>
    /// Class <see cref="GridMultiEditorsTemplateSelector"/> is a helper class which selects proper <c>DataTemplate</c> for editing cell of <c>GridControl</c>
    /// </summary>
    internal class GridMultiEditorsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextEditTemplate { get; set; }
        public DataTemplate DateEditTemplate { get; set; }
        public DataTemplate NumericEditTemplate { get; set; }
        public DataTemplate DecimalEditTemplate { get; set; }
        public DataTemplate ComboEditTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Assumes the item is a GridCellData whose row is an AttributeEditGridModel; any other
            // item makes the cast throw.
            var rowModel = (AttributeEditGridModel)((GridCellData)item).RowData.Row;

            if (rowModel.HasValueDomain)
            {
                return ComboEditTemplate;
            }

            switch (rowModel.FieldType)
            {
                case Field.FieldType.Date:
                    return DateEditTemplate;
                case Field.FieldType.Double:
                case Field.FieldType.Single:
                    return DecimalEditTemplate;
                case Field.FieldType.Integer:
                case Field.FieldType.SmallInteger:
                case Field.FieldType.OID:
                    return NumericEditTemplate;
                default:
                    return TextEditTemplate;
            }
        }
    }
}
