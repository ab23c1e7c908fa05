/*
 * Describes one column of the attribute table grid.
 */
using System.Windows;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.AttributeTable
{
    public class AttributeTableGridColumnViewModel 
    {
        public string FieldName { get; private set; }
        public string Header { get; private set; }
        public int VisibleIndex { get; set; }
        public bool AllowColumnFiltering { get; private set; }


        public AttributeTableGridColumnViewModel(string fieldName, int visibleIndex, bool allowColumnFiltering = true)
        {
            // Wraps the name in an indexer path so the column reads the row's Attributes entry:
            // "ROAD" becomes "Attributes[ROAD]". Header keeps the raw name.
            FieldName = "Attributes[" + fieldName + "]";
            Header = fieldName;
            VisibleIndex = visibleIndex;
            AllowColumnFiltering = allowColumnFiltering;
        }
    }
}
