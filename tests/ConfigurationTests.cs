/*
 * Checks that the configuration section classes return the values set in the test assembly's
 * configuration file. The application-server section is read through its shared Instance, the
 * web-server section likewise, and a site section with keyed collections is fetched by name with
 * ConfigurationManager.GetSection. The application-server fact also opens a separate writable copy
 * of its section to check that the setters normalise URLs and paths.
 */
using System.Configuration;
using System.Linq;
using GALBERIX.Monitoring.Utility.Configurations;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ApplicationServerSettingsComeFromBothParts()
        {
            ApplicationServerConfiguration config = ApplicationServerConfiguration.Instance;

            Assert.Equal("http://localhost/galberix/", config.RootUrl);
            // RootPath keeps its trailing backslash, and AppDataPath is RootPath followed by
            // app_data and a backslash.
            Assert.Equal("./files\\", config.RootPath);
            Assert.Equal("./files\\app_data\\", config.AppDataPath);
            Assert.Equal("http://localhost/galberix/sounds/", config.SoundRootUrl);
            Assert.True(config.ValidateToken);
            Assert.Equal(30, config.TokenTimeout);
            Assert.Equal(10000, config.MultilevelCheckPeriod);
            Assert.True(config.ShowPCInfoDetail);

            Assert.Equal("http://localhost:8080/", config.HttpExposureAddress);
            Assert.Equal(9001, config.PrivatePort);
            Assert.Equal("http://localhost/images/", config.ImageRootUrl);
            Assert.Equal("images", config.ImageRootPath);
            // MapImageRootUrl is expected as an empty string rather than null.
            Assert.Equal(string.Empty, config.MapImageRootUrl);

            // CultureMappings is indexed by culture name, and each entry names a property to use
            // for that culture.
            Assert.Equal("NameCN", config.CultureMappings["zh-CN"].PropertyName);
            Assert.Equal(2, config.CultureMappings.Count);
            Assert.Equal("ConfigService", config.StartingServices[0].ServiceName);
            Assert.Single(config.StartingServices);

            // A writable copy gives back what is set on it, normalised by the setter.
            config = (ApplicationServerConfiguration)ConfigurationManager.OpenExeConfiguration(typeof(ConfigurationTests).Assembly.Location).GetSection("applicationServer");
            Assert.Equal("http://localhost/galberix/", config.RootUrl);
            Assert.Equal("./files\\app_data\\", config.AppDataPath);
            // The setter appends the missing trailing slash, so the URL reads back ending in "/".
            config.RootUrl = "http://example.test/moved";
            // AppDataPath follows RootPath: "./moved" gains a backslash and then app_data, giving
            // "./moved\app_data\".
            config.RootPath = "./moved";
            Assert.Equal("http://example.test/moved/", config.RootUrl);
            Assert.Equal("./moved\\app_data\\", config.AppDataPath);
        }

        [Fact]
        public void WebServerSettingsAreRead()
        {
            WebServerConfiguration config = WebServerConfiguration.Instance;

            Assert.Equal("http://localhost/web/", config.RootUrl);
            Assert.Equal("http://localhost/web/images/", config.ImageRootUrl);
            Assert.Equal("http://localhost/basic", config.BasicSerivceAddress);
            Assert.Equal(3, config.ServiceBinding);
            Assert.True(config.CommandByPassword);
            Assert.Equal(500, config.KPILimitCount);
        }

        [Fact]
        public void SiteSettingsHoldTheirKeyedCollections()
        {
            CustomByXian site = (CustomByXian)ConfigurationManager.GetSection("customByXian");

            Assert.Equal("Xian", site.SiteName);
            // Each collection is enumerated through Cast because its elements come back untyped,
            // and Single asserts there is exactly one entry.
            Assert.Equal("http://localhost/alarm", site.CustomServers.Cast<ServiceAddress>().Single().Address);
            Assert.Equal("alarm.swf,map.swf", site.CustomSWF.Cast<swf>().Single().swfNames);
            // swfUser entries are picked by their ServiceName.
            Assert.Equal("bob", site.SWFUsers.Cast<swfUser>().Single(u => u.ServiceName == "Alarm").user);
        }
    }
}
