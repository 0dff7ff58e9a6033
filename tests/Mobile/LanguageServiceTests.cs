using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>
    /// The language of the texts: the app manages en-US, the languages of the system language and those the settings
    /// file enables; a requested language is used when managed (or one of the same language), else en-US.
    /// </summary>
    [Collection("Workspace")]
    public class LanguageServiceTests
    {
        public LanguageServiceTests()
        {
            CommissioningConstants.ApplicationDataDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Directory.CreateDirectory(Path.GetDirectoryName(WorkspacePathsProvider.ApplicationSettingsPath));
            File.WriteAllText(WorkspacePathsProvider.ApplicationSettingsPath, "[ENABLE]\nLanguages=de-DE\n");
            IoC.Instance.Register<LanguageService, ItalianPhone>(true);
            // the managed languages are kept once read (a log download reads them): read them again from this settings file
            typeof(LanguageService).GetField("managedLanguages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        [Theory]
        [InlineData("it-IT", "it-IT")]
        [InlineData("it-CH", "it-IT")]
        [InlineData("de-DE", "de-DE")]
        [InlineData("en-GB", "en-US")]
        [InlineData("fr-FR", "en-US")]
        public void SetLanguage_UsesAManagedLanguageElseEnglish(string requested, string expected)
        {
            LanguageService.SetLanguage(requested);

            Assert.Equal(expected, CultureInfo.DefaultThreadCurrentUICulture.Name);
            Assert.Equal("en-US", CultureInfo.DefaultThreadCurrentCulture.Name);
        }

        [Fact]
        public void ManagedLanguages_AreEnglishTheSystemLanguageAndTheEnabledOnes()
        {
            Assert.Equal(new[] { "de-DE", "en-US", "it-IT" }, LanguageService.ManagedLanguagesKeys);
            Assert.Equal(new[] { "Deutsch", "English", "Italiano" }, LanguageService.ManagedLanguagesValues.Select(v => v.Trim()));
        }

        /// <summary>A phone set to Italian.</summary>
        public class ItalianPhone : LanguageService
        {
            public override string GetSystemLanguage() => "it-IT";
        }
    }
}
