using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welnevel.Ted.Common;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Widgets
{
    /// <summary>
    /// *.ted files as the settings panel writes (export) and reads (import) them.
    /// </summary>
    public class CustomSymbolJsonConverterTests
    {
        private static IDictionary<string, CustomSymbol> Import(string json) =>
            JsonConvert.DeserializeObject<IDictionary<string, CustomSymbol>>(json, new JsonSerializerSettings
            {
                Converters = new JsonConverter[] { new CustomSymbolJsonConverter() },
                ContractResolver = new IgnoreDataContractAttributeContractResolver()
            });

        [Fact]
        public void ExportedSymbolsImportAsTheSameKinds()
        {
            var serializer = new JsonSerializer { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Include, ContractResolver = new IgnoreDataContractAttributeContractResolver() };
            serializer.Converters.Add(new JavaScriptDateTimeConverter());
            serializer.Converters.Add(new StringEnumConverter { CamelCaseText = true });
            var writer = new StringWriter();
            serializer.Serialize(writer, new Dictionary<string, CustomSymbol>
            {
                ["p"] = new CustomMarkerSymbol { Color = "#FF112233", Size = 4, Style = ESRI.ArcGIS.Client.Symbols.SimpleMarkerSymbol.SimpleMarkerStyle.Cross },
                ["l"] = new CustomLineSymbol { Color = "#FF445566", Width = 3 },
                ["f"] = new CustomFillSymbol { FillColor = "#FF000000", OutlineColor = null, OutlineWidth = 0.5 }
            });

            var symbols = Import(writer.ToString());

            var marker = Assert.IsType<CustomMarkerSymbol>(symbols["p"]);
            Assert.Equal(("#FF112233", 4d, ESRI.ArcGIS.Client.Symbols.SimpleMarkerSymbol.SimpleMarkerStyle.Cross), (marker.Color, marker.Size, marker.Style));
            var line = Assert.IsType<CustomLineSymbol>(symbols["l"]);
            Assert.Equal(("#FF445566", 3d), (line.Color, line.Width));
            var fill = Assert.IsType<CustomFillSymbol>(symbols["f"]);
            Assert.Equal(("#FF000000", null, 0.5), (fill.FillColor, fill.OutlineColor, fill.OutlineWidth));
        }

        [Fact]
        public void AnObjectOfNoKnownKindFailsTheImport()
        {
            Assert.Throws<NotSupportedException>(() => Import(@"{ ""a"": { ""color"": ""#FF000000"" } }"));
        }
    }
}
