// Stand-in for the capture engine's project-side interfaces and enums (Galtarix.Cascade.Project): the document/folder twins, the script delegates and the enums the project file uses.
namespace Galtarix.Cascade.Project
{
    /// <summary>Project-side view of a document; Galtarix.Cascade.XDoc.CscXDocument implements it.</summary>
    public partial interface CscXDocument
    {
        ICscXDocFields Fields { get; }
    }

    public partial interface ICscXDocFields
    {
        int Count { get; }
        CscXDocField get_ItemByIndex(int index);
        CscXDocField get_ItemByName(string name);
    }

    public partial interface CscXDocField
    {
        string Name { get; }
        int Index { get; }
        CscExtractionFieldType FieldType { get; }
    }

    /// <summary>Project-side view of a folder; Galtarix.Cascade.XDoc.CscXFolder implements it.</summary>
    public partial interface CscXFolder
    {
        ICscXFolderFields Fields { get; }
    }

    public partial interface ICscXFolderFields
    {
        CscXFolderField get_ItemByName(string name);
    }

    public partial interface CscXFolderField
    {
        int Index { get; }
    }

    public delegate void RefAction<T>(ref T value);
    public delegate void RefAction<T1, T2>(T1 arg1, ref T2 value);
    public delegate void RefAction<T1, T2, T3>(T1 arg1, T2 arg2, ref T3 value);
    public delegate void RefAction<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, ref T5 value);
    public delegate void RefRefAction<T1, T2, T3>(T1 arg1, ref T2 value1, ref T3 value2);

    /// <summary>Same values as Galtarix.Cascade.XDoc.CscExtractionFieldType.</summary>
    public enum CscExtractionFieldType { CscFieldTypeText = 0, CscFieldTypeTable = 1 }

    public enum CscBatchCloseMode { Suspend, Final, Reject }

    /// <summary>Two naming schemes of one setting; equal values mean the same mode.</summary>
    public enum CscCorrectionMode
    {
        cscCorrectionBySingleKey = 0,
        cscCorrectionByFullKey = 1,
        cscCorrectionByProportion = 2,
        cscCorrectionBySingleKeyPattern = 4,
        cscCorrectionModeAllCharacters = cscCorrectionByFullKey,
        cscCorrectionModeByAvrRej = cscCorrectionByProportion,
        cscCorrectionModeSingleKey = cscCorrectionBySingleKeyPattern
    }

    public enum CscCorrectionLoadOrder { cscCorrectionLoadOrderUnordered, cscCorrectionLoadOrderDocument, cscCorrectionLoadOrderField }

    public enum CscComboboxFillStyle { cscbcfsFromDefinition, cscbcfsDictionary, cscbcfsFromScript }

    public enum CscGroupBehaviour { CscGroupBehaviourAlwaysOpen, CscGroupBehaviourAlwaysClosed, CscGroupBehaviourOpenIfRequired }

    public enum CscValidationFieldStyle { CscValidationFieldStyleTextBox, CscValidationFieldStyleCheckBox, CscValidationFieldStyleComboBox }

    public enum CscValidationTableColumnStyle { CscValidationTableColumnStyleNormal, CscValidationTableColumnStyleCheckBox, CscValidationTableColumnStyleDropDown }

    public enum CscVerificationMode { cscVFYNormal, cscVFYNotChanged, cscVFYDoubleKeying, cscVFYDoubleKeyingBlind, cscVFYOnlyShown }

    public enum CscDBLookupConnectionType { cscdbctAlternatives, cscdbctFuzzy, cscdbctLocal, cscdbctFuzzySearch }

    public enum CscValidationButtonSearchMode { bsmUseAllColumns, bsmUsePerColumnStringLen }

    public enum CscDatabaseType { cscdtSQL, cscdtODBC, cscdtMailroomDB, cscdtAssociativeSearch }

    public enum CscSQLFieldType { cscsqlText, cscsqlNumber, cscsqlDateTime, cscsqlBoolean }

    /// <summary>Viewer zoom mode; the project only passes it through as a number.</summary>
    public enum CscZoomMode { }
}

namespace Galtarix.Cascade.Project.Runtime.Definitions.Components.Common
{
    /// <summary>Component anchoring; only used as a property type.</summary>
    public enum AnchorStyles { }
}

namespace Galtarix.Cascade.Project.Runtime.Definitions.Components.Panels
{
    /// <summary>Combo box fill style; only used as a property type.</summary>
    public enum FillStyleEnum { }
}
