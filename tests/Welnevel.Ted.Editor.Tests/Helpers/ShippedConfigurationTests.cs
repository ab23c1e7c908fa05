using System.Configuration;
using Welnevel.Ted.Editor.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Helpers
{
    // Reads the program's own App.config, which the test project ships as the test host's configuration.
    public class ShippedConfigurationTests
    {
        [Fact]
        public void TheShippedConfigurationHoldsTheAppSettingsTheProgramReads()
        {
            Assert.Equal("Ted", ConfigurationHelper.GetString("TedShareName"));
            foreach (var key in new[] { "ShowExceptionFullDetail", "Is3D", "ValidateIn3D" })
            {
                Assert.False(ConfigurationHelper.GetBool(key));
            }
        }

        [Fact]
        public void AnAbsentKeyIsAConfigurationError()
        {
            Assert.Throws<ConfigurationErrorsException>(() => ConfigurationHelper.GetString("NoSuchKey"));
        }
    }
}
