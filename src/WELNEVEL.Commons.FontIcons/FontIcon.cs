using System.Globalization;
using System.Windows;
using System.Windows.Media;
using WELNEVEL.Commons.FontIcons.FontAwesome;
using WELNEVEL.Commons.FontIcons.WelnevelIconFont;

namespace WELNEVEL.Commons.FontIcons
{
    /// <summary>
    /// One glyph of an icon font. The icon enums convert to it implicitly. The fonts are not
    /// shipped; the families are looked up by name among the installed fonts.
    /// </summary>
    public class FontIcon
    {
        private static readonly FontFamily FontAwesomeFamily = new FontFamily("FontAwesome");
        private static readonly FontFamily WelnevelFamily = new FontFamily("WelnevelIconFont");

        public FontIcon(char code, FontFamily fontFamily)
        {
            Code = code.ToString();
            FontFamily = fontFamily;
        }

        /// <summary>
        /// The glyph as text.
        /// </summary>
        public string Code { get; }

        public FontFamily FontFamily { get; }

        /// <summary>
        /// The glyph drawn in black as a scalable, frozen image.
        /// </summary>
        public ImageSource GetIcon()
        {
            var text = new FormattedText(Code, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 32, Brushes.Black, 1.0);
            var image = new DrawingImage(new GeometryDrawing(Brushes.Black, null, text.BuildGeometry(new Point())));
            image.Freeze();
            return image;
        }

        public static implicit operator FontIcon(FontAwesomeIcon icon) => new FontIcon((char)icon, FontAwesomeFamily);

        public static implicit operator FontIcon(WelnevelFontIcon icon) => new FontIcon((char)icon, WelnevelFamily);
    }
}
