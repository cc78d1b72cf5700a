/*
 * Describes a grid column for JSON serialization through data contracts. GridColumnDef adds
 * sorting, style, read-only, hidden, width, format and xtype settings to the base column, and it
 * maps the project's validation-table column style onto its own style enum. GridColumnSortType and
 * GridColumnType hold the string codes that the client-side Ext data layer expects for sort and
 * data types. GridColumnType.AUTO is the default type taken by these constructors and by
 * GridRowDef.
 */
using Galtarix.Cascade.Project;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Define all the columns in grid tab
    /// </summary>
    [DataContract]
    [KnownType(typeof(GridColumnComboBoxDef))]
    public class GridColumnDef : GridColumn
    {
        /// <summary>
        /// The JSON keys the client reads come from the Name given in each DataMember, not from the
        /// field names, so renaming a field leaves the output unchanged but changing a Name changes
        /// it.
        /// </summary>
        [DataMember(Name = "sortable")]
        private bool _sortable;
        [DataMember(Name = "colStyle")]
        private GridColumnStyle _colStyle;
        [DataMember(Name = "readonly")]
        private bool _readOnly;
        [DataMember(Name = "hidden")]
        private bool _hidden;
        [DataMember(Name = "width")]
        private int _width;
        [DataMember(Name = "format")]
        public string Format;
        [DataMember(Name = "xtype")]
        public string XType;
        /// <summary>
        /// Index and default data are not data members, so they stay on the server side and never
        /// appear in the serialized JSON.
        /// </summary>
        private readonly int _index;
        private readonly string _defaultData;

        /// <summary>
        /// This shortcut fixes the style to GridColumnStyle.Standard and passes everything else to
        /// the full constructor; width keeps its -1 default, which the full constructor turns into
        /// 100.
        /// </summary>
        public GridColumnDef(int index, string id, string databaseFieldName, string header, string dataIndex, bool sortable, bool readOnly, bool hidden, string defaultData, int width = -1, string type = GridColumnType.AUTO)
            : this(index, id, databaseFieldName, header, dataIndex, sortable, GridColumnStyle.Standard, readOnly, hidden, defaultData, width)
        {
        }

        public GridColumnDef(int index, string id, string databaseFieldName, string header, string dataIndex, bool sortable, GridColumnStyle colStyle, bool readOnly, bool hidden, string defaultData, int width)
            : base(id, databaseFieldName, header, dataIndex)
        {
            _index = index;
            _sortable = sortable;
            _colStyle = colStyle;
            _readOnly = readOnly;
            _hidden = hidden;
            _defaultData = defaultData;
            // A negative width means no width was given, so -1 becomes 100, while 0 or 250 are
            // kept as they are.
            _width = width >= 0 ? width : 100;
        }

        /// <summary>
        /// Checkbox and drop-down styles map to Checkbox and Combobox; normal and any other value
        /// fall back to Standard, so an unexpected style still gives a usable column.
        /// </summary>
        public static GridColumnStyle ConvertFromCscColStyle(CscValidationTableColumnStyle cscColStyle)
        {
            switch (cscColStyle)
            {
                case CscValidationTableColumnStyle.CscValidationTableColumnStyleCheckBox:
                    return GridColumnStyle.Checkbox;
                case CscValidationTableColumnStyle.CscValidationTableColumnStyleNormal:
                    return GridColumnStyle.Standard;
                case CscValidationTableColumnStyle.CscValidationTableColumnStyleDropDown:
                    return GridColumnStyle.Combobox;
                default:
                    return GridColumnStyle.Standard;
            }
        }

        public bool ReadOnly { get { return _readOnly; } }

        public int Index { get { return _index; } }

        public string DefaultData { get { return _defaultData; } }

        public GridColumnStyle ColumnStyle { get { return _colStyle; } }

        /// <summary>
        /// Whether the column is hidden or not
        /// </summary>
        public bool Hidden { get { return _hidden; } }

    }

    /// <summary>
    /// Defines all accepted sort types 
    /// </summary>
    /// <remarks>
    /// View component.js in ext for more information
    /// </remarks>
    public class GridColumnSortType
    {
        public const string NONE = "none"; //Ext.data.SortTypes.none
        public const string AS_INT = "asInt"; //Ext.data.SortTypes.asInt
        public const string AS_FLOAT = "asFloat"; //Ext.data.SortTypes.asFloat
        public const string AS_DATE = "asDate"; //Ext.data.SortTypes.asDate
        public const string AS_UC_STRING = "asUCString"; //Ext.data.SortTypes.asUCString 
        public const string AS_TEXT = "asText"; //Ext.data.SortTypes.asText
        public const string AS_UC_TEXT = "asUCText"; //Ext.data.SortTypes.asUCText
    }

    /// <summary>
    /// Defines all accepted column types.
    /// </summary>
    /// <remarks>
    /// View component.js in ext for more information
    /// </remarks>
    public class GridColumnType
    {
        public const string AUTO = "auto"; //Ext.data.Types.AUTO
        public const string INTEGER = "int"; //Ext.data.Types.INT
        public const string FLOAT = "float"; //Ext.data.Types.FLOAT
        public const string STRING = "string"; //Ext.data.Types.STRING
        public const string BOOLEAN = "bool"; //Ext.data.Types.BOOL
        public const string DATE = "date"; //Ext.data.Types.DATE
    }
}
