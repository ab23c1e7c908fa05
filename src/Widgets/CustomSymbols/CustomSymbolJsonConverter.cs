using System;
using Newtonsoft.Json.Linq;
using Welnevel.Ted.Editor.Helpers;

namespace Welnevel.Ted.Editor.Widgets.CustomSymbols
{
    /// <summary>
    /// Reads custom symbols back from the user's symbology and from exported *.ted files, telling
    /// the kinds apart by a member only that kind has. Writing needs no converter.
    /// </summary>
    public class CustomSymbolJsonConverter : JsonCreationConverter<CustomSymbol>
    {
        public override bool CanWrite => false;

        protected override CustomSymbol Create(Type objectType, JObject jObject)
        {
            if (FieldExists(nameof(CustomFontSymbol.FontColor), jObject))
                return new CustomFontSymbol();

            if (FieldExists(nameof(CustomFillSymbol.FillColor), jObject))
                return new CustomFillSymbol();

            if (FieldExists(nameof(CustomMarkerSymbol.Size), jObject))
                return new CustomMarkerSymbol();

            if (FieldExists(nameof(CustomLineSymbol.Width), jObject))
                return new CustomLineSymbol();

            throw new NotSupportedException("Unknown kind of custom symbol: " + jObject.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
