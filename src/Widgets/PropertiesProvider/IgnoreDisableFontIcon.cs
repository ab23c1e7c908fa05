using System.Windows;
using System.Windows.Controls;

namespace Welnevel.Ted.Editor.Widgets.PropertiesProvider
{
    /// <summary>
    /// A font glyph used as a menu item's icon; it stays enabled, and so keeps its colour, when the
    /// menu item is disabled.
    /// </summary>
    public class IgnoreDisableFontIcon : TextBlock
    {
        public static readonly DependencyProperty GlyphProperty =
            DependencyProperty.Register("Glyph", typeof(string), typeof(IgnoreDisableFontIcon),
            new UIPropertyMetadata(null, (d, e) => ((IgnoreDisableFontIcon)d).Text = (string)e.NewValue));

        public string Glyph
        {
            get { return (string)GetValue(GlyphProperty); }
            set { SetValue(GlyphProperty, value); }
        }

        protected override bool IsEnabledCore
        {
            get { return true; }
        }
    }
}
