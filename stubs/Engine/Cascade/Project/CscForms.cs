// Stand-in for the capture engine's form definitions (Galtarix.Cascade.Project): validation/verification forms, folder panels and their tabs, groups, fields, tables, labels, viewers and buttons, read from the project file.
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

namespace Galtarix.Cascade.Project
{
    public partial class CscValidationForm
    {
        /// <summary>True for a form the class defines itself (see CscClass.get_LocalValidationForm).</summary>
        [JsonIgnore] public bool Initialized { get; internal set; }
        [JsonIgnore] public int OwnerClassId { get; internal set; }
        public bool SupportForceValid { get; set; }
        public CscMaskingSettings MaskingSettings { get; set; } = new CscMaskingSettings();
        public CscValidationTabs ValidationTabs { get; set; } = new CscValidationTabs();
    }

    public partial class CscVerificationForm
    {
        public CscVerificationFields Fields { get; set; } = new CscVerificationFields();
        public CscVerificationLabels Labels { get; set; } = new CscVerificationLabels();
    }

    public partial class CscFolderValidationPanel
    {
        public bool SupportForceValid { get; set; }
        public CscValidationFields ValidationFields { get; set; } = new CscValidationFields();
        public CscValidationLabels ValidationLabels { get; set; } = new CscValidationLabels();
        public CscValidationFieldLabels ValidationFieldLabels { get; set; } = new CscValidationFieldLabels();
        public CscValidationButtons ValidationButtons { get; set; } = new CscValidationButtons();
        public CscValidationGroups ValidationGroups { get; set; } = new CscValidationGroups();
    }

    public partial class CscFolderVerificationPanel
    {
        public CscVerificationFields Fields { get; set; } = new CscVerificationFields();
        public CscVerificationLabels Labels { get; set; } = new CscVerificationLabels();
    }

    public partial class CscMaskingSettings
    {
        public CscMaskedAreas MaskedAreas { get; set; } = new CscMaskedAreas();
    }

    public partial class CscMaskedAreas : CscList<CscMaskedArea>
    {
    }

    /// <summary>A page area hidden from the operator, in pixels of the page image.</summary>
    public partial class CscMaskedArea
    {
        public int PageIndex { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>Position and size of a form element; Anchoring is a number of the project's AnchorStyles.</summary>
    public abstract partial class CscFormElement
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Anchoring { get; set; }
    }

    public partial class CscFontDesc
    {
        public string Name { get; set; }
        public float Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }

        /// <summary>The described font; the system's default font when the project names none.</summary>
        public Font GetFont() => string.IsNullOrEmpty(Name)
            ? SystemFonts.DefaultFont
            : new Font(Name, Size, (Bold ? FontStyle.Bold : FontStyle.Regular) | (Italic ? FontStyle.Italic : FontStyle.Regular));
    }

    public partial class CscValidationTabs : CscList<CscValidationTab>
    {
    }

    public partial class CscValidationTab
    {
        public string Text { get; set; }
        public int IndexOnValidationForm { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public CscValidationFields ValidationFields { get; set; } = new CscValidationFields();
        public CscValidationLabels ValidationLabels { get; set; } = new CscValidationLabels();
        public CscValidationFieldLabels ValidationFieldLabels { get; set; } = new CscValidationFieldLabels();
        public CscValidationViewers ValidationViewers { get; set; } = new CscValidationViewers();
        public CscValidationButtons ValidationButtons { get; set; } = new CscValidationButtons();
        public CscValidationTables ValidationTables { get; set; } = new CscValidationTables();
        public CscValidationGroups ValidationGroups { get; set; } = new CscValidationGroups();
    }

    public partial class CscValidationGroups : CscList<CscValidationGroup>
    {
    }

    public partial class CscValidationGroup : CscFormElement
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public int TabIndex { get; set; }
        public CscGroupBehaviour Behaviour { get; set; }
        public CscValidationFields ValidationFields { get; set; } = new CscValidationFields();
        public CscValidationLabels ValidationLabels { get; set; } = new CscValidationLabels();
        public CscValidationFieldLabels ValidationFieldLabels { get; set; } = new CscValidationFieldLabels();
        public CscValidationViewers ValidationViewers { get; set; } = new CscValidationViewers();
        public CscValidationButtons ValidationButtons { get; set; } = new CscValidationButtons();
    }

    public partial class CscValidationFields : CscList<CscValidationField>
    {
    }

    public partial class CscValidationField : CscFormElement
    {
        public string FieldName { get; set; }
        public CscValidationFieldStyle FieldStyle { get; set; }
        public int TabIndex { get; set; }
        public bool ReadOnly { get; set; }
        public bool AutoComplete { get; set; }
        public bool AutoCompleteIgnoreCase { get; set; }
        public bool RTL { get; set; }
        public CscFontDesc FontDesc { get; set; } = new CscFontDesc();
        /// <summary>Items of a combo box field.</summary>
        public CscValidationComboSettings ComboSettings { get; set; } = new CscValidationComboSettings();
    }

    public partial class CscValidationComboSettings
    {
        public CscComboboxFillStyle FillStyle { get; set; }
        public bool FreeContent { get; set; }
        public bool UseDescriptions { get; set; }
        public string ValueDelimiter { get; set; } = "";
        public bool SortByDescription { get; set; }
        public bool ShowValueAndDescription { get; set; }
        public string DisplayDelimiter { get; set; } = "";
        public string DictionaryName { get; set; } = "";
        public string ItemDelimiter { get; set; } = "";
        /// <summary>The fixed items of a cscbcfsFromDefinition list.</summary>
        [JsonProperty("Strings")] internal string[] Strings { get; set; } = new string[0];

        public string[] GetStrings() => Strings;
    }

    public partial class CscValidationTables : CscList<CscValidationTable>
    {
    }

    public partial class CscValidationTable : CscFormElement
    {
        public string FieldName { get; set; }
        public int TabIndex { get; set; }
        public bool ToolbarVisible { get; set; }
        public bool AutoFittingColumns { get; set; }
        public string TableModelName { get; set; }
        public CscValidationTableColumns ValidationTableColumns { get; set; } = new CscValidationTableColumns();
    }

    public partial class CscValidationTableColumns : List<CscValidationTableColumn>
    {
        public CscValidationTableColumn get_ItemByID(int id) => Find(c => c.ColumnID == id);
    }

    public partial class CscValidationTableColumn
    {
        /// <summary>The global column this column shows.</summary>
        public int ColumnID { get; set; }
        public int ColumnWidth { get; set; }
        public CscValidationTableColumnStyle ColumnStyle { get; set; }
        public bool ReadOnly { get; set; }
        public CscValidationComboSettings ComboSettings { get; set; } = new CscValidationComboSettings();
    }

    public partial class CscValidationLabels : CscList<CscValidationLabel>
    {
    }

    public partial class CscValidationLabel : CscFormElement
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public CscFontDesc FontDesc { get; set; } = new CscFontDesc();
    }

    public partial interface ICscValidationFieldLabel
    {
        string FieldName { get; }
        string Text { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
        int Anchoring { get; }
        CscFontDesc FontDesc { get; }
    }

    public partial class CscValidationFieldLabels : CscList<CscValidationFieldLabel>
    {
    }

    public partial class CscValidationFieldLabel : CscFormElement, ICscValidationFieldLabel
    {
        public string FieldName { get; set; }
        public string Text { get; set; }
        public CscFontDesc FontDesc { get; set; } = new CscFontDesc();
    }

    public partial class CscValidationViewers : CscList<CscValidationViewer>
    {
    }

    public partial class CscValidationViewer : CscFormElement
    {
        public string FieldName { get; set; }
    }

    public partial class CscValidationButtons : CscList<CscValidationButton>
    {
    }

    /// <summary>A lookup button: its data source is a locator (alternatives) or a database of the project.</summary>
    public partial class CscValidationButton : CscFormElement
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public int TabIndex { get; set; }
        public CscDBLookupConnectionType ConnType { get; set; }
        public string DataSource { get; set; } = "";
        public string DialogCaption { get; set; } = "";
        public string ListCaption { get; set; } = "";
        public bool ImmediateSearch { get; set; }
        public int MinQuerySizeToAllowSearch { get; set; }
        public bool AllowMultiselect { get; set; }
        public string InitialColumnForSearchAllColumns { get; set; } = "";
        public CscValidationButtonSearchMode SearchMode { get; set; }
        public int MaxResults { get; set; }
        [JsonProperty("Mappings")] internal List<CscButtonMapping> Mappings { get; set; } = new List<CscButtonMapping>();

        public int MappingCount() => Mappings.Count;

        /// <summary>Mapping <paramref name="index"/>: a lookup column, the document field it fills, and whether the field's value starts the search.</summary>
        public void GetMapping(int index, out string column, out string field, out bool initValue)
        {
            column = Mappings[index].Column;
            field = Mappings[index].Field;
            initValue = Mappings[index].InitValue;
        }
    }

    internal class CscButtonMapping
    {
        public string Column { get; set; }
        public string Field { get; set; }
        public bool InitValue { get; set; }
    }

    public partial class CscVerificationFields : CscList<CscVerificationField>
    {
    }

    public partial class CscVerificationField : CscFormElement
    {
        public string FieldName { get; set; }
        public CscVerificationMode VerificationMode { get; set; }
        public int Index { get; set; }
        public bool ReadOnly { get; set; }
        public bool RTL { get; set; }
        public CscFontDesc FontDesc { get; set; } = new CscFontDesc();
    }

    public partial class CscVerificationLabels : CscList<CscVerificationLabel>
    {
    }

    public partial class CscVerificationLabel : CscFormElement
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public CscFontDesc FontDesc { get; set; } = new CscFontDesc();
    }
}
