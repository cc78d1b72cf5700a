// Stand-in for the capture engine's script hosts (Galtarix.Cascade.Project validation/verification forms and folder panels): no project script runs; each ScriptFire* call raises a plain .NET event, so a .NET handler can play the script.
using System;
using System.Reflection;

namespace Galtarix.Cascade.Project
{
    /// <summary>
    /// Common base of the four script hosts. A project script changes the form layout through these events;
    /// each is named like the ScriptChangeTrackerBase handler without its "Script" prefix.
    /// </summary>
    public abstract partial class CscScriptHost
    {
#pragma warning disable CS0067 // raised through Raise by name
        public event Action<int> TabActivate;
        public event RefAction<int, bool> TabGetActive;
        public event RefAction<int, bool> TabGetEnabled;
        public event RefAction<int, string> TabGetText;
        public event RefAction<int, bool> TabGetVisible;
        public event Action<int, bool> TabSetEnabled;
        public event Action<int, string> TabSetText;
        public event Action<int, bool> TabSetVisible;
        public event RefAction<string, bool> GroupGetEnabled;
        public event RefAction<string, bool> GroupGetExpanded;
        public event RefAction<string, string> GroupGetText;
        public event RefAction<string, bool> GroupGetVisible;
        public event Action<string, bool> GroupSetEnabled;
        public event Action<string> GroupExpand;
        public event Action<string> GroupCollapse;
        public event Action<string, string> GroupSetText;
        public event Action<string, bool> GroupSetVisible;
        public event RefAction<string, bool> LabelGetEnabled;
        public event RefAction<string, string> LabelGetText;
        public event RefAction<string, bool> LabelGetVisible;
        public event Action<string, bool> LabelSetEnabled;
        public event Action<string, string> LabelSetText;
        public event Action<string, bool> LabelSetVisible;
        public event Action<string, int, int, int> LabelSetForeColor;
        public event Action<string> LabelResetForeColor;
        public event RefAction<string, bool> FieldLabelGetEnabled;
        public event RefAction<string, string> FieldLabelGetText;
        public event RefAction<string, bool> FieldLabelGetVisible;
        public event Action<string, bool> FieldLabelSetEnabled;
        public event Action<string, string> FieldLabelSetText;
        public event Action<string, bool> FieldLabelSetVisible;
        public event Action<string, int, int, int> FieldLabelSetForeColor;
        public event Action<string> FieldLabelResetForeColor;
        public event RefAction<string, bool> FieldGetEnabled;
        public event RefAction<string, bool> FieldGetVisible;
        public event Action<string, bool> FieldSetEnabled;
        public event Action<string, bool> FieldSetVisible;
        public event RefAction<string, bool> TableGetEnabled;
        public event RefAction<string, string> TableGetText;
        public event RefAction<string, bool> TableGetVisible;
        public event Action<string, bool> TableSetEnabled;
        public event Action<string, string> TableSetText;
        public event Action<string, bool> TableSetVisible;
        public event RefAction<string, int, int> TableRowGetCellCount;
        public event RefAction<string, bool, int> TableRowGetCount;
        public event RefAction<string, int, bool> TableRowGetSelected;
        public event RefAction<string, int, int> TableRowMapSelectedIndexToGlobalIndex;
        public event RefAction<string, bool> MiniViewerGetEnabled;
        public event RefAction<string, bool> MiniViewerGetVisible;
        public event Action<string> MiniViewerRefresh;
        public event Action<string, bool> MiniViewerSetEnabled;
        public event Action<string, bool> MiniViewerSetVisible;
        public event RefAction<string, bool> ButtonGetEnabled;
        public event RefAction<string, string> ButtonGetText;
        public event RefAction<string, bool> ButtonGetVisible;
        public event Action<string, bool> ButtonSetEnabled;
        public event Action<string, string> ButtonSetText;
        public event Action<string, bool> ButtonSetVisible;
        public event RefAction<int> FormGetActiveTabIndex;
        public event RefAction<string> FormGetClassName;
        public event RefAction<string> PanelGetFolderClassName;
        public event Action<int> DocViewerDisplayPage;
        public event RefAction<int> DocViewerGetActivePageIndex;
        public event RefAction<int> DocViewerGetXOffSet;
        public event RefAction<int> DocViewerGetYOffSet;
        public event RefAction<int> DocViewerGetZoomMode;
        public event RefAction<double> DocViewerGetZoomValue;
        public event Action<int> DocViewerSetZoomMode;
        public event Action<double> DocViewerSetZoomValue;
        public event Action DocViewerZoomIn;
        public event Action DocViewerZoomOut;
        public event Action<int, int, int, int> DocViewerZoomToRectangle;
        public event RefRefAction<string, int, int> TableCellGetActiveInfo;
        public event RefAction<string, int> TableGetActiveRowIndex;
        public event RefAction<string, bool> FieldGetAutoComplete;
        public event RefAction<string, bool> FieldGetAutoCompleteIgnoreCase;
        public event RefAction<string, string> FieldGetLabelText;
#pragma warning restore CS0067

        /// <summary>
        /// Lets a .NET handler that plays a project script call the form API: raises the named layout event.
        /// Values of ref parameters come back in <paramref name="args"/>.
        /// </summary>
        public void Raise(string eventName, params object[] args)
        {
            var field = typeof(CscScriptHost).GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new ArgumentException($"No script event '{eventName}'.", nameof(eventName));
            ((Delegate)field.GetValue(this))?.DynamicInvoke(args);
        }
    }

    public partial class CscValidationForm : CscScriptHost
    {
        public event Action<CscXDocument> DocumentLoaded;
        public event RefAction<string, string> InitializeComboBox;
        public event RefAction<string, CscXDocument, string> BeforeComboBoxDropDown;
        public event RefAction<string, int, string> InitializeTableComboBox;
        public event RefAction<CscXDocument, CscXDocField, int, int, string> BeforeTableCellComboBoxDropDown;
        public event Action<CscXDocument, CscXDocField, int> AfterTableRowAdded;
        public event Action<CscXDocument, CscXDocField, int> BeforeTableRowDeleted;
        public event Action<CscXDocument, CscXDocField, int, int> AfterTableCellConfirmed;
        public event Action<CscXDocument, CscXDocField> AfterFieldConfirmed;
        public event Action<string, CscXDocument> ButtonClicked;
        public event Action<string, CscXDocument> ButtonDialogClosed;
        /// <summary>A script changed the document's extraction class.</summary>
        public event Action OnDocumentReclassified;

        public void ScriptFireDocumentLoaded(CscXDocument doc) => DocumentLoaded?.Invoke(doc);

        public void ScriptFireInitializeComboBox(string fieldName, ref string items) => InitializeComboBox?.Invoke(fieldName, ref items);

        public void ScriptFireBeforeComboBoxDropDown(string fieldName, CscXDocument doc, ref string items) =>
            BeforeComboBoxDropDown?.Invoke(fieldName, doc, ref items);

        public void ScriptFireInitializeTableComboBox(string tableName, int column, ref string items) =>
            InitializeTableComboBox?.Invoke(tableName, column, ref items);

        public void ScriptFireBeforeTableCellComboBoxDropDown(CscXDocument doc, CscXDocField field, int row, int column, ref string items) =>
            BeforeTableCellComboBoxDropDown?.Invoke(doc, field, row, column, ref items);

        public void ScriptFireAfterTableRowAdded(CscXDocument doc, CscXDocField field, int row) => AfterTableRowAdded?.Invoke(doc, field, row);

        public void ScriptFireBeforeTableRowDeleted(CscXDocument doc, CscXDocField field, int row) => BeforeTableRowDeleted?.Invoke(doc, field, row);

        public void ScriptFireAfterTableCellConfirmed(CscXDocument doc, CscXDocField field, int row, int column) =>
            AfterTableCellConfirmed?.Invoke(doc, field, row, column);

        public void ScriptFireAfterFieldConfirmed(CscXDocument doc, CscXDocField field) => AfterFieldConfirmed?.Invoke(doc, field);

        public void ScriptFireButtonClicked(string buttonName, CscXDocument doc) => ButtonClicked?.Invoke(buttonName, doc);

        public void ScriptFireButtonDialogClosed(string buttonName, CscXDocument doc) => ButtonDialogClosed?.Invoke(buttonName, doc);

        /// <summary>Called by a script handler after it changed the document's extraction class.</summary>
        public void ScriptFireDocumentReclassified() => OnDocumentReclassified?.Invoke();
    }

    public partial class CscVerificationForm : CscScriptHost
    {
        public event Action<CscXDocument> DocumentLoaded;
        public event Action<CscXDocument, CscXDocField> AfterFieldConfirmed;

        public void ScriptFireDocumentLoaded(CscXDocument doc) => DocumentLoaded?.Invoke(doc);

        public void ScriptFireAfterFieldConfirmed(CscXDocument doc, CscXDocField field) => AfterFieldConfirmed?.Invoke(doc, field);
    }

    public partial class CscFolderValidationPanel : CscScriptHost
    {
        public event Action<CscXFolder> FolderLoaded;
        public event RefAction<string, string> InitializeComboBox;
        public event RefAction<string, CscXFolder, string> BeforeComboBoxDropDown;
        public event Action<string, CscXFolder> ButtonClicked;
        public event Action<CscXFolder, CscXFolderField> AfterFieldConfirmed;

        public void ScriptFireFolderLoaded(CscXFolder folder) => FolderLoaded?.Invoke(folder);

        public void ScriptFireInitializeComboBox(string fieldName, ref string items) => InitializeComboBox?.Invoke(fieldName, ref items);

        public void ScriptFireBeforeComboBoxDropDown(string fieldName, CscXFolder folder, ref string items) =>
            BeforeComboBoxDropDown?.Invoke(fieldName, folder, ref items);

        public void ScriptFireButtonClicked(string buttonName, CscXFolder folder) => ButtonClicked?.Invoke(buttonName, folder);

        public void ScriptFireAfterFieldConfirmed(CscXFolder folder, CscXFolderField field) => AfterFieldConfirmed?.Invoke(folder, field);
    }

    public partial class CscFolderVerificationPanel : CscScriptHost
    {
        public event Action<CscXFolder> FolderLoaded;
        public event Action<CscXFolder, CscXFolderField> AfterFieldConfirmed;

        public void ScriptFireFolderLoaded(CscXFolder folder) => FolderLoaded?.Invoke(folder);

        public void ScriptFireAfterFieldConfirmed(CscXFolder folder, CscXFolderField field) => AfterFieldConfirmed?.Invoke(folder, field);
    }
}
