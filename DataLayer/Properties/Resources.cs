/*
 * Holds the data layer's user-facing texts as read-only static properties, each returning a fixed
 * literal. Texts with {0} or {1} are format strings whose arguments go in the numbered order, and
 * texts without placeholders are shown as they are.
 */
namespace Galtarix.GALNEREL.DataLayer.Properties
{
    /// <summary>
    /// Texts of the data layer; {n} placeholders are filled with string.Format.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Takes two arguments, the folder first and the batch second. string.Format given only one
        /// argument throws a FormatException.
        /// </summary>
        public static string Error_Message_CannotFindFolderInBatch => "Folder {0} was not found in batch {1}.";
        public static string Error_Message_CannotFindDocumentInBatch => "Document {0} was not found in batch {1}.";
        public static string Error_Message_CannotFindPage => "Page {0} was not found in batch {1}.";
        public static string Error_Message_GetCorrectionFieldsIndexOutOfBounds => "The requested range of correction fields is out of bounds.";
        public static string Error_Message_CannotFindField => "Field {0} was not found.";
        public static string Error_Message_DocClassNotFound => "Document class {0} was not found.";
        public static string Error_Message_TableModelNotFound => "Table model {0} was not found.";
        /// <summary>
        /// BatchEditService fills {0} with the folder level it asked the engine for and raises the
        /// text with code 450. For example, creating a subfolder under a level 1 folder asks for
        /// level 2.
        /// </summary>
        public static string Error_Message_FolderLayoutNotFound => "No folder layout was found for folder level {0}.";
        public static string Error_Message_WrongButton => "Button {0} is not on this form.";
        public static string Error_Message_WrongDocClass => "The document is not classified with the requested document class.";
        public static string Error_Message_DBAlternatives => "The alternatives of the locator could not be read.";
        public static string Error_Message_DBFuzzyEmptyDB => "The database of the lookup was not found.";
        public static string Error_Message_DBFuzzyNofields => "The lookup has no columns to show.";
        public static string Error_Message_DBSQLWrongSource => "The database of the lookup was not found in the project.";
        public static string Error_Message_DBNoConnection => "The database of the lookup cannot be read or has no columns.";
        /// <summary>
        /// These two are column headers rather than messages and take no arguments.
        /// </summary>
        public static string DBLookup_ColName_Confidence => "Confidence";
        public static string DBLookup_ColName_Text => "Text";
        public static string DBLookup_Alternatives_DialogDefaultTitle => "Alternatives";
        public static string DBLookup_Alternatives_ResultDefaultTitle => "Alternatives found";
        public static string DBLookup_Fuzzy_DialogDefaultTitle => "Fuzzy database search";
        /// <summary>
        /// The result titles take one argument in {0}, while the dialog titles are used as they
        /// are.
        /// </summary>
        public static string DBLookup_Fuzzy_ResultDefaultTitle => "Fuzzy search results in {0}";
        public static string DBLookup_SQL_DialogDefaultTitle => "Database search";
        public static string DBLookup_SQL_ResultDefaultTitle => "Search results in {0}";
        public static string DBLookup_ASE_DialogDefaultTitle => "Associative search";
        public static string DBLookup_ASE_ResultDefaultTitle => "Associative search results in {0}";
        public static string VerificationConfirm_Message => "Please confirm the value of this field.";
        /// <summary>
        /// {0} sits between literal double quotes, escaped as \" inside the C# literal.
        /// </summary>
        public static string VerificationConfirmNoChange_Message => "Please confirm the value \"{0}\" without changing it.";
        public static string VerificationDoubleKeying_Message => "Please type the value of this field again.";
        public static string ForcedValidField_Message => "The field was confirmed as valid by the operator.";
        public static string ForcedValidCell_Message => "The table cell was confirmed as valid by the operator.";
    }
}
