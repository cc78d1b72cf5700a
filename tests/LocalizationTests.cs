/*
 * Builds a temporary root with empty en-US, de and fr-CA language files and checks which of them
 * Localization.GetLocaleString picks from a list of accepted languages. The constructor creates
 * the root and Dispose deletes it, and xUnit makes a new instance for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galtarix.GALNEREL.WebServer;
using Xunit;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// Runs with MONO_IOMAP=all, as the host does, so the backslash path to the language files resolves.
    /// </summary>
    public class LocalizationTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "lang-" + Guid.NewGuid().ToString("N"));

        public LocalizationTests()
        {
            string lang = Path.Combine(_root, "js", "galtarix", "lang");
            Directory.CreateDirectory(lang);
            foreach (string name in new[] { "en-US", "de", "fr-CA" })
            {
                File.WriteAllText(Path.Combine(lang, name + ".js"), "");
            }
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The cases expect a quality suffix to be ignored, de-AT to fall back to de, a bare fr to
        /// reach fr-CA, and it-IT to give en-US even though "de" follows it in the list.
        /// </summary>
        [Theory]
        [InlineData("en-US;q=0.9", "en-US")]
        [InlineData("de-AT", "de")]
        [InlineData("fr", "fr-CA")]
        [InlineData("it-IT", "en-US")]
        public void GetLocaleString_PicksTheBestLanguageFile(string header, string expected)
        {
            // The root is passed with a trailing slash, as the path to the language files is built
            // onto it.
            Assert.Equal(expected, Localization.GetLocaleString(new List<string> { header, "de" }, _root + "/"));
        }

        [Fact]
        public void GetLocaleString_OutsideARequestGivesTheDefault()
        {
            Assert.Equal("en-US", Localization.GetLocaleString());
        }
    }
}
