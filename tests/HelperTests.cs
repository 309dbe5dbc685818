using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using GALBERIX.Monitoring.Utility.Repeated;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    /// <summary>
    /// The shape of a count in Logs\RepeatedPackages.log.
    /// </summary>
    [DataContract]
    public class SavedPackage
    {
        [DataMember]
        public int RepatedCounter { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }
    }

    public class HelperTests
    {
        [Fact]
        public void RepeatedNotificationsAreSuppressedAndTheirCountsSaved()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "Logs\\RepeatedPackages.log";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Dictionary<string, SavedPackage> earlier = new Dictionary<string, SavedPackage> { { "earlier,7", new SavedPackage { RepatedCounter = 2, Timestamp = DateTime.Now } } };
            File.WriteAllText(path, " " + UtilityHelper.ToJson(earlier));

            RepeatedPackageNotifyManager manager = RepeatedPackageNotifyManager.Instance;
            // The save thread's first pass rewrites the file in the serializer's own form.
            Func<string> read = () => { try { return File.ReadAllText(path); } catch (IOException) { return string.Empty; } };
            Assert.True(SpinWait.SpinUntil(() => read().StartsWith("["), TimeSpan.FromSeconds(10)));

            Assert.False(manager.IsCanNotify("earlier", "7"));
            Assert.True(manager.IsCanNotify("host", "1"));
            Assert.True(manager.IsCanNotify("host", "1"));
            Assert.False(manager.IsCanNotify("host", "1"));
            Assert.True(manager.IsCanNotify("host", "2"));

            manager.SavePackages();
            Dictionary<string, SavedPackage> saved = (Dictionary<string, SavedPackage>)UtilityHelper.FromJson(typeof(Dictionary<string, SavedPackage>), File.ReadAllText(path));
            Assert.Equal(3, saved["host,1"].RepatedCounter);
            Assert.Equal(1, saved["host,2"].RepatedCounter);
            Assert.Equal(3, saved["earlier,7"].RepatedCounter);
            manager.Dispose();
        }
    }
}
