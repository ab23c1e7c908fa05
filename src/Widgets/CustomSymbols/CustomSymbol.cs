using System.Windows.Media;
using ESRI.ArcGIS.Client.Symbols;

namespace Welnevel.Ted.Editor.Widgets.CustomSymbols
{
    /// <summary>
    /// A symbol the user chose for a layer, kept per layer in the user's custom symbology and in
    /// exported *.ted files. Colours are kept as "#AARRGGBB" texts, the form a Color takes in JSON,
    /// so the stored symbols need no WPF type until they are drawn.
    /// </summary>
    public abstract class CustomSymbol
    {
        /// <summary>
        /// A new map symbol drawn with these values.
        /// </summary>
        public abstract Symbol GetSymbol();

        protected static Brush ToBrush(string color)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }
    }

    public class CustomMarkerSymbol : CustomSymbol
    {
        public string Color { get; set; }

        public double Size { get; set; }

        public SimpleMarkerSymbol.SimpleMarkerStyle Style { get; set; }

        public override Symbol GetSymbol()
        {
            return new SimpleMarkerSymbol { Color = ToBrush(Color), Size = Size, Style = Style };
        }
    }

    public class CustomLineSymbol : CustomSymbol
    {
        public string Color { get; set; }

        public double Width { get; set; }

        public override Symbol GetSymbol()
        {
            return new SimpleLineSymbol { Color = ToBrush(Color), Width = Width };
        }
    }

    public class CustomFillSymbol : CustomSymbol
    {
        public string FillColor { get; set; }

        public string OutlineColor { get; set; }

        public double OutlineWidth { get; set; }

        public override Symbol GetSymbol()
        {
            return new SimpleFillSymbol { Fill = ToBrush(FillColor), BorderBrush = ToBrush(OutlineColor), BorderThickness = OutlineWidth };
        }
    }

    /// <summary>
    /// Text layers draw each label with its own size and angle; only the colour is the user's.
    /// It too is held as text, read and written as a Color.
    /// </summary>
    public class CustomFontSymbol : CustomSymbol
    {
        private string _fontColor = "#FF000000";

        public Color FontColor
        {
            get { return (Color)ColorConverter.ConvertFromString(_fontColor); }
            set { _fontColor = value.ToString(); }
        }

        public override Symbol GetSymbol()
        {
            return new TextSymbol { Foreground = new SolidColorBrush(FontColor) };
        }
    }
}
