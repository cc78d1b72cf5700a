namespace Galtarix.GALNEREL.DataLayer
{
    public partial class Project
    {
        /// <summary>
        /// Releases the classes, layouts, validation methods and dictionaries and the engine project.
        /// </summary>
        public void Clear()
        {
            _docClasses.Clear();
            _folderLayouts.Clear();
            _validationMethods.Clear();
            _dictionaries.Clear();
            CscProject = null;
        }
    }
}
