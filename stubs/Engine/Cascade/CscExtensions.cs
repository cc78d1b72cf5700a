// Stand-in for the capture engine's extension methods (Galtarix.Cascade.Extensions) on folders, fields and the project.
using System;
using Galtarix.Cascade.Project;

namespace Galtarix.Cascade.Extensions
{
    public static partial class CscExtensions
    {
        /// <summary>Runs the action; the stand-in's folder tree has no concurrent access to lock out.</summary>
        public static void ExecuteWithFolderAccessDenied(this XDoc.CscXFolder folder, Action action) => action();

        /// <summary>The extractor needs training on a field whose extracted value was changed.</summary>
        public static bool IsExtractionTrainingNeeded(this XDoc.CscXDocField field) => field.Modified;

        /// <summary>Automatic extraction training runs with specific online learning.</summary>
        public static bool IsAutomaticExtractionTrainingEnabled(this CscProject project) => project.OLEnabled && project.OLSpecificEnabled;
    }
}
