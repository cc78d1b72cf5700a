/*
 * Wraps an array of records of any type for a client grid, with optional metadata. A lookup can
 * set its search flags afterwards through the public setters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Rows for a client grid, with the grid's metadata and the search flags of a database lookup.
    /// </summary>
    [DataContract]
    public class GridDataSet<T>
    {
        /// <summary>
        /// The private setter means only the constructor sets Records; it stores the caller's array
        /// reference, and nothing checks it for null.
        /// </summary>
        [DataMember(Name = "records")]
        public T[] Records { get; private set; }

        [DataMember(Name = "metaData")]
        public GridMetaData MetaData { get; protected set; }

        [DataMember(Name = "limitedRecords")]
        public bool LimitedRecords { get; set; }

        [DataMember(Name = "immediateSearchHit")]
        public bool ImmediateSearchHit { get; set; }

        [DataMember(Name = "immediateSearchValueSearchedInAllColumns")]
        public string ImmediateSearchValueSearchedInAllColumns { get; set; }

        [DataMember(Name = "immediateSearchValues")]
        public Dictionary<string, string> ImmediateSearchValues { get; set; }

        public GridDataSet(T[] records)
        {
            Records = records;
        }

        /// <summary>
        /// Chains to the one-argument constructor so Records is set first; with the one-argument
        /// form MetaData stays null.
        /// </summary>
        public GridDataSet(T[] records, GridMetaData metaData)
            : this(records)
        {
            MetaData = metaData;
        }
    }
}
