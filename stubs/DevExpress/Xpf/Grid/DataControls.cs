// Stand-in for the DevExpress WPF grid and tree list, written from this program's calls. Plain WPF:
// the control shows its view (a grid, under a row of its columns' headers), the view lists the rows
// (grid: list box, tree list: tree view); the rows are the source items filtered by FilterCriteria
// (and, in a tree, by the view's CustomNodeFilter) and sorted by the columns' SortOrder. Row handle k
// is the k-th of these rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode { None, AddNew }
    public enum ClipboardCopyMode { Default, ExcludeHeader }
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum ColumnSortMode { Default, Custom }

    public abstract class DataControlBase : Control
    {
        public const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty = Dp.Reg<DataControlBase, object>("ItemsSource", null, (c, e) => c.RefreshData());
        public static readonly DependencyProperty SelectedItemProperty = Dp.Reg<DataControlBase, object>("SelectedItem", null, (c, e) => c.OnSelectedItemChanged(e), true);
        public static readonly DependencyProperty FilterCriteriaProperty = Dp.Reg<DataControlBase, CriteriaOperator>("FilterCriteria", null, (c, e) => c.RefreshData(), true);
        public static readonly DependencyProperty ViewProperty = Dp.Reg<DataControlBase, DataViewBase>("View", null, (c, e) => c.OnViewChanged((DataViewBase)e.OldValue, (DataViewBase)e.NewValue));

        private readonly List<Action> _unhook = new List<Action>();
        private List<object> _rows = new List<object>();
        private bool _dirty = true, _queued;

        protected DataControlBase()
        {
            var view = new FrameworkElementFactory(typeof(ContentPresenter));
            view.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ViewProperty));
            Template = new ControlTemplate(typeof(DataControlBase)) { VisualTree = view };
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public CriteriaOperator FilterCriteria { get => (CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        /// <summary>
        /// Nothing in this stub reads this value, so no columns are generated from the row type; in
        /// DevExpress, AddNew adds a column for each item property.
        /// </summary>
        public AutoGenerateColumnsMode AutoGenerateColumns { get; set; }
        /// <summary>
        /// Nothing in this stub reads this value, and the stub has no clipboard copy at all, unlike
        /// DevExpress grids, which copy the selected rows on Ctrl+C.
        /// </summary>
        public ClipboardCopyMode ClipboardCopyMode { get; set; }
        /// <summary>
        /// Nothing in this stub reads this value, and the template draws no border either way.
        /// </summary>
        public bool ShowBorder { get; set; } = true;

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        internal DataViewBase ViewCore => (DataViewBase)GetValue(ViewProperty);
        internal abstract IEnumerable<BaseColumn> ColumnsCore { get; }

        internal List<object> Rows
        {
            get
            {
                if (_dirty)
                {
                    _dirty = false;
                    _unhook.ForEach(a => a());
                    _unhook.Clear();
                    Watch(ItemsSource);
                    bool shown = _rows.Contains(SelectedItem);
                    _rows = BuildRows(ItemsSource as IEnumerable ?? Array.Empty<object>());
                    // A selected row that the rebuild drops is no longer selected, as in a grid.
                    if (shown && !_rows.Contains(SelectedItem)) SelectedItem = null;
                }
                return _rows;
            }
        }

        /// <summary>
        /// Handles here are plain positions in the filtered and sorted list, with no group rows;
        /// DevExpress gives group rows negative handles.
        /// </summary>
        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? Rows[rowHandle] : null;

        public object GetRowByListIndex(int listSourceRowIndex)
        {
            if (ItemsSource is IList list)
                return listSourceRowIndex >= 0 && listSourceRowIndex < list.Count ? list[listSourceRowIndex] : null;
            return (ItemsSource as IEnumerable)?.Cast<object>().ElementAtOrDefault(listSourceRowIndex);
        }

        /// <summary>Rebuilds the rows; the view shows them once the dispatcher is free.</summary>
        public void RefreshData()
        {
            _dirty = true;
            if (_queued) return;
            _queued = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _queued = false;
                ViewCore?.ShowRows();
            }));
        }

        internal abstract List<object> BuildRows(IEnumerable source);

        internal virtual int RowHandleOf(object rowOrNode)
        {
            int index = Rows.IndexOf(rowOrNode);
            return index < 0 ? InvalidRowHandle : index;
        }

        internal void Watch(object collection)
        {
            if (collection is INotifyCollectionChanged notifying)
            {
                NotifyCollectionChangedEventHandler handler = (s, e) => RefreshData();
                notifying.CollectionChanged += handler;
                _unhook.Add(() => notifying.CollectionChanged -= handler);
            }
        }

        internal void WatchProperty(object row, string name, Action changed)
        {
            if (row is INotifyPropertyChanged notifying)
            {
                PropertyChangedEventHandler handler = (s, e) => { if (e.PropertyName == name) changed(); };
                notifying.PropertyChanged += handler;
                _unhook.Add(() => notifying.PropertyChanged -= handler);
            }
        }

        /// <summary>Whether the row passes FilterCriteria (no criteria: every row does).</summary>
        internal bool Fits(object row, Dictionary<Type, ExpressionEvaluator> evaluators)
        {
            CriteriaOperator criteria = FilterCriteria;
            if (criteria is null || row == null) return true;
            Type type = row.GetType();
            if (!evaluators.TryGetValue(type, out ExpressionEvaluator evaluator))
                evaluators[type] = evaluator = new ExpressionEvaluator(TypeDescriptor.GetProperties(type), criteria);
            return evaluator.Fit(row);
        }

        /// <summary>Value of a (dotted) field path such as "Point.X".</summary>
        internal static object GetFieldValue(object row, string path)
        {
            foreach (string name in (path ?? string.Empty).Split('.'))
            {
                if (row == null) return null;
                row = TypeDescriptor.GetProperties(row)[name]?.GetValue(row);
            }
            return row;
        }

        protected override IEnumerator LogicalChildren =>
            ColumnsCore.Cast<object>().Concat(new object[] { ViewCore }).Where(x => x != null).GetEnumerator();

        protected void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (BaseColumn column in e.OldItems ?? Array.Empty<BaseColumn>())
            {
                column.Owner = null;
                RemoveLogicalChild(column);
            }
            foreach (BaseColumn column in e.NewItems ?? Array.Empty<BaseColumn>())
            {
                column.Owner = this;
                AddLogicalChild(column);
            }
            RefreshData();
        }

        private void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            ViewCore?.SelectRow(e.NewValue);
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs());
        }

        private void OnViewChanged(DataViewBase oldView, DataViewBase view)
        {
            if (oldView != null)
            {
                oldView.DataControl = null;
                RemoveLogicalChild(oldView);
            }
            if (view != null)
            {
                view.DataControl = this;
                AddLogicalChild(view);
            }
            RefreshData();
        }
    }

    public class GridDataController
    {
        private readonly DataControlBase _owner;
        internal GridDataController(DataControlBase owner) => _owner = owner;

        /// <summary>The grid's rows in its current filter and sort order.</summary>
        public IList GetAllFilteredAndSortedRows() => _owner.Rows.ToList();
    }

    [ContentProperty("Columns")]
    public class GridControl : DataControlBase
    {
        public static readonly DependencyProperty ColumnsSourceProperty = Dp.Reg<GridControl, IEnumerable>("ColumnsSource", null, (c, e) =>
        {
            if (e.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= c.GenerateColumns;
            if (e.NewValue is INotifyCollectionChanged source) source.CollectionChanged += c.GenerateColumns;
            c.GenerateColumns(null, null);
        });
        public static readonly DependencyProperty ColumnGeneratorTemplateProperty = Dp.Reg<GridControl, DataTemplate>("ColumnGeneratorTemplate", null, (c, e) => c.GenerateColumns(null, null));

        public GridControl()
        {
            DataController = new GridDataController(this);
            Columns.CollectionChanged += OnColumnsChanged;
            View = new TableView();

            // Above the view, a header row: each column's header at the column's width.
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding(nameof(BaseColumn.Header)));
            header.SetBinding(WidthProperty, new Binding(nameof(BaseColumn.ActualWidth)));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var headers = new FrameworkElementFactory(typeof(ItemsControl));
            headers.SetValue(DockPanel.DockProperty, Dock.Top);
            headers.SetValue(ItemsControl.ItemsSourceProperty, Columns);
            headers.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = header });
            headers.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(panel));
            var layout = new FrameworkElementFactory(typeof(DockPanel));
            layout.AppendChild(headers);
            layout.AppendChild(Template.VisualTree);
            Template = new ControlTemplate(typeof(GridControl)) { VisualTree = layout };
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        /// <summary>Items each giving a column through ColumnGeneratorTemplate, as the column's DataContext.</summary>
        public IEnumerable ColumnsSource { get => (IEnumerable)GetValue(ColumnsSourceProperty); set => SetValue(ColumnsSourceProperty, value); }
        public DataTemplate ColumnGeneratorTemplate { get => (DataTemplate)GetValue(ColumnGeneratorTemplateProperty); set => SetValue(ColumnGeneratorTemplateProperty, value); }
        public GridDataController DataController { get; }
        public GridViewBase View { get => (GridViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }

        /// <summary>Raised while sorting by a column whose SortMode is Custom.</summary>
        public event EventHandler<CustomColumnSortEventArgs> CustomColumnSort;

        internal override IEnumerable<BaseColumn> ColumnsCore => Columns;

        private void GenerateColumns(object sender, EventArgs e)
        {
            while (Columns.Count > 0) Columns.RemoveAt(Columns.Count - 1);
            if (ColumnGeneratorTemplate == null) return;
            foreach (object item in ColumnsSource ?? Array.Empty<object>())
            {
                var column = (GridColumn)ColumnGeneratorTemplate.LoadContent();
                column.DataContext = item;
                Columns.Add(column);
            }
        }

        internal override List<object> BuildRows(IEnumerable source)
        {
            List<object> items = source.Cast<object>().ToList();
            var evaluators = new Dictionary<Type, ExpressionEvaluator>();
            List<int> rows = Enumerable.Range(0, items.Count).Where(i => Fits(items[i], evaluators)).ToList();
            List<GridColumn> sorting = Columns.Where(c => c.SortOrder != ColumnSortOrder.None).ToList();
            if (sorting.Count > 0)
                rows.Sort((a, b) => Compare(items, sorting, a, b));
            return rows.Select(i => items[i]).ToList();
        }

        private int Compare(List<object> items, List<GridColumn> sorting, int a, int b)
        {
            foreach (GridColumn column in sorting)
            {
                object value1 = GetFieldValue(items[a], column.FieldName), value2 = GetFieldValue(items[b], column.FieldName);
                var e = new CustomColumnSortEventArgs(this, column, a, b, column.SortOrder);
                if (column.SortMode == ColumnSortMode.Custom)
                    CustomColumnSort?.Invoke(this, e);
                int result = e.Handled ? e.Result
                    : value1 is IComparable || value1 == null ? Comparer.Default.Compare(value1, value2)
                    : string.CompareOrdinal(value1.ToString(), value2?.ToString());
                if (result != 0)
                    return column.SortOrder == ColumnSortOrder.Descending ? -result : result;
            }
            return a.CompareTo(b);
        }
    }

    [ContentProperty("Columns")]
    public class TreeListControl : DataControlBase
    {
        private readonly List<TreeListNode> _nodes = new List<TreeListNode>();
        private List<TreeListNode> _roots = new List<TreeListNode>();
        private readonly Dictionary<object, bool> _expanded = new Dictionary<object, bool>();

        public TreeListControl()
        {
            Columns.CollectionChanged += OnColumnsChanged;
            View = new TreeListView();
        }

        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();
        public TreeListView View { get => (TreeListView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }

        internal override IEnumerable<BaseColumn> ColumnsCore => Columns;
        internal List<TreeListNode> RootNodes { get { _ = Rows; return _roots; } }
        internal List<TreeListNode> AllNodes { get { _ = Rows; return _nodes; } }

        /// <summary>Rows are the nodes in tree order; a node the filter hides takes its children along.</summary>
        internal override List<object> BuildRows(IEnumerable source)
        {
            // Siblings keep their source order, because the columns' SortOrder is not applied in a
            // tree here; a DevExpress tree list sorts each level by it.
            _nodes.Clear();
            _roots = new List<TreeListNode>();
            TreeListView view = View;
            string expandField = view?.ExpandStateFieldName;
            var evaluators = new Dictionary<Type, ExpressionEvaluator>();
            void Add(IEnumerable items, List<TreeListNode> into)
            {
                foreach (object item in items)
                {
                    var node = new TreeListNode(item, OnNodeExpanded);
                    if (!(view?.RaiseCustomNodeFilter(node, () => Fits(item, evaluators)) ?? Fits(item, evaluators)))
                        continue;
                    if (!string.IsNullOrEmpty(expandField))
                    {
                        node.SetExpanded(GetFieldValue(item, expandField) as bool? == true);
                        WatchProperty(item, expandField, () => node.SetExpanded(GetFieldValue(item, expandField) as bool? == true));
                    }
                    else
                    {
                        node.SetExpanded(_expanded.TryGetValue(item, out bool expanded) ? expanded : view?.AutoExpandAllNodes == true);
                    }
                    into.Add(node);
                    _nodes.Add(node);
                    IEnumerable children = view?.ChildrenOf(item);
                    if (children != null)
                    {
                        Watch(children);
                        Add(children, node.Nodes);
                    }
                }
            }
            Add(source, _roots);
            return _nodes.Select(n => n.Content).ToList();
        }

        internal override int RowHandleOf(object rowOrNode)
        {
            int index = rowOrNode is TreeListNode node ? AllNodes.IndexOf(node) : -1;
            return index < 0 ? InvalidRowHandle : index;
        }

        private void OnNodeExpanded(TreeListNode node)
        {
            string expandField = View?.ExpandStateFieldName;
            if (string.IsNullOrEmpty(expandField))
                _expanded[node.Content] = node.IsExpanded;
            else
                TypeDescriptor.GetProperties(node.Content)[expandField]?.SetValue(node.Content, node.IsExpanded);
        }
    }

    public class TreeListNode : INotifyPropertyChanged
    {
        private readonly Action<TreeListNode> _expandedChanged;
        private bool _isExpanded, _isSelected;

        internal TreeListNode(object content, Action<TreeListNode> expandedChanged)
        {
            Content = content;
            _expandedChanged = expandedChanged;
        }

        public object Content { get; }
        /// <summary>Child nodes that pass the filter.</summary>
        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                SetExpanded(value);
                _expandedChanged?.Invoke(this);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void SetExpanded(bool value)
        {
            _isExpanded = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
        }
    }
}
