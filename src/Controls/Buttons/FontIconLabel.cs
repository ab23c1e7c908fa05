/*
 * Shows one icon glyph as plain text: the icon's code becomes Text and its font family becomes
 * FontFamily, while IconSize sets FontSize. Both values act only through the two property
 * callbacks, so a Text or FontFamily set directly is overwritten the next time FontIcon changes.
 */
using System.Windows;
using System.Windows.Controls;
using WELNEVEL.Commons.FontIcons;

namespace Welnevel.Ted.Editor.Controls.Buttons
{
    public class FontIconLabel : TextBlock
    {
        public static readonly DependencyProperty FontIconProperty =
        DependencyProperty.Register("FontIcon", typeof(FontIcon), typeof(FontIconLabel),
        new UIPropertyMetadata(null, OnFontIconPropertyChanged));
        public static readonly DependencyProperty IconSizeProperty =
        DependencyProperty.Register("IconSize", typeof(int?), typeof(FontIconLabel),
        new UIPropertyMetadata(null, OnIconSizePropertyChanged));

        /// <summary>
        /// Centres the glyph vertically within the space its parent gives it.
        /// </summary>
        public FontIconLabel()
        {
            VerticalAlignment = VerticalAlignment.Center;
        }
        
        public FontIcon FontIcon
        {
            get { return (FontIcon)GetValue(FontIconProperty); }
            set { SetValue(FontIconProperty, value); }
        }
        private static void OnFontIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontIconLabel)d).OnFontIconChanged(e);
        }

        /// <summary>
        /// Null clears the text but leaves FontFamily as the last icon set it.
        /// </summary>
        protected void OnFontIconChanged(DependencyPropertyChangedEventArgs e)
        {
            var font = (FontIcon)e.NewValue;

            if (font != null)
            {
                Text = font.Code;
                FontFamily = font.FontFamily;
            }
            else
            {
                Text = string.Empty;
            }
        }
        
        public int? IconSize
        {
            get { return (int?)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }
        /// <summary>
        /// A null size keeps the current FontSize; only a value changes it, e.g. IconSize 16 gives
        /// FontSize 16.
        /// </summary>
        private static void OnIconSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (FontIconLabel)d;
            var size = (int?)e.NewValue;
            if (size != null)
                owner.FontSize = size.Value;
        }
        
    }
}
