/*
 * Code-behind for the single-feature attribute grid. It keeps the value editor closed on rows that
 * must not be edited and commits selection checkbox changes at once. Whether a row can be edited
 * depends on the field type and on the row's own Editable flag.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes;

namespace Welnevel.Ted.Editor.Widgets.AttributeEdit
{
    /// <summary>
    /// Interaction logic for AttributeEditorControl.xaml
    /// </summary>
    public partial class AttributeEditorControl : UserControl
    {
        public AttributeEditorControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Only the Value column is guarded, and other columns open normally. The row is cast to
        /// AttributeEditGridModel, so a row of any other type throws here.
        /// </summary>
        private void GridViewBase_OnShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            if (e.Column.FieldName != AttributeGridModel.ValuePropertyName)
            {
                return;
            }

            var attribute = (AttributeEditGridModel)e.Row;
            e.Cancel = !IsAttributeEditable(attribute);
        }

        /// <summary>
        /// PostEditor pushes the checkbox value into the row straight away instead of waiting for
        /// the cell to lose focus.
        /// </summary>
        private void GridViewBase_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == AttributeGridModel.IsSelectedPropertyName)
            {
                ((TableView)sender).PostEditor();
            }
        }

        /// <summary>
        /// Binary, identifier, geometry, raster and XML field types are always read-only here. Any
        /// other type returns attribute.Editable.
        /// </summary>
        public bool IsAttributeEditable(AttributeEditGridModel attribute)
        {
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.Blob)
            {
                return false;
            }
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.Guid)
            {
                return false;
            }
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.OID)
            {
                return false;
            }
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.Raster)
            {
                return false;
            }
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.GlobalID)
            {
                return false;
            }
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.XML)
            {
                return false;
            }
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.Geometry)
            {
                return false;
            }
            if (attribute.FieldType == ESRI.ArcGIS.Client.Field.FieldType.GeoRaster)
            {
                return false;
            }

            return attribute.Editable;
        }

    }
}
