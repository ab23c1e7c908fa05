/*
 * Reads a *.ted symbology dictionary through CustomSymbolJsonConverter. It checks that an entry
 * matching no symbol kind makes the whole import throw NotSupportedException instead of being
 * skipped or defaulted.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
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
        public void AnObjectOfNoKnownKindFailsTheImport()
        {
            // The entry has only a color, none of the other properties of the marker, line or fill
            // symbols.
            Assert.Throws<NotSupportedException>(() => Import(@"{ ""a"": { ""color"": ""#FF000000"" } }"));
        }
    }
}
