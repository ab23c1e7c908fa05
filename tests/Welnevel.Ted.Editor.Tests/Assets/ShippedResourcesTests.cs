using System.Linq;
using System.Reflection;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.Settings;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Assets
{
    public class ShippedResourcesTests
    {
        [Fact]
        public void MessagesGiveTheTextsOfTheirKeys()
        {
            Assert.Equal("About application", Messages.AboutApplication);
            Assert.Equal("Application is loading…", Messages.LoadingApplication);
            Assert.Equal("The file '{0}' <rule id=''{1}''> contains mistakes.", Messages.M051);
            Assert.Equal("Unresolved labels - in error layer are empty fields 'FIND_STRING' and 'FIND_ID'. \nNo features will be labeled.",
                Messages.M095.Replace("\r\n", "\n"));
        }

        [Fact]
        public void EveryMessageKeyHasAText()
        {
            var empty = typeof(Messages).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name);
            Assert.Empty(empty);
        }

        [Fact]
        public void MissingConfigurationMessagesFormatWithTheFieldNameAlone()
        {
            Assert.Equal("'TextPoint.TextFieldName' label was successfully deleted.",
                new MissingProjectConfigurationException("TextPoint.TextFieldName", Messages.M047).Message);
            Assert.StartsWith("'Id' was", new MissingProjectConfigurationException("Id").Message);
        }

        [Fact]
        public void EnumTitlesComeFromTheReferenceTables()
        {
            Assert.Equal(new[] { "White", "Light gray", "Dark gray" },
                EnumHelper.GetItems<ApplicationTheme>().Select(i => i.Title));
        }
    }
}
