/*
 * Converts configuration combo settings into an IComboBoxSettings object and turns item sources
 * (fixed strings, script output and dictionary text files) into FieldComboBoxItem lists.
 * InitComboBoxDef sets UseKeys, KeyDelimiter and Delimiter, which the parse methods later read, so
 * it must run before script output for that definition is parsed. Each parser sends every entry
 * through SplitWordsList with a fresh duplicates map, so duplicate numbering restarts on every
 * call. Dictionary word lists are cached in project.Dictionaries by name, and the settings keep
 * only that name.
 */
namespace Galtarix.GALNEREL.DataLayer
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Galtarix.Cascade.Project;
    using Galtarix.GALNEREL.DataLayer.Properties;

    /// <summary>
    /// The combo box settings class, used to get items to the combo box
    /// </summary>
    public class ComboBoxSettings
    {
        /// <summary>
        /// <see cref="System.Char"/> default value separater (Unicode 10 char - '\n')
        /// </summary>
        public const char COMBOBOX_VALUE_SEP = '\n';

        #region Constructors

        /// <summary>
        /// Private constructor: the class is used only through its static methods.
        /// </summary>
        private ComboBoxSettings()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inits the combo box definition based on the fill style
        /// </summary>
        /// <param name="comboBoxSettings">combo box settings</param>
        /// <param name="project">the project</param>
        /// <param name="comboSettings">combo settings</param>
        public static void InitComboBoxDef(IComboBoxSettings comboBoxSettings, Project project, CscValidationComboSettings comboSettings)
        {
            comboBoxSettings.ComboBoxFillStyle = MapCscFillStyleToGalnerelFillStyle(comboSettings.FillStyle);
            comboBoxSettings.Editable = comboSettings.FreeContent;
            // Delimiters and names are reset first so settings that do not apply to the chosen
            // fill style carry no stale values.
            comboBoxSettings.Delimiter = comboBoxSettings.KeyDelimiter = new char[0];
            comboBoxSettings.DictionaryName = comboBoxSettings.ShowDelimiter = string.Empty;
            comboBoxSettings.UseKeys = comboSettings.UseDescriptions;
            // Key options are copied only when descriptions are used; otherwise KeyDelimiter stays
            // empty.
            if (comboBoxSettings.UseKeys)
            {
                comboBoxSettings.KeyDelimiter = comboSettings.ValueDelimiter.ToCharArray();
                comboBoxSettings.SortKeys = comboSettings.SortByDescription;
                comboBoxSettings.ShowValues = comboSettings.ShowValueAndDescription;
                if (comboBoxSettings.ShowValues)
                {
                    comboBoxSettings.ShowDelimiter = comboSettings.DisplayDelimiter;    
                }
            }

            // Only the fixed-list branch fills Words here; dictionary items live in the project
            // cache and script items are produced later.
            comboBoxSettings.Words = new List<FieldComboBoxItem>();

            switch (comboSettings.FillStyle)
            {
                case CscComboboxFillStyle.cscbcfsDictionary:
                    var dictionary = project.CscProject.Dictionaries.get_ItemByName(comboSettings.DictionaryName);
                    // A dictionary with replace values turns UseKeys on even if UseDescriptions
                    // was false, and its own delimiter characters override the value delimiter.
                    if (dictionary.HaveReplaceValues)
                    {
                        comboBoxSettings.UseKeys = true;
                        comboBoxSettings.KeyDelimiter = dictionary.DelimiterChars.ToCharArray();
                    }
                    else
                    {
                        comboBoxSettings.KeyDelimiter = new char[0];
                    }

                    comboBoxSettings.DictionaryName = dictionary.Name;
                    // Each dictionary is read from disk once per name; later combo boxes naming
                    // the same dictionary reuse the cached list.
                    if (!project.Dictionaries.ContainsKey(comboBoxSettings.DictionaryName))
                    {
                        var words = ParseDictionary(dictionary);
                        project.Dictionaries.Add(comboBoxSettings.DictionaryName, words);
                    }

                    break;

                case CscComboboxFillStyle.cscbcfsFromDefinition:
                    comboBoxSettings.Words = ParseFixedList(comboSettings.GetStrings(), comboBoxSettings);
                    break;
                case CscComboboxFillStyle.cscbcfsFromScript:
                    // The item delimiter is needed only for script fill, where ParseScriptedList
                    // splits the script output with it.
                    comboBoxSettings.Delimiter = comboSettings.ItemDelimiter.ToCharArray();
                    break;
            }
        }

        /// <summary>
        /// parse the fixed list FillStyle
        /// </summary>
        /// <param name="listItems">combo items as sting</param>
        /// <param name="comboBoxSettings">combo settings</param>
        /// <returns>list of combo box items</returns>
        public static List<FieldComboBoxItem> ParseFixedList(string[] listItems, IComboBoxSettings comboBoxSettings)
        {
            var words = new List<FieldComboBoxItem>();
            var duplicatesMap = new Dictionary<string, int>();
            // Each input string becomes exactly one item, empty strings included.
            for (int i = 0; i < listItems.Length; ++i)
            {
                words.Add(SplitWordsList(listItems[i], duplicatesMap, comboBoxSettings.UseKeys, comboBoxSettings.KeyDelimiter));
            }

            return words;
        }

        /// <summary>
        /// parse the scripted value FillStyle
        /// </summary>
        /// <param name="listItems">combo items as sting</param>
        /// <param name="comboBoxSettings">combo settings</param>
        /// <returns>list of combo box items</returns>
        public static List<FieldComboBoxItem> ParseScriptedList(string listItems, IComboBoxSettings comboBoxSettings)
        {
            var words = new List<FieldComboBoxItem>();
            if (!string.IsNullOrEmpty(listItems))
            {
                var duplicatesMap = new Dictionary<string, int>();
                // An empty Delimiter array, as left by InitComboBoxDef for non-script fill styles,
                // makes String.Split treat white-space as the separator.
                var listItemsSplit = listItems.Split(comboBoxSettings.Delimiter);
                var len = listItemsSplit.Length;

                for (var i = 0; i < len; ++i)
                {
                    // Example with ';': "a;;b;;" splits into "a", "", "b", "", ""; only the final
                    // empty entry is dropped, so the inner empty entries become items.
                    var splitItem = listItemsSplit[i];

                    // a trailing delimiter produces an empty last item, which is skipped
                    if (string.IsNullOrEmpty(splitItem) && i == len - 1 && len > 1)
                    {
                        continue;
                    }

                    words.Add(SplitWordsList(splitItem, duplicatesMap, comboBoxSettings.UseKeys, comboBoxSettings.KeyDelimiter));
                }
            }

            return words;
        }

        /// <summary>
        /// parse the dictionary FillStyle
        /// </summary>
        /// <param name="dictionary">dictionary settings</param>
        /// <returns>dictionary list</returns>
        public static List<FieldComboBoxItem> ParseDictionary(ICscDictionary dictionary)
        {
            var words = new List<FieldComboBoxItem>();
            var duplicatesMap = new Dictionary<string, int>();
            string addWord;

            // A byte order mark in the file takes precedence over the system default code page;
            // each line becomes one item, split by the dictionary's own replace-value flag and
            // delimiters rather than the combo settings.
            var dictReader = new StreamReader(dictionary.TextFilename, Encoding.Default, true);
            while ((addWord = dictReader.ReadLine()) != null)
            {
                words.Add(SplitWordsList(addWord, duplicatesMap, dictionary.HaveReplaceValues, dictionary.DelimiterChars.ToCharArray()));
            }

            dictReader.Dispose();

            return words;
        }

        /// <summary>
        /// convert csc combo fill style to the combo fill style
        /// </summary>
        /// <param name="cscFillStyle">csc fill type: <see cref="CscComboboxFillStyle"/></param>
        /// <returns>combo fill style: <see cref="ComboBoxFillStyleEnum"/></returns>
        public static ComboBoxFillStyleEnum MapCscFillStyleToGalnerelFillStyle(CscComboboxFillStyle cscFillStyle)
        {
            // Any fill style not listed falls back to List, the same result as a fixed definition.
            switch (cscFillStyle)
            {
                case CscComboboxFillStyle.cscbcfsDictionary:
                    return ComboBoxFillStyleEnum.Dictionary;
                case CscComboboxFillStyle.cscbcfsFromDefinition:
                    return ComboBoxFillStyleEnum.List;
                case CscComboboxFillStyle.cscbcfsFromScript:
                    return ComboBoxFillStyleEnum.Script;
                default:
                    return ComboBoxFillStyleEnum.List;
            }
        }

        /// <summary>
        /// Builds one item; with keys on and at least two parts, part one is the Key and part two
        /// the Value, and any further parts are dropped. Example with '|': "01|Red" gives Key "01",
        /// Value "Red"; "Red" alone keeps Value "Red" with no Key set.
        /// </summary>
        private static FieldComboBoxItem SplitWordsList(string wordsStr, Dictionary<string, int> tags, bool useKeys, char[] keyDelimiter)
        {
            FieldComboBoxItem item = new FieldComboBoxItem { Value = wordsStr };
            int tag;

            if (useKeys)
            {
                var wordParts = wordsStr.Split(keyDelimiter);
                if (wordParts.Length > 1)
                {
                    item.Key = wordParts[0];
                    item.Value = wordParts[1];
                    if (string.IsNullOrEmpty(item.Key) && !string.IsNullOrEmpty(item.Value))
                    {
                        // An empty key before the delimiter, as in "|Red", is replaced by the
                        // first delimiter character so the item still has a key.
                        item.Key = keyDelimiter[0].ToString(CultureInfo.InvariantCulture);
                    }
                }
            }

            // Tag counts earlier items with the same Value: the first occurrence gets 0, since a
            // failed lookup leaves tag at 0, and later ones get 1, 2 and so on. Example: "A", "B",
            // "A" receive 0, 0, 1, and "1|A" then "2|A" with keys on also receive 0 and 1.
            if (tags.TryGetValue(item.Value, out tag))
            {
                tag++;
            }

            tags[item.Value] = tag;
            item.Tag = tag;

            return item;
        }

        #endregion
    }
}
