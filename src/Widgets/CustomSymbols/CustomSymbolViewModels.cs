/*
 * Supplies the layer symbol dialog with one view model per symbol kind: marker, line, fill and
 * text. Each constructor takes the layer's current renderer and asks GetRendererSymbol for its
 * main symbol. When that symbol is of the expected type, the constructor copies colours and sizes
 * from it; otherwise the field defaults stay. The edited values are bindable properties set
 * through SetProperty, which notifies the dialog's bindings. Reading CustomSymbol turns the
 * current values into a new storable symbol, with colours kept as text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Helpers;
using ServiceMarkerSymbol = ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleMarkerSymbol;

namespace Welnevel.Ted.Editor.Widgets.CustomSymbols
{
    /// <summary>
    /// Content of the layer symbol dialog. It starts from the symbol the layer is drawn with now,
    /// and CustomSymbol gives the edited values as a new symbol.
    /// </summary>
    public abstract class CustomSymbolViewModel : ViewModelBase
    {
        /// <summary>
        /// Every subclass builds a new object from the current property values on each read, so
        /// nothing is cached between reads.
        /// </summary>
        public abstract CustomSymbol CustomSymbol { get; }

        /// <summary>
        /// The symbol most features are drawn with: the simple symbol, or the default one of a
        /// class-breaks or unique-value renderer (the first value's when there is no default).
        /// </summary>
        protected static Symbol GetRendererSymbol(IRenderer renderer)
        {
            // A null renderer matches none of the type patterns and falls to the default branch.
            switch (renderer)
            {
                case SimpleRenderer simple:
                    return simple.Symbol;
                case ClassBreaksRenderer classBreaks:
                    // A class-breaks renderer without a default symbol gives null here, with no
                    // fallback to its breaks, so the view model keeps its defaults.
                    return classBreaks.DefaultSymbol;
                case UniqueValueRenderer uniqueValue:
                    // When DefaultSymbol is null the first info's symbol is used; with no infos at
                    // all FirstOrDefault gives null.
                    return uniqueValue.DefaultSymbol ?? uniqueValue.Infos.Select(x => x.Symbol).FirstOrDefault();
                default:
                    // Any other renderer type gives null, and each constructor then leaves its
                    // field defaults in place.
                    return null;
            }
        }

        protected static Color GetColor(Brush brush, Color fallback)
        {
            // Only a SolidColorBrush has a single colour; a gradient or image brush, or a null
            // brush, gives the fallback. For example, a fill drawn with a LinearGradientBrush
            // keeps Gray.
            return (brush as SolidColorBrush)?.Color ?? fallback;
        }
    }

    public class CustomMarkerSymbolViewModel : CustomSymbolViewModel
    {
        /// <summary>
        /// Defaults shown when the renderer has no marker symbol; _style starts at the enum's zero
        /// value.
        /// </summary>
        private Color _color = Colors.Black;
        private double _size = 10;
        private SimpleMarkerSymbol.SimpleMarkerStyle _style;

        public CustomMarkerSymbolViewModel(IRenderer currentRenderer)
        {
            Styles = EnumHelper.GetItems<SimpleMarkerSymbol.SimpleMarkerStyle>();

            switch (GetRendererSymbol(currentRenderer))
            {
                // A client marker supplies colour, size and style, and its colour falls back to
                // black when it is not a solid brush.
                case SimpleMarkerSymbol marker:
                    (_color, _size, _style) = (GetColor(marker.Color, _color), marker.Size, marker.Style);
                    break;
                // A feature-service marker supplies colour and size only, so Style keeps its
                // default.
                case ServiceMarkerSymbol serviceMarker:
                    (_color, _size) = (GetColor(serviceMarker.Color, _color), serviceMarker.Size);
                    break;
            }
        }

        public IList<ReferenceItem<SimpleMarkerSymbol.SimpleMarkerStyle>> Styles { get; private set; }

        /// <summary>
        /// SetProperty stores the value and raises PropertyChanged for the dialog's bindings.
        /// </summary>
        public Color Color { get => _color; set => SetProperty(ref _color, value, () => Color); }

        public double Size { get => _size; set => SetProperty(ref _size, value, () => Size); }

        public SimpleMarkerSymbol.SimpleMarkerStyle Style { get => _style; set => SetProperty(ref _style, value, () => Style); }

        /// <summary>
        /// Color.ToString gives the "#AARRGGBB" text that CustomSymbol parses back; Colors.Black,
        /// for example, becomes "#FF000000".
        /// </summary>
        public override CustomSymbol CustomSymbol => new CustomMarkerSymbol { Color = Color.ToString(), Size = Size, Style = Style };
    }

    public class CustomLineSymbolViewModel : CustomSymbolViewModel
    {
        private Color _color = Colors.Black;
        private double _width = 1;

        public CustomLineSymbolViewModel(IRenderer currentRenderer)
        {
            // Any LineSymbol subtype is accepted; its width is copied as it is, and only its brush
            // may fall back to black.
            if (GetRendererSymbol(currentRenderer) is LineSymbol line)
                (_color, _width) = (GetColor(line.Color, _color), line.Width);
        }

        public Color Color { get => _color; set => SetProperty(ref _color, value, () => Color); }

        public double Width { get => _width; set => SetProperty(ref _width, value, () => Width); }

        public override CustomSymbol CustomSymbol => new CustomLineSymbol { Color = Color.ToString(), Width = Width };
    }

    public class CustomFillSymbolViewModel : CustomSymbolViewModel
    {
        private Color _fillColor = Colors.Gray;
        private Color _outlineColor = Colors.Black;
        private double _outlineWidth = 1;

        public CustomFillSymbolViewModel(IRenderer currentRenderer)
        {
            // The border thickness is always copied from a FillSymbol; only the two brushes fall
            // back, to Gray and Black, when they are not solid colours.
            if (GetRendererSymbol(currentRenderer) is FillSymbol fill)
                (_fillColor, _outlineColor, _outlineWidth) = (GetColor(fill.Fill, _fillColor), GetColor(fill.BorderBrush, _outlineColor), fill.BorderThickness);
        }

        public Color FillColor { get => _fillColor; set => SetProperty(ref _fillColor, value, () => FillColor); }

        public Color OutlineColor { get => _outlineColor; set => SetProperty(ref _outlineColor, value, () => OutlineColor); }

        public double OutlineWidth { get => _outlineWidth; set => SetProperty(ref _outlineWidth, value, () => OutlineWidth); }

        public override CustomSymbol CustomSymbol => new CustomFillSymbol
        {
            FillColor = FillColor.ToString(),
            OutlineColor = OutlineColor.ToString(),
            OutlineWidth = OutlineWidth
        };
    }

    /// <summary>
    /// A text layer already drawn with a custom symbol starts from that symbol's colour.
    /// </summary>
    public class CustomFontSymbolViewModel : CustomSymbolViewModel
    {
        private Color _fontColor = Colors.Black;

        public CustomFontSymbolViewModel(IRenderer currentRenderer, CustomFontSymbol currentSymbol)
        {
            // Text layers give their labels the colour of the renderer's marker symbol.
            var symbol = GetRendererSymbol(currentRenderer);
            // An existing custom symbol takes precedence over the renderer. A layer whose renderer
            // marker is red but whose custom symbol is blue starts with blue.
            if (currentSymbol != null)
                _fontColor = currentSymbol.FontColor;
            else if (symbol is SimpleMarkerSymbol marker)
                _fontColor = GetColor(marker.Color, _fontColor);
            else if (symbol is ServiceMarkerSymbol serviceMarker)
                _fontColor = GetColor(serviceMarker.Color, _fontColor);
        }

        public Color FontColor { get => _fontColor; set => SetProperty(ref _fontColor, value, () => FontColor); }

        /// <summary>
        /// The Color is handed over as it is; CustomFontSymbol's setter turns it into text.
        /// </summary>
        public override CustomSymbol CustomSymbol => new CustomFontSymbol { FontColor = FontColor };
    }
}
