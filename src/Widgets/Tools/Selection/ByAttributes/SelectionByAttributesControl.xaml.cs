/*
 * Code-behind for the attribute selection grid; its cell-changing handler posts the editor so each
 * edit reaches the bound row at once.
 */
using DevExpress.Xpf.Grid;


namespace Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes
{
	public partial class SelectionByAttributesControl
	{
		public SelectionByAttributesControl()
		{
			InitializeComponent();
		}

		void GridViewBase_OnCellValueChanging(object sender, CellValueChangedEventArgs e)
		{
			((TableView) sender).PostEditor();
		}
	}
}
