/*
 * Tests MobileSettingsService persistence by writing through one instance and reading through a
 * new one. Each test first points the OBVAVEX_SETTINGS_FILE environment variable at a file of its
 * own. The values written cover string, int, long, nullable bool and DateTime, a batch of writes
 * between BeginEdit and EndEdit, and removal of several keys. Missing or wrongly typed keys must
 * give the caller's default. A last test checks the resource strings. The environment variable is
 * process-wide, and the "Workspace" collection keeps these tests from running in parallel with the
 * other classes of that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    [Collection("Workspace")]
    public class MobileSettingsTests
    {
        /// <summary>Points the settings stand-in at a new file and returns its path.</summary>
        private static string UseNewSettingsFile()
        {
            // The new GUID folder gives each test its own file. This method does not create the
            // folder.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Settings.json");
            // The variable is set before any MobileSettingsService is created in the test, and the
            // value applies to the whole process.
            Environment.SetEnvironmentVariable("OBVAVEX_SETTINGS_FILE", path);
            return path;
        }

        [Fact]
        public void Settings_AreReadBackInTheNextSession()
        {
            string path = UseNewSettingsFile();
            var session = new MobileSettingsService();
            DateTime checkTime = new DateTime(2026, 3, 4, 5, 6, 7);
            // Each TrySetValue returns true for the supported types.
            Assert.True(session.TrySetValue("ApplicationLanguage", "it-IT"));
            Assert.True(session.TrySetValue("EulaVersion", 1));
            Assert.True(session.TrySetValue("ISAIUoM", 2L));
            Assert.True(session.TrySetValue("CachedExportPositionAnswer.2", (bool?)true));
            Assert.True(session.TrySetValue("CheckAppVersion", checkTime));
            // Writes between BeginEdit and EndEdit are held back. The file already exists here
            // because the earlier writes saved it.
            session.BeginEdit();
            session.TrySetValue("DataLog-1", "a");
            session.TrySetValue("DataLog-2", "b");
            // The first log key is not yet in the file while the edit is open.
            Assert.DoesNotContain("DataLog-1", File.ReadAllText(path));
            session.EndEdit();
            Assert.True(File.Exists(path));

            // A second instance has only the file to read from, so these reads prove the values
            // survived a round trip.
            var next = new MobileSettingsService();
            Assert.True(next.TryGetValue("ApplicationLanguage", out string language, "en-US"));
            Assert.Equal("it-IT", language);
            Assert.True(next.TryGetValue("EulaVersion", out int eula, 0));
            Assert.Equal(1, eula);
            // This overload takes no default value.
            Assert.True(next.TryGetValue("ISAIUoM", out long uom));
            Assert.Equal(2L, uom);
            Assert.True(next.TryGetValue<bool?>("CachedExportPositionAnswer.2", out var answer, null));
            Assert.True(answer);
            Assert.True(next.TryGetValue("CheckAppVersion", out DateTime time, DateTime.MinValue));
            Assert.Equal(checkTime, time);
            // The keys are copied into a list before removal. RemoveMultiple returns how many keys
            // it removed: two, DataLog-1 and DataLog-2.
            Assert.Equal(2, next.RemoveMultiple(next.GetKeys().Where(k => k.StartsWith("DataLog-")).ToList()));
            // A third instance confirms that the removal was saved.
            Assert.False(new MobileSettingsService().TryGetValue("DataLog-1", out string _));
        }

        [Fact]
        public void TryGetValue_GivesTheDefault_WhenTheKeyIsMissingOrNotOfTheType()
        {
            UseNewSettingsFile();
            var settings = new MobileSettingsService();
            // A string is stored under a key that is later read as an int.
            settings.TrySetValue("LogMgmtDownloadPeriod", "three");

            // A missing key returns false and sets the out value to the default passed in.
            Assert.False(settings.TryGetValue("ApplicationLanguage", out string language, "en-US"));
            Assert.Equal("en-US", language);
            Assert.False(settings.TryGetValue("EulaVersion", out int eula, 0));
            Assert.Equal(0, eula);
            Assert.False(settings.TryGetValue("LogMgmtDBVersion", out int dbVersion, -1));
            Assert.Equal(-1, dbVersion);
            Assert.False(settings.TryGetValue<bool?>("CachedExportPositionAnswer.2", out var answer, null));
            Assert.Null(answer);
            // The stored "three" is not an int, so the read returns false and gives the default 3.
            Assert.False(settings.TryGetValue("LogMgmtDownloadPeriod", out int period, 3));
            Assert.Equal(3, period);
        }

        [Fact]
        public void Strings_HaveATextForEveryKey_AndTheirFormatsTakeTheCallersArguments()
        {
            // Uses reflection over every public static string property of both classes. The
            // property name is the failure message, so it identifies the empty one.
            foreach (Type type in new[] { typeof(ApplicaStrings), typeof(Constants) })
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
                    Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);

            // The format must take 1 and 247 in that order.
            Assert.Equal("The value must be between 1 and 247.", string.Format(ApplicaStrings.ValueMustBeBetween, 1, 247));
            // The second argument must appear in the text between double quotes.
            Assert.Contains("\"Boiler\"", string.Format(ApplicaStrings.LocalConfigurationAlreadyExist, "configuration", "Boiler"));
        }
    }
}
