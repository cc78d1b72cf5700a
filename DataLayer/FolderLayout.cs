namespace Galtarix.GALNEREL.DataLayer
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Backend;
    using Services;
    using Cascade.Extensions;
    using Cascade.Project;

    using Properties;

    /// <summary>
    /// Stores the folder layout.
    /// </summary>
    [DataContract]
    public class FolderLayout
    {
        /// <summary>
        /// The login module decides which panel, validation or verification, receives the script
        /// events.
        /// </summary>
        private readonly LoginModule _loginModule;

        /// <summary>
        /// Gets the name of the folder definition.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; private set; }
        
        /// <summary>
        /// Gets the layout field definitions.
        /// </summary>
        [DataMember(Name = "fieldDefs")]
        public List<FieldDef> FieldDefs { get; private set; }

        /// <summary>
        /// Gets the labels.
        /// </summary>
        [DataMember(Name = "labels")]
        public List<Label> Labels { get; private set; }

        /// <summary>
        /// Gets the minivewers.
        /// </summary>
        [DataMember(Name = "miniViewers")]
        public List<MiniViewer> MiniViewers { get; private set; }

        /// <summary>
        /// Gets the level of the channel folder.
        /// </summary>
        [DataMember(Name = "level")]
        public int Level { get; private set; }

        /// <summary>
        /// Gets the value indicating whether the folder supports validation status forcing.
        /// </summary>
        [DataMember(Name = "supportForceValid")]
        public bool SupportForceValid { get; private set; }

        /// <summary>
        /// Gets the group definitions.
        /// </summary>
        [DataMember(Name = "groups")]
        public List<Group> Groups { get; private set; }

        /// <summary>
        /// Gets the buttons.
        /// </summary>
        [DataMember(Name = "buttons")]
        public List<Button> Buttons { get; private set; }

        /// <summary>
        /// Gets the Cascade folder definition object.
        /// </summary>
        public CscFolderDef CscFolderDef { get; }

        /// <summary>
        /// Gets the Cascade validation view.
        /// </summary>
        public CscFolderValidationPanel CscValidationPanel { get; }

        /// <summary>
        /// Gets a value indicating whether the layout has the local validation view.
        /// </summary>
        private bool IsLocalValidationPanel { get; }

        /// <summary>
        /// Gets the Cascade verification view.
        /// </summary>
        public CscFolderVerificationPanel CscVerificationPanel { get; }

        /// <summary>
        /// Gets or sets a value indicating whether events should be re-run on reevaluation of the same page.
        /// </summary>
        [DataMember(Name = "runLoadedEventOnClick")]
        public bool RunLoadedEventOnClick { get; set; }

        /// <summary>
        /// Initializes a new instance of the FolderLayout class.
        /// </summary>
        /// <param name="loginModule">The workstep module.</param>
        /// <param name="project">The baching project.</param>
        /// <param name="cscFolderDef">The folder definition object.</param>
        /// <param name="parentFolderLayout">The parent folder layout object, or null if there is no parent.</param>
        public FolderLayout(LoginModule loginModule, Project project, CscFolderDef cscFolderDef, FolderLayout parentFolderLayout)
        {
            _loginModule = loginModule;
            CscFolderDef = cscFolderDef;

            // A local validation panel on this definition wins. Otherwise a parent's local panel
            // is inherited, and failing that the definition's own panel is used.
            if (cscFolderDef.LocalFolderValidationPanel != null)
            {
                CscValidationPanel = cscFolderDef.LocalFolderValidationPanel;
                IsLocalValidationPanel = true;
            }
            else
            {
                if ((parentFolderLayout != null) && parentFolderLayout.IsLocalValidationPanel) 
                {
                    CscValidationPanel = parentFolderLayout.CscValidationPanel;
                    // The inherited panel is marked local, so it carries on down to deeper levels
                    // as well.
                    IsLocalValidationPanel = true;
                }
                else
                {
                    CscValidationPanel = cscFolderDef.FolderValidationPanel;
                    IsLocalValidationPanel = false;
                }
            }

            Name = cscFolderDef.Name;
            Level = cscFolderDef.Level;
            // This constructor is the validation layout. It assumes CscValidationPanel is not
            // null.
            SupportForceValid = CscValidationPanel.SupportForceValid;

            FieldDefs = Group.LoadFields(project, CscValidationPanel.ValidationFields, cscFolderDef.FolderFields);
            Labels = Group.LoadLabels(CscValidationPanel.ValidationLabels, CscValidationPanel.ValidationFieldLabels);
            MiniViewers = new List<MiniViewer>();
            Buttons = Group.LoadButtons(project.CscProject, null, CscValidationPanel.ValidationButtons);
            RunLoadedEventOnClick = project.CscProject.FolderingEnabled && project.CscProject.WebLoadedEventsOnClick;

            Groups = new List<Group>();
            int count = CscValidationPanel.ValidationGroups.Count;
            for (int i = 0; i < count; i++)
            {
                Group newGroup = new Group(project, CscValidationPanel.ValidationGroups.get_ItemByIndex(i), cscFolderDef);
                Groups.Add(newGroup);
            }

            // Combo items are set up before Groups.Sort, which runs on groups whose fields are
            // already complete.
            InitializeScriptedComboFieldDefs();
            Groups.Sort();
            // An empty list of buttons is passed, so layout buttons have no effect on the group
            // collapse shift.
            LayoutTab.CalculateGroupCollapseShift(Groups, Labels, FieldDefs, new List<Button>(), MiniViewers); 
        }

        /// <summary>
        /// Initializes a new instance of the FolderLayout class.
        /// </summary>
        /// <param name="loginModule">The workstep module.</param>
        /// <param name="cscPanel">The verification panel.</param>
        /// <param name="cscFolderDef">The folder definition object.</param>
        /// <param name="cscProject">The Cascade project object.</param>
        public FolderLayout(LoginModule loginModule, CscFolderVerificationPanel cscPanel, CscFolderDef cscFolderDef, CscProject cscProject)
        {
            _loginModule = loginModule;
            CscFolderDef = cscFolderDef;
            CscVerificationPanel = cscPanel;
            // The verification panel is activated on the definition before its fields are read.
            CscFolderDef.ActivateVerificationPanel();
            Name = cscFolderDef.Name;
            Level = cscFolderDef.Level;

            FieldDefs = LayoutTab.LoadVerificationFields(cscPanel.Fields, cscFolderDef.FolderFields);
            Labels = LayoutTab.LoadVerificationLabels(cscPanel.Labels);
            MiniViewers = new List<MiniViewer>();
            Buttons = new List<Button>();

            Groups = new List<Group>();
            RunLoadedEventOnClick = cscProject.FolderingEnabled && cscProject.WebLoadedEventsOnClick;
        }

        private void InitializeScriptedComboFieldDefs()
        {
            foreach (FieldDef fieldDef in FieldDefs)
            {
                // The cast gives null for fields that are not combo boxes; the loader receives
                // that null.
                ComboBoxLoader.InitializeFolderComboItemsFromScript(fieldDef as FieldComboBox, this);
            }

            foreach (Group group in Groups)
            {
                foreach (FieldDef fieldDef in group.Fields)
                {
                    ComboBoxLoader.InitializeFolderComboItemsFromScript(fieldDef as FieldComboBox, this);
                }
            }
        }

        /// <summary>
        /// Finds a folder field by its name.
        /// </summary>
        /// <param name="name">The field name.</param>
        /// <returns>The folder field definition.</returns>
        public FieldDef FindFieldDefByName(string name)
        {
            // Top-level definitions are searched before grouped ones, so if names repeat, the
            // top-level one wins. Returns null when nothing matches.
            foreach (FieldDef fieldDef in FieldDefs)
            {
                if (fieldDef.Name.Equals(name))
                {
                    return fieldDef;
                }
            }

            foreach (Group group in Groups)
            {
                foreach (FieldDef fieldDef in group.Fields)
                {
                    if (fieldDef.Name.Equals(name))
                    {
                        return fieldDef;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a folder button by its name.
        /// </summary>
        /// <param name="name">The button name.</param>
        /// <returns>The folder button definition.</returns>
        public Button FindButtonByName(string name)
        {
            foreach (Button button in Buttons)
            {
                if (button.Name.Equals(name))
                {
                    return button;
                }
            }

            foreach (Group group in Groups)
            {
                foreach (Button button in group.Buttons)
                {
                    if (button.Name.Equals(name))
                    {
                        return button;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Confirms the given field and propagates the change of status to the parent folders in a recursive manner until the root folder is reached.
        /// </summary>
        /// <param name="folder">The folder being affected.</param>
        /// <param name="fieldNameToConfirm">Name of field to validate/verify.</param>
        /// <param name="forceToValid">Force the field to set the validation status.</param>
        public void ConfirmField(Folder folder, string fieldNameToConfirm, bool forceToValid)
        {
            CscXFolder lispFolder = (CscXFolder)folder.XFolder;
            CscXFolderField lispField = lispFolder.Fields.get_ItemByName(fieldNameToConfirm);
            int fieldIndex = lispField.Index;
            if (forceToValid)
            {
                string message = Resources.ForcedValidField_Message;
                CscFolderDef.ForceFieldToBeValidWithDescription(lispFolder, fieldIndex, message);
            }
            else
            {
                CscFolderDef.FieldConfirmed(lispFolder, fieldIndex);
            }

            // Fire FieldAfterConfirmed
            if (!forceToValid)
            {
                FireScriptAfterFieldConfirmed(lispFolder, lispField);
            }
        }

        /// <summary>
        /// Validates the folder and gets the list of changes.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="layoutInstance">The layout instance.</param>
        /// <returns>The list of changes.</returns>
        public static List<FolderModified> ValidateFields(Batch batch, Folder folder, int layoutInstance)
        {
            var folderLispro = batch.XFolder;
            // The bottom-up validation runs while folder access on the batch is denied.
            folderLispro.ExecuteWithFolderAccessDenied(() =>
            {
                batch.Project.CscProject.ValidateFolderBottomUp(folder.XFolder);
            });

            return GetFolderModifications(batch, folder, layoutInstance);
        }

        /// <summary>
        /// Synchronizes the verification fields and verifies the folder fields. Then the folder is verified.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="doc">The document.</param>
        /// <param name="changedFields">The list of changed fields.</param>
        /// <param name="layoutInstance">The layout instance.</param>
        /// <param name="fireScriptEvents">Force re-evaluation of fields and fire the script events.</param>
        /// <returns>The list of changes.</returns>
        public static List<FolderModified> SynchAndVerifyFields(Batch batch, Folder folder, Document doc, List<FieldData> changedFields, int layoutInstance, bool fireScriptEvents)
        {
            // Synchronize all the edited verification panel fields.
            if (batch.Project.CscProject.FolderingEnabled)
            {
                FolderLayout folderLayout = batch.Project.GetFolderLayoutByLevel(folder.XFolder.Level);
                SynchronizeVerificationFields(folder, folderLayout, doc, changedFields);
                VerifyFields(folder, folderLayout, changedFields, fireScriptEvents);
            }

            // Verify the folder if there is no document or the document is verified
            if ((doc == null) || doc.XDoc.Verified)
            {
                Mailroom.Common.modMain.VerifyFolderBottomUp(batch.Project.CscProject, folder.XFolder);
            }

            return GetFolderModifications(batch, folder, layoutInstance);
        }

        /// <summary>
        /// Synchronizes the verification fields.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="folderLayout">The folder layout.</param>
        /// <param name="doc">The document.</param>
        /// <param name="changedFields">The list of changed fields.</param>
        private static void SynchronizeVerificationFields(Folder folder, FolderLayout folderLayout, Document doc, IEnumerable<FieldData> changedFields)
        {
            try
            {
                // The change tracker is suspended up the parent chain, and the finally block
                // resumes it even if a lookup throws.
                folder.SuspendChangeTracker();
                foreach (var field in changedFields)
                {
                    if (field.IsFolder)
                    {
                        // Folder fields that do not exist here make FindField throw, which ends
                        // the loop.
                        var fieldData = folder.FindField(field.Name);
                        var fieldDef = folderLayout.FindFieldDefByName(field.Name) as FieldDefVerification;
                        fieldData.UpdateVerificationField(field, fieldDef, doc, folder);
                    }
                }
            }
            finally
            {
                folder.ResumeChangeTracker();
            }
        }

        private static void VerifyFields(Folder folder, FolderLayout folderLayout, List<FieldData> changedFields, bool fireScriptEvents)
        {
            var cscFolder = folder.XFolder as CscXFolder;
            foreach (var changedField in changedFields)
            {
                if (changedField.IsFolder)
                {
                    // Find the corresponding folder field
                    var folderField = folder.FindField(changedField.Name);
                    var folderFieldDef = folderLayout.FindFieldDefByName(changedField.Name) as FieldDefVerification;
                    var cscFolderField = folderField.XFolderField as CscXFolderField;
                    // Verify the field if it needs to be verified
                    if ((cscFolderField != null) && folderField.NeedToVerify(changedField, folderFieldDef))
                    {
                        folderLayout.CscFolderDef.FieldVerified(cscFolder, cscFolderField.Index);
                        if (fireScriptEvents)
                        {
                            // Make the script OnFieldConfirmed event fire...
                            folderLayout.FireScriptAfterFieldConfirmed(cscFolder, cscFolderField);
                        }
                    }
                }
            }
        }

        internal static List<FolderModified> GetFolderModifications(Batch batch, Folder folder, int layoutInstance)
        {
            // The instance index is zero-based: the count minus one.
            int folderValidationInstance = batch.Project.CscProject.FolderValidationInstance - 1;

            // Supply the folder and all its parents with status information
            var folders = Folder.GetFolderHierarchy(folder);

            var listFolders = new List<FolderModified>();
            foreach (Folder f in folders)
            {
                // Fields are updated and names are refreshed in order from the root down to the
                // given folder, and one entry is returned per level.
                List<FieldData> changedFields = f.UpdateFields(folderValidationInstance, layoutInstance);
                f.SetDisplayName(batch);
                FolderModified folderModified = new FolderModified(f.Id, f.Name, f.Valid, changedFields);
                listFolders.Add(folderModified);
            }

            return listFolders;
        }

        /// <summary>
        /// Calls the script, that is fired on a verification folder loaded/selected.
        /// </summary>
        /// <param name="xfolder">The lispro folder object.</param>
        public void FireScriptFolderLoaded(CscXFolder xfolder)
        {
            // Validation and verification are the only modules that fire; any other login module
            // does nothing.
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationPanel.ScriptFireFolderLoaded(xfolder);
                return;
            }

            if (_loginModule == LoginModule.Verification)
            {
                CscVerificationPanel.ScriptFireFolderLoaded(xfolder);
            }
        }

        /// <summary>
        /// Calls the script, that is fired on a combobox source initialization.
        /// </summary>
        /// <param name="comboFieldName">The name of the field, which is initialized.</param>
        /// <returns>Initializer words class definition.</returns>
        public string FireScriptInitializeComboBox(string comboFieldName)
        {
            // Outside validation, the empty string comes back unchanged.
            string wordDataStr = string.Empty;
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationPanel.ScriptFireInitializeComboBox(comboFieldName, ref wordDataStr);
            }

            return wordDataStr;
        }

        /// <summary>
        /// Calls the script, that is fired before the combobox drops down.
        /// </summary>
        /// <param name="comboFieldName">The name of the field, which is dropping down.</param>
        /// <param name="xfolder">The folder.</param>
        /// <returns>Initializer words class definition.</returns>
        public string FireScriptBeforeComboBoxDropDown(string comboFieldName, CscXFolder xfolder)
        {
            string wordDataStr = string.Empty;
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationPanel.ScriptFireBeforeComboBoxDropDown(comboFieldName, xfolder, ref wordDataStr);
            }

            return wordDataStr;
        }

        /// <summary>
        /// Calls the script, that is fired on button clicked.
        /// </summary>
        /// <param name="xfolder">The lispro folder.</param>
        /// <param name="buttonName">The name of the button.</param>
        public void FireScriptButtonClicked(CscXFolder xfolder, string buttonName)
        {
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationPanel.ScriptFireButtonClicked(buttonName, xfolder);
            }
        }

        /// <summary>
        /// Calls the script, that is fired after a field is confirmed.
        /// </summary>
        /// <param name="xfolder">The lispro folder.</param>
        /// <param name="xfield">The confirmed field.</param>
        public void FireScriptAfterFieldConfirmed(CscXFolder xfolder, CscXFolderField xfield)
        {
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationPanel.ScriptFireAfterFieldConfirmed(xfolder, xfield);
                return;
            }

            if (_loginModule == LoginModule.Verification)
            {
                CscVerificationPanel.ScriptFireAfterFieldConfirmed(xfolder, xfield);
            }
        }
    }
}
