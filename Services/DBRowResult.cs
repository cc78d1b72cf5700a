using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Galtarix.GALNEREL.Services.Properties;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Defines the Web-object for a DBRowResult
    /// </summary>
    [DataContract]
    public class DBRowResult
    {
        /// <summary>
        /// Cell values of one database row, in column order as delivered by the lookup.
        /// </summary>
        [DataMember(Name = "cells")]
        public List<DBResultCell> Cells{ get; set; }

        /// <summary>
        /// The value of the ID field of the data base row (format is "row['id']")
        /// </summary>
        [DataMember(Name = "recordID")]
        public int RecordID { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DBRowResult()
        {
            Cells = new List<DBResultCell>();
            // -1 marks a row whose ID has not been set.
            RecordID = -1;
        }
    } // end of public class  DBRowResult
} // end of namespace Galtarix.GALNEREL.Services
