/*
 * Checks the localized strings and the settings lists through one shared ResourceManager over the
 * application assembly. It tests that captions follow the requested culture, that French matches
 * the neutral set key for key and placeholder for placeholder, and that every listed language and
 * theme has captions in each listed culture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using ImagesConverter.Properties;
using Xunit;

namespace ImagesConverter.Tests
{
    public class StringsTests
    {
        // Built as every window builds it.
        private static readonly ResourceManager rm = new ResourceManager("ImagesConverter.Resources.strings", typeof(ConversionTools).Assembly);

        [Fact]
        public void CaptionsFollowTheChosenCulture()
        {
            Assert.Equal("Convertir", rm.GetString("convertButton", CultureInfo.CreateSpecificCulture("fr-FR")));
            Assert.Equal("Convert", rm.GetString("convertButton", CultureInfo.CreateSpecificCulture("en-US")));
        }

        [Fact]
        public void FrenchHasEveryKeyWithTheSamePlaceholders()
        {
            // Setting tryParents to false loads only each culture's own set, so a key missing in
            // French reads as null instead of falling back to neutral text.
            ResourceSet english = rm.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            ResourceSet french = rm.GetResourceSet(new CultureInfo("fr"), true, false);

            foreach (DictionaryEntry entry in english)
            {
                string translated = french.GetString((string)entry.Key);
                Assert.True(translated != null, (string)entry.Key);
                // Sorted placeholder lists let a translation reorder {0} and {1} but not drop or
                // repeat one; only single-digit indexes match.
                Assert.Equal(Regex.Matches((string)entry.Value, @"\{\d\}").Cast<Match>().Select(m => m.Value).OrderBy(v => v),
                             Regex.Matches(translated, @"\{\d\}").Cast<Match>().Select(m => m.Value).OrderBy(v => v));
            }
        }

        [Fact]
        public void ListedLanguagesAndThemesCanBeShown()
        {
            // Entries are split as SettingsWindow.AdjustCulture splits them.
            string[] languages = Settings.Default.availableLanguages.Split(';');
            // Each theme entry splits at spaces into its file path, t[0], and caption key, t[1].
            string[][] themes = Settings.Default.availableThemes.Split(';').Select(t => t.Split(' ')).ToArray();

            Assert.Contains(Settings.Default.appculture, languages.Select(l => l.Substring(0, l.IndexOf(' '))));
            Assert.Contains(Settings.Default.skinPath, themes.Select(t => t[0]));
            foreach (string language in languages)
            {
                CultureInfo culture = CultureInfo.CreateSpecificCulture(language.Substring(0, language.IndexOf(' ')));
                foreach (string name in languages.Select(l => l.Substring(l.IndexOf(' ') + 1)).Concat(themes.Select(t => t[1])))
                    Assert.False(string.IsNullOrEmpty(rm.GetString(name, culture)), name);
            }
            // Backslashes in theme paths become the local separator, and paths resolve against the
            // test run's base directory.
            foreach (string[] theme in themes)
                Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, theme[0].Replace('\\', Path.DirectorySeparatorChar))), theme[0]);
        }
    }
}
