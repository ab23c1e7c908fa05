/*
 * Code-behind for the mass attribute grid, mirroring the single-feature editor control. It keeps
 * the value editor closed on rows that cannot be edited and commits selection checkbox changes
 * straight away.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes;

namespace Welnevel.Ted.Editor.Widgets.AttributeEdit
{
    /// <summary>
    /// Interaction logic for MassAttributeEditControl.xaml
    /// </summary>
    public partial class MassAttributeEditControl : UserControl
    {
        public MassAttributeEditControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Guards only the Value column, and setting e.Cancel stops the editor from opening. The
        /// row is cast to AttributeEditGridModel, so a row of another type throws.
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
        /// Without PostEditor, the new IsSelected value stays in the editor until the cell loses
        /// focus, and the row keeps its old value.
        /// </summary>
        private void GridViewBase_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == AttributeGridModel.IsSelectedPropertyName)
            {
                ((TableView)sender).PostEditor();
            }
        }

        /// <summary>
        /// Blob, Guid, OID, Raster, GlobalID, XML, Geometry and GeoRaster fields are never editable
        /// here. Every other type returns the row's own Editable flag.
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
