namespace Galtarix.GALNEREL.DataLayer
{
    using Galtarix.Cascade.Project;

    /// <summary>
    /// class wrapper for both field and folder field objects
    /// </summary>
    public class CscFieldDefWrappper
    {
        /// <summary>
        /// Gets or sets display name of the field
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets a value indicating whether the field is folder
        /// </summary>
        public bool IsFolder { get; }

        /// <summary>
        /// Gets a value indicating whether the field is derived
        /// </summary>
        public bool IsDerived { get; }
        
        /// <summary>
        /// Gets a value indicating whether the document should be automatically validated for training purposes
        /// </summary>
        public bool ExecuteAutomaticTraining { get; }

        /// <summary>
        /// Gets a value indicating whether data entry of this <see cref="CscFieldDef"/> is automatically converted to upper case letters
        /// </summary>
        public bool ForceCapital { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CscFieldDefWrappper"/> class.
        /// </summary>
        /// <param name="cscFieldDef">Normal CscFieldDef object</param>
        public CscFieldDefWrappper(CscFieldDef cscFieldDef)
        {
            this.DisplayName = cscFieldDef.DisplayName;
            // Document fields are never derived. The folder constructor leaves
            // ExecuteAutomaticTraining false.
            this.IsFolder = false;
            this.IsDerived = false;
            this.ExecuteAutomaticTraining = cscFieldDef.AutomaticTraining;
            this.ForceCapital = cscFieldDef.ForceCapital;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CscFieldDefWrappper"/> class.
        /// </summary>
        /// <param name="cscFolderFieldDef">Validation CSC Folder filed def</param>
        public CscFieldDefWrappper(CscFolderFieldDef cscFolderFieldDef)
        {
            this.DisplayName = cscFolderFieldDef.DisplayName;
            this.IsDerived = cscFolderFieldDef.Derived;
            this.IsFolder = true;
            this.ForceCapital = cscFolderFieldDef.ForceCapital;
        }
    }
}
