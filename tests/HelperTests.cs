/*
 * Covers the JSON, string-joining, date-tick and file-saving helpers, expression validation, image
 * combining and greying, and the manager that suppresses repeated notifications. Station and
 * SavedPackage are data contracts: Station is used for JSON round trips, and SavedPackage reads
 * back the counts file the manager writes. The image test first writes its source images under the
 * configured image root. The notification test runs one pass in a separate AppDomain, so that
 * domain's singleton starts fresh on a damaged file before the default domain's instance is
 * checked against a valid one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using GALBERIX.Monitoring.Utility.Configurations;
using GALBERIX.Monitoring.Utility.ExpressionHepler;
using GALBERIX.Monitoring.Utility.Images;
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
        /// <summary>
        /// These member names are the JSON names in the saved file, so they stay exactly as
        /// spelled.
        /// </summary>
        [DataMember]
        public int RepatedCounter { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }
    }

    [DataContract]
    public class Station
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    public class HelperTests
    {
        [Fact]
        public void JsonRoundTripsAndHelpers()
        {
            // ToJson and then FromJson with the runtime type restore the object.
            Station station = (Station)UtilityHelper.FromJson(typeof(Station), UtilityHelper.ToJson(new Station { Id = 3, Name = "North" }));
            Assert.Equal("North", station.Name);
            // Format.ToJson writes compact JSON with the members in Id, Name order.
            Assert.Equal("{\"Id\":3,\"Name\":\"North\"}", Format.ToJson(station));

            // ToNewtonJson output is read back both as a list and, below, as a single object.
            string json = UtilityHelper.ToNewtonJson(new[] { station, new Station { Id = 4, Name = "South" } });
            Assert.Equal(new[] { "North", "South" }, UtilityHelper.DeserializeJsonToList<Station>(json).ConvertAll(s => s.Name));
            Assert.Equal(3, UtilityHelper.DeserializeJsonToObject<Station>(UtilityHelper.ToNewtonJson(station)).Id);

            // The null is skipped and the filter drops "b", so "a" and "c" are joined with ";".
            Assert.Equal("a;c", UtilityHelper.JoinString(new object[] { "a", null, "b", "c" }.GetEnumerator(), s => s != "b", ";"));
            // With no separator given, the items are joined with a comma.
            Assert.Equal("a,b", UtilityHelper.JoinString(new[] { "a", "b" }.GetEnumerator()));
            Assert.Equal(string.Empty, UtilityHelper.JoinString(null));

            DateTime date = new DateTime(1900, 1, 2, 6, 0, 0);
            // Ticks count from midnight on 1 January 1900, so 2 January at 06:00 is one day plus
            // six hours.
            Assert.Equal(TimeSpan.TicksPerDay + TimeSpan.TicksPerHour * 6, UtilityHelper.GetUpdateDateTicks(date));
            Assert.Equal(date, UtilityHelper.GetUpdateDate(UtilityHelper.GetUpdateDateTicks(date)));
        }

        [Fact]
        public void SaveFileWritesOnlyInsideTheRoot()
        {
            // The file is saved under the configured RootPath, and the returned path is read back
            // to compare the bytes.
            string path = UtilityHelper.SaveFile("alarm.wav", 1, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            Assert.StartsWith(Path.GetFullPath(ApplicationServerConfiguration.Instance.RootPath), Path.GetFullPath(path));

            // A relative path that climbs out of the root and an absolute path are both refused.
            Assert.Throws<ArgumentException>(() => UtilityHelper.SaveFile("../outside.wav", 1, new byte[] { 1 }));
            Assert.Throws<ArgumentException>(() => UtilityHelper.SaveFile("/tmp/outside.wav", 1, new byte[] { 1 }));
        }

        [Fact]
        public void ValidExpressionsAreAccepted()
        {
            RexExpression expression = new RexExpression();
            // The accepted forms are bracketed pairs of numbers, arithmetic with parentheses and
            // plain numbers, '#' after a pair, comparisons joined by AND, and, below, the empty
            // string.
            Assert.True(expression.ValidateExpressionFormat("[1,2]+[3,4]"));
            Assert.True(expression.ValidateExpressionFormat("([-1,2] * 2 + 3) / [5,6]"));
            Assert.True(expression.ValidateExpressionFormat("[1,2]#3 > 5 AND [3,4] <= 1"));
            Assert.True(expression.ValidateExpressionFormat(string.Empty));
        }

        [Fact]
        public void MalformedExpressionsAreRefused()
        {
            RexExpression expression = new RexExpression();
            // Each refused input breaks one rule: an unclosed parenthesis, an unclosed bracket,
            // two pairs with no operator between them, '#' inside a pair, a leading '#', two
            // operators in a row, a number after a pair with no operator, a letter, and an
            // oversized number inside a pair.
            Assert.False(expression.ValidateExpressionFormat("([1,2]+1"));
            Assert.False(expression.ValidateExpressionFormat("[1,2+1"));
            Assert.False(expression.ValidateExpressionFormat("[1,2][3,4]"));
            Assert.False(expression.ValidateExpressionFormat("[1#2,3]+1"));
            Assert.False(expression.ValidateExpressionFormat("#1+[1,2]"));
            Assert.False(expression.ValidateExpressionFormat("[1,2] + + 3"));
            Assert.False(expression.ValidateExpressionFormat("[1,2] 3"));
            Assert.False(expression.ValidateExpressionFormat("[1,2]+x"));
            Assert.False(expression.ValidateExpressionFormat("[1,2]+[99999999999,1]"));
        }

        /// <summary>
        /// Draws a square in one colour with its lower half, from y = size / 2, in a second colour;
        /// for size 32 that covers rows 16 to 31.
        /// </summary>
        private static void WriteImage(string path, int size, Color color, Color lowerHalf)
        {
            using (Bitmap image = new Bitmap(size, size))
            {
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(color);
                    graphics.FillRectangle(new SolidBrush(lowerHalf), 0, size / 2, size, size / 2);
                }
                image.Save(path, ImageFormat.Png);
            }
        }

        [Fact]
        public void CombinedAndGreyedImagesAreWrittenUnderTheImageRoot()
        {
            // A full path keeps the file checks independent of the current directory.
            string root = Path.GetFullPath(ApplicationServerConfiguration.Instance.ImageRootPath);
            Directory.CreateDirectory(root);
            WriteImage(Path.Combine(root, "Equipment.png"), 32, Color.Red, Color.Lime);
            WriteImage(Path.Combine(root, "Alarm.png"), 8, Color.Blue, Color.Blue);
            // Outputs left by earlier runs are deleted, so the checks see only files written by
            // this run.
            File.Delete(Path.Combine(root, "EquipmentAlarm.png"));
            File.Delete(Path.Combine(root, "Equipment_dark.png"));

            // The combined file name is the object image name followed by the status image name,
            // under the same folder URL.
            Assert.Equal("http://localhost/images/EquipmentAlarm.png", ImageCombiner.CheckCombinedImage("http://localhost/images/Equipment.png", "http://localhost/images/Alarm.png"));
            using (Bitmap combined = new Bitmap(Path.Combine(root, "EquipmentAlarm.png")))
            {
                Assert.Equal(32, combined.Width);
                // Points (1,1) and (1,12) lie in the red top half and (1,20) in the lime lower
                // half, so the object image is intact there, while (10,10) shows the blue mark
                // drawn over it.
                Assert.Equal(Color.Red.ToArgb(), combined.GetPixel(1, 1).ToArgb());
                // The object image keeps its own size beside the mark.
                Assert.Equal(Color.Red.ToArgb(), combined.GetPixel(1, 12).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), combined.GetPixel(1, 20).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), combined.GetPixel(10, 10).ToArgb());
            }

            // Nothing to combine with a missing status image: the object image is shown as it is.
            Assert.Equal("http://localhost/images/Equipment.png", ImageCombiner.CheckCombinedImage("http://localhost/images/Equipment.png", "http://localhost/images/Missing.png"));

            // The grey version is saved with a _dark suffix.
            Assert.Equal("http://localhost/images/Equipment_dark.png", ImageCombiner.CheckGrayImage("http://localhost/images/Equipment.png"));
            using (Bitmap grey = new Bitmap(Path.Combine(root, "Equipment_dark.png")))
            {
                // Pure red comes out as grey level 76 in every channel.
                Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), grey.GetPixel(1, 1).ToArgb());
            }
        }

        /// <summary>
        /// Runs inside the separate domain: DoCallBack needs a static method with no captured
        /// state, so the result goes back through SetData.
        /// </summary>
        private static void NotifyOnce()
        {
            RepeatedPackageNotifyManager manager = RepeatedPackageNotifyManager.Instance;
            AppDomain.CurrentDomain.SetData("notified", manager.IsCanNotify("host", "1"));
            manager.Dispose();
        }

        [Fact]
        public void RepeatedNotificationsAreSuppressedAndTheirCountsSaved()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "Logs\\RepeatedPackages.log";
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // A damaged file is passed over and the counts start empty.
            File.WriteAllText(path, "{\"earlier,7\":");
            // A new domain has its own Instance, which reads the damaged file when first used;
            // copying the setup gives it the same base directory and configuration.
            AppDomain domain = AppDomain.CreateDomain("repeated", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(NotifyOnce);
                // The first notification for a key is allowed even though the damaged file was
                // skipped.
                Assert.True((bool)domain.GetData("notified"));
            }
            finally
            {
                // Unloading in finally frees the domain even if the check fails.
                AppDomain.Unload(domain);
            }

            // The key "earlier,7" is the two parts "earlier" and "7" joined by a comma, with a
            // count of 2 already.
            Dictionary<string, SavedPackage> earlier = new Dictionary<string, SavedPackage> { { "earlier,7", new SavedPackage { RepatedCounter = 2, Timestamp = DateTime.Now } } };
            // The leading space makes this text differ from anything the manager writes, so the
            // wait below can tell the manager's rewrite from it.
            File.WriteAllText(path, " " + UtilityHelper.ToJson(earlier));

            RepeatedPackageNotifyManager manager = RepeatedPackageNotifyManager.Instance;
            // The save thread's first pass rewrites the file in the serializer's own form.
            Func<string> read = () => { try { return File.ReadAllText(path); } catch (IOException) { return string.Empty; } };
            // The serializer writes a Dictionary as a JSON array of key/value entries, so a
            // leading "[" marks the rewrite; the wait gives up after ten seconds.
            Assert.True(SpinWait.SpinUntil(() => read().StartsWith("["), TimeSpan.FromSeconds(10)));

            // Each call raises the key's count, and notifying is allowed while the count is at
            // most 2: "earlier,7" goes from 2 to 3 and is refused, while "host,1" is allowed at 1
            // and 2 and refused at 3.
            Assert.False(manager.IsCanNotify("earlier", "7"));
            Assert.True(manager.IsCanNotify("host", "1"));
            Assert.True(manager.IsCanNotify("host", "1"));
            Assert.False(manager.IsCanNotify("host", "1"));
            Assert.True(manager.IsCanNotify("host", "2"));

            // Saves at once instead of waiting for the thread, then reads the file back with the
            // same serializer.
            manager.SavePackages();
            Dictionary<string, SavedPackage> saved = (Dictionary<string, SavedPackage>)UtilityHelper.FromJson(typeof(Dictionary<string, SavedPackage>), File.ReadAllText(path));
            Assert.Equal(3, saved["host,1"].RepatedCounter);
            Assert.Equal(1, saved["host,2"].RepatedCounter);
            // The loaded count of 2 plus one call gives 3.
            Assert.Equal(3, saved["earlier,7"].RepatedCounter);
            manager.Dispose();
        }
    }
}
