// Stand-in for DevExpress WPF ribbon, written from this program's calls. Plain WPF: the ribbon is a
// tab control of pages (ItemsSource), a page group an items control of bar items with a header.
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : DXWindow
    {
    }

    public class RibbonControl : TabControl
    {
    }

    public class RibbonPageGroup : HeaderedItemsControl
    {
        public RibbonPageGroup()
        {
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(row);
        }
    }
}
