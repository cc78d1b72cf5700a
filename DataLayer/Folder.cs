namespace Galtarix.GALNEREL.DataLayer
{    
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.Serialization;

    using Galtarix.Cascade.Extensions;
    using Galtarix.Cascade.Project;
    using Galtarix.Cascade.XDoc;
    using Galtarix.GALNEREL.Backend;
    using Galtarix.GALNEREL.Services;
    using Galtarix.Mailroom.Common;

    using Properties;

    using CscXFolder = Galtarix.Cascade.XDoc.CscXFolder;
    using CscXFolderField = Galtarix.Cascade.XDoc.CscXFolderField;

    /// <summary>
    /// Provides access to the Folder data.
    /// </summary>
    [DataContract]
    public class Folder : FolderBase
    {
        /// <summary>
        /// Backing field for XFolder; every assignment goes through the setter so that Level stays
        /// in step with it.
        /// </summary>
        private CscXFolder _xFolder;

        /// <summary>
        /// Gets the documents' data.
        /// </summary>
        [DataMember(Name = "documents")]
        public List<Document> Documents { get; private set; }

        /// <summary>
        /// Gets the subfolders' data.
        /// </summary>
        [DataMember(Name = "folders")]
        public List<Folder> Folders { get; private set; }

        /// <summary>
        /// Gets the level of the channel folder.
        /// </summary>
        [DataMember(Name = "level")]
        public int Level { get; private set; }

        /// <summary>
        /// Gets or sets the lispro folder.
        /// </summary>
        public CscXFolder XFolder
        {
            get
            {
                return _xFolder;
            }
            // The change tracker is suspended while the folder object and Level are swapped, so
            // the switch does not project into the fields as a set of edits.
            private set
            {
                // Start suspend change tracker here... 
                ChangeTracker.SuspendEvents();
                _xFolder = value;
                // A null folder gives Level -1, which is the state that Clear leaves behind.
                Level = (_xFolder != null) ? _xFolder.Level : -1;
                ChangeTracker.ResumeEvents();
            }
        }

        /// <summary>
        /// Gets or sets the parent folder.
        /// </summary>
        public Folder ParentFolder { get; set; }

        /// <summary>
        /// Gets the change tracker.
        /// </summary>
        public FolderChangeTracker ChangeTracker { get; }

        /// <summary>
        /// Gets the workssteps module.
        /// </summary>
        public LoginModule LoginModule { get; }

        /// <summary>
        /// Initializes  a new instance of the <see cref="Folder"/> class.
        /// </summary>
        /// <param name="currentXFolder">The lispro folder object.</param>
        public Folder(CscXFolder currentXFolder)
            : base(currentXFolder.Displayname)
        {
            // The tracker and the lists are created before XFolder is assigned, because the setter
            // calls ChangeTracker.
            ChangeTracker = new FolderChangeTracker(this);
            Documents = new List<Document>();
            Folders = new List<Folder>();
            XFolder = currentXFolder;
            // The root folder always gets the fixed Id "-1", whatever the base constructor
            // assigned.
            if (XFolder.IsRootFolder)
            {
                Id = "-1";
            }
        }

        /// <summary>
        /// Initializes  a new instance of the <see cref="Folder"/> class.
        /// </summary>
        /// <param name="loginModule">The workstep module.</param>
        /// <param name="moduleStep">The workstep step.</param>
        /// <param name="batch">The owning batch.</param>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="currentFolder">The lispro folder object.</param>
        /// <param name="parentFolder">The parent folder, or null if this is the root folder.</param>
        public Folder(LoginModule loginModule, int moduleStep, Batch batch, CscXFolder rootFolder, CscXFolder currentFolder, Folder parentFolder)
            : this(loginModule, moduleStep, batch, rootFolder, currentFolder, parentFolder, true)
        {
        }

        /// <summary>
        /// Initializes  a new instance of the <see cref="Folder"/> class.
        /// </summary>
        /// <param name="loginModule">The workstep module.</param>
        /// <param name="moduleStep">The workstep step.</param>
        /// <param name="batch">The owning batch.</param>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="currentFolder">The lispro folder object.</param>
        /// <param name="parentFolder">The parent folder, or null if this is the root folder.</param>
        /// <param name="includeChildrenFlag">If true, the subfolders and documents are also loaded.</param>
        public Folder(LoginModule loginModule, int moduleStep, Batch batch, CscXFolder rootFolder, CscXFolder currentFolder, Folder parentFolder, bool includeChildrenFlag)
            : this(currentFolder)
        {
            LoginModule = loginModule;
            ParentFolder = parentFolder;
            Project project = batch.Project;
            // The folder is registered with the batch before its fields and children load, so the
            // batch lists parents ahead of their subfolders.
            batch.AddFolder(this);           

            // Fields load before the children are built, because a derived field in a child is
            // looked up in this folder's Fields.
            LoadFieldsForModuleStep(loginModule, project, moduleStep);

            if (includeChildrenFlag)
            {
                // Documents are read from global indexes that start at NextGlobalDocIndex, so this
                // lookup goes through the root folder.
                LoadDocuments(loginModule, moduleStep, batch, rootFolder);                

                int count = XFolder.Folders.Count;
                for (int i = 0; i < count; i++)
                {
                    CscXFolder childXFolder = XFolder.Folders.get_ItemByIndex(i);
                    // Each child is built with its subtree included, so the whole hierarchy below
                    // this folder loads recursively.
                    Folders.Add(new Folder(loginModule, moduleStep, batch, rootFolder, childXFolder, this));
                }
            }
        }

        /// <summary>
        /// Prevents projection of the folder properties to fields, starting with this folder.
        /// </summary>
        public void SuspendChangeTracker()
        {
            // Suspension runs from this folder up to the root, so every ancestor stays quiet while
            // a nested field changes.
            for (Folder folder = this; folder != null; folder = folder.ParentFolder)
            {
                folder.ChangeTracker.SuspendEvents();
            }
        }

        /// <summary>
        /// Resumes projection of the folder properties to fields, starting with this folder.
        /// </summary>
        public void ResumeChangeTracker()
        {
            // This must pair with SuspendChangeTracker and walk the same chain from this folder to
            // the root.
            for (Folder folder = this; folder != null; folder = folder.ParentFolder)
            {
                folder.ChangeTracker.ResumeEvents();
            }
        }

        /// <summary>
        /// Clears the contents of this folder.
        /// </summary>
        public void Clear()
        {
            // Clearing XFolder also sets Level to -1 through the setter.
            XFolder = null;
            foreach (FieldData field in Fields)
            {
                field.Clear();
            }

            Fields.Clear();
            foreach (Document document in Documents)
            {
                document.Clear();
            }

            Documents.Clear();
            foreach (Folder subfolder in Folders)
            {
                subfolder.Clear();
            }

            Folders.Clear();
            // The tracker stays suspended after a clear, so a cleared folder raises no further
            // events.
            ChangeTracker.SuspendEvents();
        }

        /// <summary>
        /// Updates the folders fields.
        /// </summary>
        /// <param name="folderValidationInstance">The folder validation instance.</param>
        /// <param name="layoutInstance">The layout instance.</param>
        /// <returns>The list of changed field data.</returns>
        public List<FieldData> UpdateFields(int folderValidationInstance, int layoutInstance)
        {
            List<FieldData> changedFields = new List<FieldData>();
            foreach (FieldData folderField in Fields)
            {
                if (folderField.Dirty)
                {
                    folderField.LoadFieldData(LoginModule);
                    changedFields.Add(folderField);
                }
            }

            // Validity is recomputed for this folder and every ancestor, because a change here can
            // affect a parent's status.
            for (Folder curFolder = this; curFolder != null; curFolder = curFolder.ParentFolder)
            {
                // LoginModule is read from this folder, not from curFolder, so every ancestor is
                // judged by the same module. For any other module, Valid is left unchanged.
                switch (LoginModule)
                {
                    case LoginModule.Validation:
                        curFolder.Valid = curFolder.XFolder.get_ValidForInstance(folderValidationInstance, layoutInstance);
                        break;
                    case LoginModule.Verification:
                        curFolder.Valid = curFolder.XFolder.Verified;
                        break;
                }
            }

            return changedFields;
        }

        /// <summary>
        /// Finds a field by name.
        /// </summary>
        /// <param name="name">The name of the field contained in this folder.</param>
        /// <returns>The found field.</returns>
        /// <exception cref="ApplicationException">Thrown if no such field found.</exception>
        public FieldData FindField(string name)
        {
            foreach (FieldData folderField in Fields)
            {
                if (folderField.Name.Equals(name))
                {
                    return folderField;
                }
            }

            // An unknown name throws instead of returning null; FindDerivedField relies on that
            // exception to move on to the next parent.
            throw new ApplicationException(string.Format(Resources.Error_Message_CannotFindField, name));
        }

        /// <summary>
        /// Defines whether the indicated field is a derived field on this folder.
        /// </summary>
        /// <param name="field">The field data.</param>
        /// <returns>True if the field is derived, otherwise returns false.</returns>
        public bool IsFieldDerived(FieldData field)
        {
            // The argument is replaced by this folder's own field of the same name, so a field
            // passed in from another folder is judged here. This throws if no such field exists.
            field = FindField(field.Name);
            bool isFieldOnCurrentFolder = string.IsNullOrEmpty(field.Derived);           
            if (!isFieldOnCurrentFolder)
            {
                // Derived has the form "level:index". For example, "1:3" on a folder at level 2
                // means the field comes from level 1, so it counts as derived.
                isFieldOnCurrentFolder = (int.Parse(field.Derived.Split(':')[0]) == Level);
            }

            return !isFieldOnCurrentFolder;
        }

        /// <summary>
        /// Clones the folder.
        /// </summary>
        /// <param name="includeChildrenFlag">If set to <c>true</c> all the children folders are included as well.</param>
        /// <returns>Cloned folder.</returns>
        public Folder Clone(bool includeChildrenFlag)
        {
            // This is a shallow copy: the Fields list, ChangeTracker and ParentFolder are shared
            // with the original.
            Folder result = this.MemberwiseClone() as Folder;
            if (!includeChildrenFlag && result != null)
            {
                // Only the child lists are replaced, so a clone without children never changes the
                // original's lists.
                result.Documents = new List<Document>();
                result.Folders = new List<Folder>();
            }

            return result;
        }

        /// <summary>
        /// Gets the folder hierarchy.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>The list of folders starting with the root folder and ending with the given one.</returns>
        public static List<Folder> GetFolderHierarchy(Folder folder)
        {
            List<Folder> parents = new List<Folder>();
            for (Folder parent = folder; parent != null; parent = parent.ParentFolder)
            {
                parents.Add(parent);
            }

            // The list is built by walking from the folder up to the root, then reversed so that
            // it runs root first.
            parents.Reverse();
            return parents;
        }

        /// <summary>
        /// Fires the  OnFolderLoaded evens in the script on the folder.
        /// </summary>
        /// <param name="project">The channel's project object.</param>
        protected internal void FireFolderLoaded(Project project)
        {
            // When foldering is disabled, no folder layouts are used and no event fires.
            if (project.CscProject.FolderingEnabled)
            {
                FolderLayout layout = project.GetFolderLayoutByLevel(XFolder.Level);
                layout.FireScriptFolderLoaded((Galtarix.Cascade.Project.CscXFolder)XFolder);
            }
        }

        private void LoadDocuments(LoginModule loginModule, int moduleStep, Batch batch, CscXFolder rootFolder)
        {
            Project project = batch.Project;
            Documents.Clear();

            // import docs and assign them to this folder
            int docIndex = XFolder.NextGlobalDocIndex;
            int count = XFolder.DocInfos.Count;
            for (int i = 0; i < count; i++)
            {
                // Document is constructed before filtering, so even documents that get skipped are
                // created, and docIndex advances for every one of them.
                Document currentDocument = new Document(loginModule, moduleStep, batch, this, rootFolder.GetDocInfoByGlobalIndex(docIndex++));
                if (!IsShown(loginModule, project, currentDocument))
                {
                    continue;
                }

                // Only documents that pass the filter are added, both to this folder and to the
                // batch.
                Documents.Add(currentDocument);
                batch.AddDocument(currentDocument);
            }
        }

        /// <summary>
        /// Whether the module shows the document: Verification leaves out documents whose class the project
        /// lacks, Correction those without correction fields or class.
        /// </summary>
        internal static bool IsShown(LoginModule loginModule, Project project, Document currentDocument)
        {
            try
            {
                switch (loginModule)
                {
                    case LoginModule.Validation:
                        break;
                    case LoginModule.Verification:
                        // The result is discarded; the call only has to throw when the class
                        // is missing, which skips the document.
                        project.GetClassByName(currentDocument.DocClassName);
                        break;
                    case LoginModule.Correction:
                        if (currentDocument.CorrectionFieldCount == 0)
                        {
                            // In a correction report, documents with no correction fields or
                            // no class are left out.
                            return false;
                        }

                        if (string.IsNullOrEmpty(currentDocument.DocClassName))
                        {
                            return false;
                        }

                        project.GetClassByName(currentDocument.DocClassName);
                        break;
                    default:
                        // In any other module, no documents are added to the folder.
                        return false;
                }
            }
            catch (Exception)
            {
                // Document class or project not found
                return false;
            }

            return true;
        }

        private void LoadFieldsForModuleStep(LoginModule loginModule, Project project, int moduleStep)
        {
            CscProject cscProject = project.CscProject;
            // FolderValidationInstance is the number of layout instances. Fields load only once
            // moduleStep reaches it.
            int layoutInstanceCount = cscProject.FolderValidationInstance;
            switch (loginModule)
            {
                case LoginModule.Validation:
                    if (moduleStep >= layoutInstanceCount)
                    {
                        if (!cscProject.WebLoadedEventsOnClick)
                        {
                            // Fire FolderLoaded event (only in current instance)
                            FireFolderLoaded(project);
                        }

                        LoadFields(loginModule, project);
                    }

                    // For example, with 3 instances at step 3, validity is read for instance 2 and
                    // step 2. Below the threshold, Valid is still set even though no fields load.
                    Valid = XFolder.get_ValidForInstance(layoutInstanceCount - 1, moduleStep - 1);
                    break;
                case LoginModule.Verification:
                    if (!cscProject.WebLoadedEventsOnClick)
                    {
                        // Fire FolderLoaded event (only in current instance)
                        FireFolderLoaded(project);
                    }

                    LoadFields(loginModule, project);
                    Valid = XFolder.Verified;
                    break;
                default:
                    Valid = true;
                    break;
            }
        }

        private void LoadFields(LoginModule loginModule, Project project)
        {
            if (!project.CscProject.FolderingEnabled)
            {
                return;
            }

            // Fields are rebuilt only for field definitions found in this level's layout. Fields
            // with no definition are skipped.
            Fields.Clear();         
            FolderLayout layout = project.GetFolderLayoutByLevel(XFolder.Level);
            int count = XFolder.Fields.Count;
            for (int i = 0; i < count; ++i)
            {
                CscXFolderField field = XFolder.Fields.get_ItemByIndex(i);

                string fieldName = field.Name;
                FieldDef fieldDef = layout.FindFieldDefByName(fieldName);
                if (fieldDef != null)
                {
                    FieldData newField = null;

                    // If the field is derived, check if the field has been sucessfully derived.
                    Folder currentFolderParent = ParentFolder;
                    if (fieldDef.IsDerived)
                    {
                        // A derived field reuses the parent's FieldData instance, so edits show up
                        // in both folders.
                        newField = FindDerivedField(fieldName, ref currentFolderParent);
                    }

                    if (newField == null)
                    {
                        // Index is the field's position in Fields, which is the number used after
                        // the colon in Derived.
                        newField = new FieldData(loginModule, field, fieldDef.FieldStyle) { Index = Fields.Count };
                        if (loginModule == LoginModule.Verification)
                        {
                            newField.InitVerificationField(fieldDef as FieldDefVerification);
                        }
                    }

                    Fields.Add(newField);
                }
            }
        }

        private static FieldData FindDerivedField(string fieldName, ref Folder parentFolder)
        {
            FieldData newField = null;
            // The search climbs parent by parent until the field is found or the root has been
            // passed; if nothing is found, it returns null.
            while (newField == null && parentFolder != null)
            {
                try
                {
                    newField = parentFolder.FindField(fieldName);
                    if (newField.Derived.Equals(string.Empty))
                    {
                        // Doesn't help to check parent folder derived fields
                        // to which regular fields are derived
                        newField.Derived = string.Format("{0}:{1}", parentFolder.XFolder.Level, newField.Index);
                    }
                }
                catch (Exception)
                {
                    parentFolder = parentFolder.ParentFolder;
                }
            }

            return newField;
        }

        /// <summary>
        /// Fields derived from another level are replaced with a fresh lookup through the parents,
        /// then the same is done recursively for the subfolders.
        /// </summary>
        protected internal static void RelinkDerivedFields(Folder folder)
        {
            int j = folder.Fields.Count;
            for (int i = 0; i < j; i++)
            {
                FieldData field = folder.Fields[i];
                if (!string.IsNullOrEmpty(field.Derived) &&
                    (int.Parse(field.Derived.Split(new string[] { ":" }, StringSplitOptions.None)[0]) != folder.Level))
                {
                    // attempt to derive a field from a parent folder
                    Folder parentFolder = folder.ParentFolder;
                    FieldData newField = FindDerivedField(field.Name, ref parentFolder);
                    // If no parent has the field, this gets null and SetDirty throws.
                    folder.Fields[i] = newField;
                    newField.SetDirty();
                }
            }

            foreach (Folder subfolder in folder.Folders)
            {
                RelinkDerivedFields(subfolder);
            }
        }

        protected internal void SetDisplayName(Batch batch)
        {
            CscXFolder xFolder = XFolder;
            // The level is formatted with the invariant culture, so it matches the keys of the
            // templates dictionary.
            string levelStr = xFolder.Level.ToString(CultureInfo.InvariantCulture);

            string templateText = null;
            if (batch != null)
            {
                SortedList<string, string> templatesPerFolder = batch.DisplayTextTemplatesPerFolder;
                if (templatesPerFolder.ContainsKey(levelStr))
                {
                    templateText = templatesPerFolder[levelStr];
                }
            }

            string name = string.Empty;
            if (templateText != null)
            {
                name = HelperFunctions.GetDisplayTextForFolder(templateText, xFolder);
            }
            else if (xFolder.IsRootFolder)
            {
                // A root folder takes the batch Id as its name when a batch is given.
                name = (batch == null) ? xFolder.Displayname : batch.Id;
            }
            else if (batch != null)
            {
                CscFolderDef folderDef = batch.Project.CscProject.get_FolderByLevel(xFolder.Level);
                if (folderDef != null)
                {
                    name = folderDef.Name;
                }
                else
                {
                    name = string.IsNullOrEmpty(xFolder.Displayname) ? xFolder.Level.ToString(CultureInfo.InvariantCulture) : xFolder.Displayname;
                }
            }

            Name = name;
            // EncodedName is always derived from Name here, so the two stay in agreement.
            EncodedName = Utils.EncodeValue(name);
        }
    }
}
