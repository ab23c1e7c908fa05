using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.AttributeTable;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Widgets
{
    // The table's constructor needs a loaded feature layer, which needs WPF: the table is taken
    // without it, its rows wrap features whose object ids have been read already.
    public class AttributeTableDetailTests
    {
        private static TedFeature Feature(int objectId)
        {
            var feature = (TedFeature)RuntimeHelpers.GetUninitializedObject(typeof(TedFeature));
            typeof(TedFeature).GetField("_objectId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(feature, objectId);
            return feature;
        }

        [Fact]
        public void ShowingTheTableForAFeature_SelectsTheRowWithItsObjectId()
        {
            var table = (AttributeTableDetailViewModel)RuntimeHelpers.GetUninitializedObject(typeof(AttributeTableDetailViewModel));
            var rows = new[] { 6, 7 }.Select(id => new AttributeTableFeatureModel(Feature(id))).ToList();
            rows.ForEach(table.Features.Add);

            // The id comes boxed apart from the row's, as from a feature found in another panel.
            table.Show(7);

            Assert.Same(rows[1], table.SelectedFeature);
            Assert.True(table.IsVisible && table.IsSelected);
        }
    }
}
