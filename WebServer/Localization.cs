using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Galtarix.GALNEREL.WebServer
{
    public static class Localization
    {
        internal const string DEFAULT_LOCALE_STRING = "en-US";

        internal const string PATH_TO_LANG_FILES = @"js\galtarix\lang\";

        /// <summary>
        /// Gets the language string based on the Http Request.
        /// </summary>
        /// <returns></returns>
        public static string GetLocaleString()
        {
            var request = HttpContext.Current?.Request;
            // Requests with no accept-language header, or code running outside a request, fall
            // back to the default.
            if (request?.UserLanguages != null && request.UserLanguages.Length > 0)
                return GetLocaleString(request.UserLanguages.ToList(), request.PhysicalApplicationPath);

            return DEFAULT_LOCALE_STRING;
        }

        /// <summary>
        /// Returns the language string based on the <paramref name="userLanguages"/> given.
        /// If the language file doesn't exist, tries to fallback, if it can't fallback it returns the default language "en-US"
        /// </summary>
        /// <param name="userLanguages">The "accept-languages" header value (ex: en-US;en;q=0.9,fr-CA;q=0.8)</param>
        /// <param name="path">The application path</param>
        /// <returns>The language string</returns>
        internal static string GetLocaleString(List<string> userLanguages, string path)
        {
            // Only the most preferred entry is tried. Later languages in the list are never
            // considered, even when a file exists for them.
            var languageUsed = userLanguages[0];
            if (languageUsed.Contains(";"))
            {
                // The "quality value" is specified. Ex: en-US;en;q=0.9,fr-CA;q=0.8
                // Get only the value
                languageUsed = languageUsed.Substring(0, languageUsed.IndexOf(";", StringComparison.Ordinal));
            }

            // The language files sit under the physical application root. All the lookups below
            // use this folder.
            path = Path.Combine(path, PATH_TO_LANG_FILES);
            string fileName;
            try
            {
                // Header text with characters not allowed in a path makes Combine throw. In that
                // case the default is returned instead of failing the request.
                fileName = Path.Combine(path, languageUsed + ".js");
            }
            catch
            {
                //if languageUsed is not a valid value to generate at path
                return DEFAULT_LOCALE_STRING;
            }

            if (File.Exists(fileName))
                return languageUsed;

            // Reached when no file exists for the full tag. It retries with the part before the
            // first hyphen, so "fr-CA" becomes "fr".
            if (languageUsed.Contains("-"))
            {
                // The language has a variant (ex: fr-CA)
                // let's use the language only
                languageUsed = languageUsed.Substring(0, languageUsed.IndexOf("-", StringComparison.Ordinal));
                fileName = Path.Combine(path, languageUsed + ".js");
                if (File.Exists(fileName))
                    return languageUsed;
            }

            // Runs when neither the full tag nor the base file exists. The "??" pattern matches
            // only two-character region codes, for example "fr" finds "fr-CA.js". The file system
            // sets the order of the matches, so the first one picked is not guaranteed.
            string[] filePaths;
            try
            {
                filePaths = Directory.GetFiles(path, languageUsed + "-??.js");
            }
            catch
            {
                //if languageUsed is not a valid search pattern
                return DEFAULT_LOCALE_STRING;
            }
            if (filePaths.Length == 0)
                return DEFAULT_LOCALE_STRING;

            // The language has a variant available, the default will be used.
            return Path.GetFileNameWithoutExtension(new FileInfo(filePaths[0]).Name);
        }
    }
}
