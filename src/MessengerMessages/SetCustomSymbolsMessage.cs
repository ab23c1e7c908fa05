/*
 * Immutable payload holding custom symbols keyed by string. The dictionary reference is stored as
 * given, not copied.
 */
using System.Collections.Generic;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;

namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class SetCustomSymbolsMessage
    {
        public IDictionary<string, CustomSymbol> CustomSymbols { get; private set; }

        public SetCustomSymbolsMessage(IDictionary<string, CustomSymbol> customSymbols)
        {
            CustomSymbols = customSymbols;
        }
    }
}
