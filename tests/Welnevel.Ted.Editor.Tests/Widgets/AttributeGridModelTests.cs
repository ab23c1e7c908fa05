using System.Collections.Generic;
using Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Widgets
{
    public class AttributeGridModelTests
    {
        [Fact]
        public void GridFieldNamesAndChangeNotificationsUseThePropertyNames()
        {
            Assert.Equal(nameof(AttributeGridModel.AttributeValue), AttributeGridModel.ValuePropertyName);
            Assert.Equal(nameof(AttributeGridModel.IsSelected), AttributeGridModel.IsSelectedPropertyName);

            var model = new AttributeGridModel("A", 1);
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            model.IsSelected = true;
            model.AttributeValue = 2;
            Assert.Equal(new[] { AttributeGridModel.IsSelectedPropertyName, AttributeGridModel.ValuePropertyName }, changed);
        }
    }
}
