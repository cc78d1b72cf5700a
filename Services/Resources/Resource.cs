/*
 * Fixed English texts for column headings and error messages; the error texts carry {0}
 * placeholders that callers fill with string.Format.
 */
namespace Galtarix.GALNEREL.Services.Resources
{
    /// <summary>
    /// Texts of the services; {n} placeholders are filled with string.Format.
    /// </summary>
    public static class Resource
    {
        public static string ColumnHeading_Name => "Name";
        public static string ColumnHeading_BatchType => "Batch class";
        public static string ColumnHeading_Status => "Status";
        public static string ColumnHeading_ID => "ID";
        public static string Error_Message_CannotFindField => "Field {0} was not found.";
        public static string Error_Message_CannotFindAnnotation => "Annotation {0} was not found.";
        /// <summary>
        /// Filled with the batch id in BatchService.OpenedBatch, and thrown with code 430.
        /// </summary>
        public static string Error_Message_BatchNotOpen => "Batch {0} is not open.";
        public static string Error_Message_PageStructureReadOnly => "The pages of document {0} cannot be changed.";
        /// <summary>
        /// Filled with the login module, and thrown with code 431 when an operation does not match
        /// the open batch's module.
        /// </summary>
        public static string Error_Message_NotInModule => "This operation is not available in the {0} module.";
    }
}
