using System.Runtime.Serialization;
using System.Security.Permissions;

using Galtarix.GALNEREL.Services.Properties;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Defines the Web-object for a DBResultCell
    /// </summary>
    [DataContract]
    public class DBResultCell
    {
        /// <summary>
        /// Text of one database cell as sent to the client.
        /// </summary>
        [DataMember(Name = "cellText")]
        public string CellText { get; set; }

        /// <summary>
        /// True when this cell contains the contents of a field with name = cbFieldName
        /// </summary>
        [DataMember(Name = "searchHit")]
        public bool SearchHit { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DBResultCell()
        {
            // False until a search marks this cell as a hit.
            SearchHit = false;
        }

    } // end of public class  DBResultCell
} // end of namespace Galtarix.GALNEREL.Services
