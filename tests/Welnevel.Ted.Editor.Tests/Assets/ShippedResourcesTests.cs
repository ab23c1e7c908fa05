/*
 * Guards the shipped text resources by reflection: every public static string property of Messages
 * and ImportTexts must give a non-empty text, and EnumHelper must give ApplicationTheme exactly
 * three titles in a fixed order.
 */
using System.Linq;
using System.Reflection;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.Settings;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Assets
{
    public class ShippedResourcesTests
    {
        [Fact]
        public void EveryMessageKeyHasAText()
        {
            // The PropertyType filter skips properties of other types, and the test collects the
            // names of the empty ones so that a failure lists each of them.
            var empty = new[] { typeof(Messages), typeof(ImportTexts) }
                .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static))
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name);
            Assert.Empty(empty);
        }

        [Fact]
        public void EnumTitlesComeFromTheReferenceTables()
        {
            // Assert.Equal compares the titles item by item, so a reordered, renamed or added
            // theme fails too.
            Assert.Equal(new[] { "White", "Light gray", "Dark gray" },
                EnumHelper.GetItems<ApplicationTheme>().Select(i => i.Title));
        }
    }
}
