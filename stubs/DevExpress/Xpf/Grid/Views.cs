// Stand-in for the DevExpress WPF grid views, columns and event args, written from this program's
// calls. A view lists its control's rows (a row without a template of its own shows its columns'
// values, a row template shows them where it holds a RowControl; a column whose AllowEditing is True
// edits its cells in place; no drag and drop); it raises
// RowDoubleClick with the row and the column under the mouse, taking the visible columns side by side
// at their widths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    public enum GridViewNavigationStyle { Row, Cell }
    public enum ShowSearchPanelMode { Default, Never }

    public abstract class DataViewBase : Control
    {
        private bool _syncing;

        protected DataViewBase(Type rowsHostType)
        {
            Template = new ControlTemplate(GetType()) { VisualTree = new FrameworkElementFactory(rowsHostType, "PART_Rows") };
        }

        public DataControlBase DataControl { get; internal set; }
        /// <summary>
        /// NavigationStyle is only stored in this stub, whereas DevExpress uses it to decide
        /// whether focus moves from cell to cell or from row to row.
        /// </summary>
        public GridViewNavigationStyle NavigationStyle { get; set; }
        /// <summary>
        /// ShowSearchPanelMode is only stored here and no search panel is drawn, unlike DevExpress,
        /// which shows or hides the view's search panel by it.
        /// </summary>
        public ShowSearchPanelMode ShowSearchPanelMode { get; set; }
        /// <summary>
        /// CellStyle and RowStyle are kept but never applied to any cell or row in this stub,
        /// whereas DevExpress applies them to its cell and row elements.
        /// </summary>
        public Style CellStyle { get; set; }
        public Style RowStyle { get; set; }

        public event EventHandler<RowDoubleClickEventArgs> RowDoubleClick;
#pragma warning disable CS0067 // the stand-in's editors are always open; none is asked for
        public event EventHandler<ShowingEditorEventArgs> ShowingEditor;
#pragma warning restore CS0067
        public event EventHandler<CellValueChangedEventArgs> CellValueChanging;

        /// <summary>The binding of the cell the user is changing, while CellValueChanging runs.</summary>
        internal BindingExpressionBase EditedCell { get; private set; }

        internal ItemsControl RowsHost { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RowsHost = (ItemsControl)GetTemplateChild("PART_Rows");
            PrepareRowsHost(RowsHost);
            ShowRows();
        }

        public int GetRowHandleByMouseEventArgs(MouseEventArgs e) => RowHandleOf(RowContainerOf(e.OriginalSource as DependencyObject));

        internal void ShowRows()
        {
            if (RowsHost == null || DataControl == null) return;
            object selected = DataControl.SelectedItem;
            Sync(() => RowsHost.ItemsSource = RowsForHost());
            SelectRow(selected);
        }

        internal void SelectRow(object row) => Sync(() => SelectRowCore(row));

        /// <summary>Hands the host's selection to the control unless the view itself is changing it.</summary>
        protected void OnHostSelectionChanged(object row)
        {
            if (!_syncing && DataControl != null) DataControl.SelectedItem = row;
        }

        internal abstract IEnumerable RowsForHost();
        internal abstract void SelectRowCore(object row);
        internal abstract void PrepareRowsHost(ItemsControl host);
        internal virtual GridViewHitInfoBase CreateHitInfo(int rowHandle, BaseColumn column) => new GridViewHitInfoBase(rowHandle, column);

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            FrameworkElement container = RowContainerOf(e.OriginalSource as DependencyObject);
            BaseColumn column = container == null ? null : ColumnAt(e.GetPosition(container).X);
            RowDoubleClick?.Invoke(this, new RowDoubleClickEventArgs(CreateHitInfo(RowHandleOf(container), column), e.ChangedButton));
        }

        internal void RaiseCellValueChanging(BindingExpressionBase cell, BaseColumn column)
        {
            EditedCell = cell;
            try { CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(column)); }
            finally { EditedCell = null; }
        }

        private void Sync(Action action)
        {
            _syncing = true;
            try { action(); }
            finally { _syncing = false; }
        }

        private int RowHandleOf(FrameworkElement container) =>
            container == null || DataControl == null ? DataControlBase.InvalidRowHandle : DataControl.RowHandleOf(container.DataContext);

        private FrameworkElement RowContainerOf(DependencyObject d)
        {
            for (; d != null && d != this; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            {
                if (d is ListBoxItem || d is TreeViewItem) return (FrameworkElement)d;
            }
            return null;
        }

        private BaseColumn ColumnAt(double x)
        {
            foreach (BaseColumn column in DataControl.ColumnsCore.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
            {
                if ((x -= column.ActualWidth) < 0) return column;
            }
            return null;
        }
    }

    public abstract class GridViewBase : DataViewBase
    {
        protected GridViewBase() : base(typeof(ListBox))
        {
        }

        /// <summary>
        /// ShowGroupPanel is only stored; this stub draws no group panel, unlike DevExpress, where
        /// it shows the panel for grouping rows by a dragged column.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;

        internal override IEnumerable RowsForHost() => DataControl.Rows;
        internal override void SelectRowCore(object row) => ((ListBox)RowsHost).SelectedItem = row;
        internal override void PrepareRowsHost(ItemsControl host)
        {
            ((ListBox)host).SelectionChanged += (s, e) => { if (e.OriginalSource == host) OnHostSelectionChanged(((ListBox)host).SelectedItem); };
            host.ItemTemplateSelector = new ColumnCellsTemplateSelector(this);
        }

        /// <summary>
        /// A row with no template of its own for its type shows one cell per visible column: the
        /// value of the column's field at the column's width.
        /// </summary>
        private class ColumnCellsTemplateSelector : DataTemplateSelector
        {
            private readonly GridViewBase _view;

            public ColumnCellsTemplateSelector(GridViewBase view) => _view = view;

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (item == null || _view.DataControl == null) return null;
                for (Type type = item.GetType(); type != null; type = type.BaseType)
                {
                    if (_view.TryFindResource(new DataTemplateKey(type)) is DataTemplate) return null;
                }
                return _view.CellsTemplate(item);
            }
        }

        internal DataTemplate CellsTemplate(object row)
        {
            var cells = new FrameworkElementFactory(typeof(StackPanel));
            cells.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (BaseColumn column in DataControl.ColumnsCore.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
            {
                FrameworkElementFactory cell;
                if (column.AllowEditing == DefaultBoolean.True)
                {
                    cell = Editor(column, DataControlBase.GetFieldValue(row, column.FieldName) is bool);
                }
                else
                {
                    cell = new FrameworkElementFactory(typeof(TextBlock));
                    cell.SetBinding(TextBlock.TextProperty, new Binding(column.FieldName));
                }
                cell.SetValue(WidthProperty, column.ActualWidth);
                cells.AppendChild(cell);
            }
            return new DataTemplate { VisualTree = cells };
        }

        /// <summary>
        /// The in-place editor of a column that allows editing (a column left at Default stays
        /// read-only): a check box for a yes/no field, else a text box. A change the user makes raises
        /// CellValueChanging; the value reaches the row when the cell loses focus, or at once through
        /// TableView.PostEditor.
        /// </summary>
        private FrameworkElementFactory Editor(BaseColumn column, bool isCheck)
        {
            var editor = new FrameworkElementFactory(isCheck ? typeof(CheckBox) : typeof(TextBox));
            DependencyProperty value = isCheck ? ToggleButton.IsCheckedProperty : TextBox.TextProperty;
            editor.SetBinding(value, new Binding(column.FieldName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            void Changed(object sender, RoutedEventArgs e)
            {
                // Without the focus, the change is the row's own value being shown.
                var cell = (FrameworkElement)sender;
                if (cell.IsKeyboardFocusWithin) RaiseCellValueChanging(BindingOperations.GetBindingExpressionBase(cell, value), column);
            }
            if (isCheck)
            {
                editor.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(Changed));
                editor.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(Changed));
            }
            else
            {
                editor.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(Changed));
            }
            return editor;
        }
    }

    /// <summary>In a row's own template: the row's cells, as a row with no template of its own shows them.</summary>
    public class RowControl : ContentControl
    {
        public RowControl()
        {
            Loaded += (s, e) =>
            {
                DependencyObject view = this;
                while (view != null && !(view is GridViewBase)) view = VisualTreeHelper.GetParent(view);
                if (!(view is GridViewBase grid) || grid.DataControl == null) return;
                // The template first: with no template, the row would take its own template again.
                ContentTemplate = grid.CellsTemplate(DataContext);
                SetBinding(ContentProperty, new Binding());
            };
        }
    }

    public class TableView : GridViewBase
    {
        /// <summary>Hands the value of the cell being changed to its row at once.</summary>
        public void PostEditor() => EditedCell?.UpdateSource();
    }

    public partial class TreeListView : DataViewBase
    {
        private static readonly DataTemplate NodeTemplate = CreateNodeTemplate();
        private static readonly Style NodeStyle = CreateNodeStyle();
        private string _expandStateFieldName;
        private bool _autoExpandAllNodes;

        public TreeListView() : base(typeof(TreeView))
        {
        }

        public TreeListControl TreeListControl => DataControl as TreeListControl;

        /// <summary>Boolean property of an item that holds its node's expanded state, both ways.</summary>
        public string ExpandStateFieldName { get => _expandStateFieldName; set { _expandStateFieldName = value; DataControl?.RefreshData(); } }
        public bool AutoExpandAllNodes { get => _autoExpandAllNodes; set { _autoExpandAllNodes = value; DataControl?.RefreshData(); } }

        /// <summary>Raised for each node while the rows are built; a handled event decides the node's
        /// visibility, else FilterCriteria does.</summary>
        public event EventHandler<TreeListNodeFilterEventArgs> CustomNodeFilter;

        internal bool RaiseCustomNodeFilter(TreeListNode node, Func<bool> fits)
        {
            var e = new TreeListNodeFilterEventArgs(node) { Visible = true };
            CustomNodeFilter?.Invoke(this, e);
            return e.Handled ? e.Visible : fits();
        }

        internal IEnumerable ChildrenOf(object item) => TemplateChildrenOf(item);

        internal override IEnumerable RowsForHost() => TreeListControl?.RootNodes;

        internal override void SelectRowCore(object row)
        {
            List<TreeListNode> nodes = TreeListControl?.AllNodes ?? new List<TreeListNode>();
            TreeListNode match = row == null ? null : nodes.FirstOrDefault(n => Equals(n.Content, row));
            foreach (TreeListNode node in nodes) node.IsSelected = node == match;
        }

        internal override void PrepareRowsHost(ItemsControl host)
        {
            var tree = (TreeView)host;
            tree.ItemTemplate = NodeTemplate;
            tree.ItemContainerStyle = NodeStyle;
            tree.SelectedItemChanged += (s, e) => { if (e.OriginalSource == tree) OnHostSelectionChanged((e.NewValue as TreeListNode)?.Content); };
        }

        internal override GridViewHitInfoBase CreateHitInfo(int rowHandle, BaseColumn column) => new TreeListViewHitInfo(rowHandle, column);

        private static DataTemplate CreateNodeTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(TreeListNode.Content)));
            var template = new HierarchicalDataTemplate { ItemsSource = new Binding(nameof(TreeListNode.Nodes)), VisualTree = content };
            template.Seal();
            return template;
        }

        private static Style CreateNodeStyle()
        {
            var style = new Style(typeof(TreeViewItem));
            style.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(TreeListNode.IsExpanded)) { Mode = BindingMode.TwoWay }));
            style.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding(nameof(TreeListNode.IsSelected)) { Mode = BindingMode.TwoWay }));
            style.Seal();
            return style;
        }
    }

    public class BaseColumn : FrameworkContentElement
    {
        /// <summary>Width a column takes when none is set.</summary>
        private const double DefaultWidth = 100;
        private static readonly DependencyPropertyKey ActualWidthKey = DependencyProperty.RegisterReadOnly("ActualWidth", typeof(double), typeof(BaseColumn), new PropertyMetadata(DefaultWidth));
        public static readonly DependencyProperty ActualWidthProperty = ActualWidthKey.DependencyProperty;
        public static readonly DependencyProperty WidthProperty = Dp.Reg<BaseColumn, double>("Width", double.NaN,
            (c, e) => c.SetValue(ActualWidthKey, double.IsNaN(c.Width) ? DefaultWidth : c.Width));
        public static readonly DependencyProperty HeaderProperty = Dp.Reg<BaseColumn, object>("Header");
        public static readonly DependencyProperty FieldNameProperty = Dp.Reg<BaseColumn, string>("FieldName", null, (c, e) => c.Owner?.RefreshData());
        public static readonly DependencyProperty VisibleProperty = Dp.Reg<BaseColumn, bool>("Visible", true);
        public static readonly DependencyProperty AllowEditingProperty = Dp.Reg<BaseColumn, DefaultBoolean>("AllowEditing", DefaultBoolean.Default);
        private ColumnSortOrder _sortOrder;
        private ColumnSortMode _sortMode;

        internal DataControlBase Owner { get; set; }

        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double ActualWidth => (double)GetValue(ActualWidthProperty);
        /// <summary>
        /// The header is stored but this stub draws no column headers, whereas DevExpress shows it
        /// at the top of the column.
        /// </summary>
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public int VisibleIndex { get; set; } = -1;
        /// <summary>
        /// ShowInColumnChooser, AllowFocus, AllowResizing and the column's CellStyle are only
        /// stored here, with no column chooser, cell focus, resizing or cell styling, all of which
        /// DevExpress applies from them.
        /// </summary>
        public bool ShowInColumnChooser { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public DefaultBoolean AllowEditing { get => (DefaultBoolean)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public bool AllowResizing { get; set; } = true;
        public Style CellStyle { get; set; }
        public ColumnSortOrder SortOrder { get => _sortOrder; set { _sortOrder = value; Owner?.RefreshData(); } }
        public ColumnSortMode SortMode { get => _sortMode; set { _sortMode = value; Owner?.RefreshData(); } }
    }

    public class GridColumn : BaseColumn
    {
    }

    public class TreeListColumn : BaseColumn
    {
    }

    /// <summary>The data a cell template is given.</summary>
    public class GridCellData
    {
        /// <summary>
        /// RowData is never set in this stub and stays null, unlike DevExpress, which fills it with
        /// the data of the cell's row.
        /// </summary>
        public RowData RowData { get; }
    }

    public class RowData
    {
        /// <summary>
        /// Row is never set and stays null here, whereas DevExpress gives the row's data item.
        /// </summary>
        public object Row { get; }
    }

    public class GridViewHitInfoBase
    {
        internal GridViewHitInfoBase(int rowHandle, BaseColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }
        public BaseColumn Column { get; }
        public bool InRowCell => RowHandle != DataControlBase.InvalidRowHandle && Column != null;
    }

    public class TreeListViewHitInfo : GridViewHitInfoBase
    {
        internal TreeListViewHitInfo(int rowHandle, BaseColumn column) : base(rowHandle, column)
        {
        }
    }

    public class RowDoubleClickEventArgs : EventArgs
    {
        public RowDoubleClickEventArgs(GridViewHitInfoBase hitInfo, MouseButton changedButton)
        {
            HitInfo = hitInfo;
            ChangedButton = changedButton;
        }

        public GridViewHitInfoBase HitInfo { get; }
        public MouseButton ChangedButton { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(BaseColumn column) => Column = column;

        public BaseColumn Column { get; }
    }

    public class ShowingEditorEventArgs : CancelEventArgs
    {
        public BaseColumn Column { get; }
        public object Row { get; }
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(DataControlBase source, BaseColumn column, int listSourceRowIndex1, int listSourceRowIndex2, ColumnSortOrder sortOrder)
        {
            Source = source;
            Column = column;
            ListSourceRowIndex1 = listSourceRowIndex1;
            ListSourceRowIndex2 = listSourceRowIndex2;
            SortOrder = sortOrder;
        }

        public object Source { get; }
        public BaseColumn Column { get; }
        public int ListSourceRowIndex1 { get; }
        public int ListSourceRowIndex2 { get; }
        public ColumnSortOrder SortOrder { get; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>A search box; its SearchText follows the typed text both ways.</summary>
    public class GridSearchControl : TextBox
    {
        public static readonly DependencyProperty SearchTextProperty = Dp.Reg<GridSearchControl, string>("SearchText", null, (c, e) => c.Text = (string)e.NewValue ?? string.Empty, true);
        public string SearchText { get => (string)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value); }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Text != (SearchText ?? string.Empty)) SetCurrentValue(SearchTextProperty, Text);
        }
    }

    public class LightweightCellEditor : ContentControl
    {
    }

    public class GridRowContent : ContentControl
    {
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListNodeFilterEventArgs : EventArgs
    {
        public TreeListNodeFilterEventArgs(TreeListNode node) => Node = node;
        public TreeListNode Node { get; }
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }
}
