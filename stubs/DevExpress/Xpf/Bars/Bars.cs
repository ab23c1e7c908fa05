// Stand-in for DevExpress WPF bars, written from this program's calls. Plain WPF buttons; glyphs are
// carried, not drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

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
        public static readonly DependencyProperty GlyphProperty = Dp.Reg<BarButtonItem, ImageSource>("Glyph");
        public static readonly DependencyProperty LargeGlyphProperty = Dp.Reg<BarButtonItem, ImageSource>("LargeGlyph");
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public ImageSource LargeGlyph { get => (ImageSource)GetValue(LargeGlyphProperty); set => SetValue(LargeGlyphProperty, value); }
    }

    public class BarCheckItem : ToggleButton
    {
        public static readonly DependencyProperty GlyphProperty = BarButtonItem.GlyphProperty.AddOwner(typeof(BarCheckItem));
        public static readonly DependencyProperty LargeGlyphProperty = BarButtonItem.LargeGlyphProperty.AddOwner(typeof(BarCheckItem));
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public ImageSource LargeGlyph { get => (ImageSource)GetValue(LargeGlyphProperty); set => SetValue(LargeGlyphProperty, value); }
    }
}
