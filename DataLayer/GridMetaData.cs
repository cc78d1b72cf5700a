using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Defines the meta data of the grid in the grid tab.
    /// </summary>
    /// <remarks>
    /// GridMetaData & GridRowDef are serialized.
    /// <seealso cref="https://msdn.microsoft.com/en-us/library/system.runtime.serialization.datacontractjsonserializer(v=vs.110).aspx"/>
    /// </remarks>
    [DataContract]
    public class GridMetaData
    {
        [DataMember(Name = "root")]
        private readonly string _root;

        [DataMember(Name = "fields")]
        private GridRowDef[] _fields;

        /// <summary>
        /// Without an explicit root, the client finds the row data under "records".
        /// </summary>
        public GridMetaData(GridRowDef[] fields)
            : this(fields, "records")
        {
        }

        /// <summary>
        /// The array is stored as given, so later changes to it by the caller appear in the
        /// serialized metadata.
        /// </summary>
        public GridMetaData(GridRowDef[] fields, string root)
        {
            _fields = fields;
            _root = root;
        }
    }

    /// <summary>
    /// Define a row in grid
    /// </summary>
    [DataContract]
    public class GridRowDef
    {
        [DataMember(Name = "name")]
        private string _name;

        [DataMember(Name = "mapping")]
        private string _mapping;

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "sortType")]
        public string SortType { get; set; }

        /// <summary>
        /// Constructs a new grid row definition.
        /// The type of the row is not set, so it will derived from the value associated to the line.
        /// </summary>
        /// <param name="name">The name of the row in the grid</param>
        /// <param name="mapping">The mapping name of the data stored in the grid</param>
        /// <param name="type">The type of the row. Defaults to GridColumnType.AUTO</param>
        /// <param name="sortType">The sort type of the row. Defaults to GridColumnSortType.NONE</param>
        public GridRowDef(string name, string mapping, string type = GridColumnType.AUTO, string sortType = GridColumnSortType.NONE)
        {
            // Name and mapping are private and only reach the client through serialization.
            _name = name;
            _mapping = mapping;
            Type = type;
            SortType = sortType;
        }
    }
}
