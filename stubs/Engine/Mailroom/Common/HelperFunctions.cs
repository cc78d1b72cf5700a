// Stand-in for the capture engine's display-text helpers (Galtarix.Mailroom.Common.HelperFunctions): fill a display-name template from a document or folder.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Galtarix.Cascade.XDoc;

namespace Galtarix.Mailroom.Common
{
    /// <summary>
    /// Template placeholders. Document: {Class} extraction class, {Index} position in its folder
    /// (from 1), {Name} stored display name, {Field:X} text of field X. Folder: {Level}, {Name},
    /// {Documents} number of documents below it, {Field:X} text of folder field X. Other text is
    /// kept; an unknown placeholder stays as written, an unknown field gives "".
    /// </summary>
    public static class HelperFunctions
    {
        static readonly Regex Placeholder = new Regex(@"\{(\w+)(?::([^}]*))?\}");

        /// <param name="loadDocument">Keep the document loaded after reading its field values; else a document not loaded yet is read from its file and let go.</param>
        public static string GetDisplayTextForDocument(string template, CscXDocInfo docInfo, bool loadDocument)
        {
            return Placeholder.Replace(template, m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "Class": return docInfo.ExtractionClass;
                    case "Index": return (docInfo.IndexInFolder + 1).ToString(CultureInfo.InvariantCulture);
                    case "Name": return docInfo.Displayname;
                    case "Field":
                        var document = loadDocument || docInfo.IsDocumentLoaded ? docInfo.XDocument : CscXDocument.Load(docInfo);
                        var field = document.Fields.FirstOrDefault(f => string.Equals(f.Name, m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
                        return field == null ? string.Empty : field.Text;
                    default: return m.Value;
                }
            });
        }

        public static string GetDisplayTextForFolder(string template, CscXFolder folder)
        {
            return Placeholder.Replace(template, m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "Level": return folder.Level.ToString(CultureInfo.InvariantCulture);
                    case "Name": return folder.Displayname;
                    case "Documents": return folder.GetTotalDocumentCount().ToString(CultureInfo.InvariantCulture);
                    case "Field":
                        var folderField = folder.Fields.FirstOrDefault(f => string.Equals(f.Name, m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
                        return folderField == null ? string.Empty : folderField.Text;
                    default: return m.Value;
                }
            });
        }
    }
}
