// Stand-in for DevExpress WPF bars, written from this program's calls. Plain WPF buttons.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Bars
{
    /// <summary>Lays out a bar item's content; the content alignment follows ContentHorizontalAlignment.</summary>
    public class BarItemLayoutPanel : ContentControl
    {
        public static readonly DependencyProperty ContentHorizontalAlignmentProperty = Dp.Reg<BarItemLayoutPanel, HorizontalAlignment>(
            "ContentHorizontalAlignment", HorizontalAlignment.Left, (p, e) => p.OnContentHorizontalAlignmentChanged((HorizontalAlignment)e.OldValue));

        public HorizontalAlignment ContentHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(ContentHorizontalAlignmentProperty);
            set => SetValue(ContentHorizontalAlignmentProperty, value);
        }

        protected virtual void OnContentHorizontalAlignmentChanged(HorizontalAlignment oldValue)
        {
            HorizontalContentAlignment = ContentHorizontalAlignment;
        }
    }

    public class BarButtonItem : Button
    {
    }
}
