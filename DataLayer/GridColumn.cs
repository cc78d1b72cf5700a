namespace Galtarix.GALNEREL.DataLayer
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Stores the grid column information.
    /// </summary>
    [DataContract]
    public class GridColumn
    {
        /// <summary>
        /// The column identifier.
        /// </summary>
        [DataMember(Name="id")]
        private string _id;

        /// <summary>
        /// The column header name.
        /// </summary>
        [DataMember(Name="header")]
        private string _header;

        /// <summary>
        /// The database field name.
        /// </summary>
        [DataMember(Name="dfield")]
        private string _databaseFieldName;

        /// <summary>
        /// The column data index.
        /// </summary>
        [DataMember(Name="dataIndex")]
        private string _dataIndex;

        /// <summary>
        /// Gets the column identifier.
        /// </summary>
        public string ID
        {
            // The fields are serialized directly through DataMember; these properties are
            // read-only accessors and are not serialized themselves.
            get { return _id; }
        }

        /// <summary>
        /// Gets the column name.
        /// </summary>
        public string HeaderName
        {
            get { return _header; }
        }

        /// <summary>
        /// Gets the database field name.
        /// </summary>
        public string DatabaseFieldName
        {
            get { return _databaseFieldName; }
        }

        /// <summary>
        /// Gets the column data index.
        /// </summary>
        public string DataIndex
        {
            get { return _dataIndex; }
        }

        /// <summary>
        /// Creates new instance of GridColumn.
        /// </summary>
        public GridColumn(string id, string databaseFieldName, string header, string dataIndex)
        {
            // The parameter order differs from the field declaration order: databaseFieldName
            // comes before header.
            _id = id;
            _databaseFieldName = databaseFieldName;
            _header = header;
            _dataIndex = dataIndex;
        }

        /// <summary>
        /// Creates a column whose data index is also its database field name.
        /// </summary>
        public GridColumn(string id, string header, string dataIndex)
            : this(id, dataIndex, header, dataIndex)
        {
        }
    }
}
