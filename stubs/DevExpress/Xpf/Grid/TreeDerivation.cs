// Stand-in for the DevExpress WPF tree list, written from this program's views: a tree list
// (whose views set TreeDerivationMode HierarchicalDataTemplate) takes an item's children from the ItemsSource
// binding path of the item's implicit HierarchicalDataTemplate (by its type or a base type) found
// in the view's resources; "{Binding}" gives the item itself.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace DevExpress.Xpf.Grid
{
    public enum TreeDerivationMode { HierarchicalDataTemplate }

    public partial class TreeListView
    {
        private TreeDerivationMode _treeDerivationMode;

        public TreeDerivationMode TreeDerivationMode
        {
            get => _treeDerivationMode;
            set
            {
                _treeDerivationMode = value;
                // The templates are found only once the view is in the element tree.
                Loaded -= OnLoadedRefresh;
                Loaded += OnLoadedRefresh;
                DataControl?.RefreshData();
            }
        }

        private void OnLoadedRefresh(object sender, RoutedEventArgs e) => DataControl?.RefreshData();

        private IEnumerable TemplateChildrenOf(object item)
        {
            for (Type type = item?.GetType(); type != null; type = type.BaseType)
            {
                if (TryFindResource(new DataTemplateKey(type)) is HierarchicalDataTemplate template)
                {
                    string path = (template.ItemsSource as Binding)?.Path?.Path;
                    return (string.IsNullOrEmpty(path) || path == "." ? item : DataControlBase.GetFieldValue(item, path)) as IEnumerable;
                }
            }
            return null;
        }
    }
}
