/*
 * Holds a serializable snapshot of a form's or folder panel's layout components, flattened into
 * one list per kind, and tracks which of them changed. Each constructor walks a project form or
 * panel once and appends an entry per label, field, table, button, viewer, tab and group, going
 * from tabs into their groups. The Find methods look up entries by name or tab index so callers
 * can edit them, which marks them Dirty. GetModifiedComponents then returns clones of the dirty
 * entries and clears their flags, so each change is reported once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Lists are flat: a field inside a group lands in the same Fields list as a top-level field,
    /// and because lookups return the first match, only the earliest entry with a given name can be
    /// found.
    /// </summary>
    [DataContract]
    public class ScriptLayout
    {
        [DataMember(Name = "docViewer")]
        public ScriptDocumentViewer DocViewer { get; private set; }

        [DataMember(Name = "tabs")]
        public List<ScriptTab> Tabs { get; private set; }

        [DataMember(Name = "groups")]
        public List<ScriptGroup> Groups { get; private set; }

        [DataMember(Name = "labels")]
        public List<ScriptLabel> Labels { get; private set; }

        [DataMember(Name = "fields")]
        public List<ScriptField> Fields { get; private set; }

        [DataMember(Name = "tables")]
        public List<ScriptTable> Tables { get; private set; }

        [DataMember(Name = "buttons")]
        public List<ScriptButton> Buttons { get; private set; }

        [DataMember(Name = "miniViewers")]
        public List<ScriptMiniViewer> MiniViewers { get; private set; }

        /// <summary>
        /// Creates every list and the document viewer up front so the Add and Find methods and
        /// GetModifiedComponents never meet a null collection on a layout built by the constructors
        /// below.
        /// </summary>
        public ScriptLayout()
        {
            DocViewer = new ScriptDocumentViewer();
            Tabs = new List<ScriptTab>();
            Groups = new List<ScriptGroup>();
            Labels = new List<ScriptLabel>();
            Fields = new List<ScriptField>();
            Tables = new List<ScriptTable>();
            Buttons = new List<ScriptButton>();
            MiniViewers = new List<ScriptMiniViewer>();
        }

        /// <summary>
        /// Zoom settings go to DocViewer, then tabs are walked in index order and each adds its own
        /// entry, its direct labels, field labels, fields, tables, buttons and viewers, and finally
        /// its groups with their contents.
        /// </summary>
        public ScriptLayout(CscValidationForm validationForm, double zoomValue, CscZoomMode zoomMode) : this()
        {
            DocViewer.ZoomValue = zoomValue;
            DocViewer.ZoomMode = zoomMode;

            for (var i = 0; i < validationForm.ValidationTabs.Count; i++) // for each tab
            {
                var tab = validationForm.ValidationTabs[i];
                Tabs.Add(new ScriptTab(tab));
                AddLabels(tab.ValidationLabels);
                AddFieldLabels(tab.ValidationFieldLabels);
                AddFields(tab.ValidationFields);
                AddTableFields(tab.ValidationTables);
                AddButtons(tab.ValidationButtons);
                AddMiniViewers(tab.ValidationViewers);
                AddGroups(tab.ValidationGroups);
            }
        }

        /// <summary>
        /// A folder panel adds no tabs or tables, and mini viewers can appear only through its
        /// groups.
        /// </summary>
        public ScriptLayout(CscFolderValidationPanel validationFolderPanel) : this()
        {
            AddLabels(validationFolderPanel.ValidationLabels);
            AddFieldLabels(validationFolderPanel.ValidationFieldLabels);
            AddFields(validationFolderPanel.ValidationFields);
            AddButtons(validationFolderPanel.ValidationButtons);
            AddGroups(validationFolderPanel.ValidationGroups);
        }

        /// <summary>
        /// Verification forms contribute only labels and fields, paired by position, plus the
        /// viewer zoom.
        /// </summary>
        public ScriptLayout(CscVerificationForm verificationForm, double zoomValue, CscZoomMode zoomMode) : this()
        {
            DocViewer.ZoomValue = zoomValue;
            DocViewer.ZoomMode = zoomMode;
            AddLabels(verificationForm.Labels, verificationForm.Fields);
            AddFields(verificationForm.Fields);
        }

        public ScriptLayout(CscFolderVerificationPanel verificationFolderPanel) : this()
        {
            AddLabels(verificationFolderPanel.Labels, verificationFolderPanel.Fields);
            AddFields(verificationFolderPanel.Fields);
        }

        /// <summary>
        /// Each group entry is added before its contents, and a tab's groups come after the tab's
        /// direct contents, so list order follows the nesting.
        /// </summary>
        private void AddGroups(CscValidationGroups cscValidationGroups)
        {
            for (var i = 0; i < cscValidationGroups.Count; i++) // for each group
            {
                var group = cscValidationGroups[i];
                Groups.Add(new ScriptGroup(group));
                AddLabels(group.ValidationLabels);
                AddFieldLabels(group.ValidationFieldLabels);
                AddFields(group.ValidationFields);
                AddButtons(group.ValidationButtons);
                AddMiniViewers(group.ValidationViewers);
            }
        }

        private void AddButtons(CscValidationButtons cscValidationButtons)
        {
            for (var i = 0; i < cscValidationButtons.Count; i++) // for each button
            {
                var button = new ScriptButton(cscValidationButtons[i]);
                Buttons.Add(button);
            }
        }

        private void AddFields(CscValidationFields cscValidationFields)
        {
            for (var i = 0; i < cscValidationFields.Count; i++) // for each field
            {
                var field = new ScriptField(cscValidationFields[i]);
                Fields.Add(field);
            }
        }

        private void AddFields(CscVerificationFields cscVerificationFields)
        {
            for (var i = 0; i < cscVerificationFields.Count; i++) // for each field
            {
                var field = new ScriptField(cscVerificationFields[i]);
                Fields.Add(field);
            }
        }

        private void AddTableFields(CscValidationTables cscValidationTables)
        {
            for (var i = 0; i < cscValidationTables.Count; i++) // for each table
            {
                var tableField = new ScriptTable(cscValidationTables[i]);
                Tables.Add(tableField);
            }
        }

        private void AddLabels(CscValidationLabels cscValidationLabels)
        {
            for (var i = 0; i < cscValidationLabels.Count; i++) // for each label
            {
                var label = new ScriptLabel(cscValidationLabels[i]);
                Labels.Add(label);
            }
        }

        /// <summary>
        /// Pairs labels and fields by index, giving the i-th label the i-th field's name, so it
        /// relies on both collections being in matching order and on there being at least as many
        /// fields as labels.
        /// </summary>
        private void AddLabels(CscVerificationLabels cscVerificationLabels, CscVerificationFields cscVerificationFields)
        {
            for (var i = 0; i < cscVerificationLabels.Count; i++) // for each label
            {
                var label = new ScriptLabel(cscVerificationLabels[i], cscVerificationFields[i].FieldName);
                Labels.Add(label);
            }
        }

        private void AddFieldLabels(CscValidationFieldLabels cscValidationFieldLabels)
        {
            for (var i = 0; i < cscValidationFieldLabels.Count; i++) // for each label
            {
                var label = new ScriptLabel(cscValidationFieldLabels[i]);
                Labels.Add(label);
            }
        }

        private void AddMiniViewers(CscValidationViewers cscValidationViewers)
        {
            for (var i = 0; i < cscValidationViewers.Count; i++) // for each viewer
            {
                var miniViewer = new ScriptMiniViewer(cscValidationViewers[i]);
                MiniViewers.Add(miniViewer);
            }
        }

        /// <summary>
        /// List.Find returns the first entry whose Name equals name under ordinal, case-sensitive
        /// comparison, or null when none matches.
        /// </summary>
        private T FindComponent<T>(List<T> componentList, string name) where T : ScriptBaseComponent
        {
            return componentList.Find(f => f.Name.Equals(name));
        }

        /// <summary>
        /// Matches on TabIndex, the tab's position on the validation form taken at construction,
        /// not on the tab text.
        /// </summary>
        public ScriptTab FindTab(int tabIndex)
        {
            return Tabs.Find(f => f.TabIndex == tabIndex);
        }

        public ScriptGroup FindGroup(string groupName)
        {
            return FindComponent(Groups, groupName);
        }

        public ScriptLabel FindLabel(string labelName, bool fieldLabel)
        {
            // Name alone is not enough: fieldLabel true selects only labels that carry a
            // FieldName, false only those without one, so a label and a field label sharing a name
            // stay distinct.
            return Labels.Find(f => f.Name.Equals(labelName) && (f.FieldName != null) == fieldLabel);
        }

        public ScriptField FindField(string fieldName)
        {
            return FindComponent(Fields, fieldName);
        }

        public ScriptTable FindTable(string tableName)
        {
            return FindComponent(Tables, tableName);
        }

        public ScriptButton FindButton(string buttonName)
        {
            return FindComponent(Buttons, buttonName);
        }

        public ScriptMiniViewer FindMiniViewer(string miniviewerName)
        {
            return FindComponent(MiniViewers, miniviewerName);
        }

        public void ResetDocViewer()
        {
            DocViewer.SetToDefault();
        }

        /// <summary>
        /// Clears only the row selections through SetToDefault; Dirty flags are left unchanged.
        /// </summary>
        public void ResetTables()
        {
            foreach (var table in Tables)
            {
                table.SetToDefault();
            }
        }

        /// <summary>
        /// The result lists DocViewer first, then tabs, groups, labels, fields, tables, buttons and
        /// mini viewers. Each entry is cloned before its flag is cleared, so the snapshot keeps
        /// values such as a mini viewer's Refresh even though ResetDirty clears them on the live
        /// object. A second call with no edits in between returns an empty list.
        /// </summary>
        public List<ScriptBaseComponent> GetModifiedComponents()
        {
            var modifiedComponents = new List<ScriptBaseComponent>();

            if (DocViewer.Dirty)
            {
                modifiedComponents.Add(DocViewer.Clone());
                DocViewer.ResetDirty();
            }

            addModifiedComponents(Tabs, modifiedComponents);
            addModifiedComponents(Groups, modifiedComponents);
            addModifiedComponents(Labels, modifiedComponents);
            addModifiedComponents(Fields, modifiedComponents);
            addModifiedComponents(Tables, modifiedComponents);
            addModifiedComponents(Buttons, modifiedComponents);
            addModifiedComponents(MiniViewers, modifiedComponents);
            return modifiedComponents;
        }

        /// <summary>
        /// Clears dirty state the same way GetModifiedComponents does, but discards the pending
        /// changes instead of returning them.
        /// </summary>
        public void ResetModifiedComponents()
        {
            if (DocViewer.Dirty)
            {
                DocViewer.ResetDirty();
            }

            Tabs.FindAll(f => f.Dirty).ForEach(f => f.ResetDirty());
            Groups.FindAll(f => f.Dirty).ForEach(f => f.ResetDirty());
            Labels.FindAll(f => f.Dirty).ForEach(f => f.ResetDirty());
            Fields.FindAll(f => f.Dirty).ForEach(f => f.ResetDirty());
            Tables.FindAll(f => f.Dirty).ForEach(f => f.ResetDirty());
            Buttons.FindAll(f => f.Dirty).ForEach(f => f.ResetDirty());
            MiniViewers.FindAll(f => f.Dirty).ForEach(f => f.ResetDirty());
        }

        /// <summary>
        /// FindAll builds a separate list first, so calling ResetDirty on each entry does not
        /// disturb the iteration over allComponents.
        /// </summary>
        private void addModifiedComponents<T>(List<T> allComponents, List<ScriptBaseComponent> modifiedComponents) where T : ScriptBaseComponent
        {
            allComponents.FindAll(f => f.Dirty).ForEach(f =>
            {
                modifiedComponents.Add(f.Clone());
                f.ResetDirty();
            });
        }
    }
}
