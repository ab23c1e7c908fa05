/*
 * Checks the configuration files the program ships. App.config must give TedShareName as Ted with
 * three switches off, and reading an absent key must throw ConfigurationErrorsException. The
 * shipped NLog.config must define a sendGrid target of type SendGridTarget whose layout puts the
 * exception's type and message into the mail body.
 */
using System;
using System.Configuration;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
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
                // Each of these switches must read false in the shipped file.
                Assert.False(ConfigurationHelper.GetBool(key));
            }
        }

        [Fact]
        public void TheErrorMailCarriesTheException()
        {
            // The file is loaded by path from a Shipped folder under the test output directory,
            // separate from any logging set up in the test host.
            var configuration = new XmlLoggingConfiguration(Path.Combine(AppContext.BaseDirectory, "Shipped", "NLog.config"));
            var mail = (TargetWithLayout)configuration.FindTargetByName("sendGrid");
            Assert.IsType<SendGridTarget>(mail);

            // The log message itself holds no exception text. The expected string can therefore
            // only come from the layout rendering the exception, in the type-then-message form
            // that Exception.ToString starts with.
            var body = mail.Layout.Render(LogEventInfo.Create(LogLevel.Fatal, "App", new InvalidOperationException("disk full"), null, "Unhandled exception"));
            Assert.Contains("System.InvalidOperationException: disk full", body);
        }

        [Fact]
        public void AnAbsentKeyIsAConfigurationError()
        {
            // GetString does not fall back to null or an empty string for a key that App.config
            // lacks; it throws.
            Assert.Throws<ConfigurationErrorsException>(() => ConfigurationHelper.GetString("NoSuchKey"));
        }
    }
}
