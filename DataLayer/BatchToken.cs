/*
 * Turns a backend batch into the row the client's batch list serializes through DataContract,
 * copying id, name, class, status and the extra columns. It also keeps the backend token so later
 * backend calls can use it. The parameterless constructor leaves that token null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.GALNEREL.Backend;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// One row of the batch list, and the base of an opened batch.
    /// </summary>
    [DataContract]
    public class BatchToken
    {
        [DataMember(Name = "name")]
        public string Name { get; protected set; }

        [DataMember(Name = "batchType")]
        public string BatchType { get; protected set; }

        [DataMember(Name = "status")]
        public string Status { get; protected set; }

        [DataMember(Name = "ID")]
        public string Id { get; protected set; }

        /// <summary>
        /// The extra column values in the backend's key order; the list binds them as extradata[n].Value.
        /// </summary>
        [DataMember(Name = "extradata")]
        public List<ExtraDataEntry> ExtraData { get; protected set; }

        /// <summary>
        /// This has no DataMember, so it stays on the server; it has no setter, so only the copying
        /// constructor can set it.
        /// </summary>
        public BackendBatchToken BackendBatchToken { get; }

        /// <summary>
        /// Gives ExtraData an empty list so that the copying constructor, which chains here, can
        /// append to it.
        /// </summary>
        public BatchToken()
        {
            ExtraData = new List<ExtraDataEntry>();
        }

        /// <summary>
        /// batchToken must not be null, because reading its Id would throw; its BatchClass becomes
        /// BatchType.
        /// </summary>
        public BatchToken(BackendBatchToken batchToken)
            : this()
        {
            BackendBatchToken = batchToken;
            Id = batchToken.Id;
            Name = batchToken.Name;
            BatchType = batchToken.BatchClass;
            Status = batchToken.Status;
            // A null ExtraData on the backend token makes this foreach throw.
            foreach (KeyValuePair<string, string> entry in batchToken.ExtraData)
            {
                ExtraData.Add(new ExtraDataEntry { Key = entry.Key, Value = entry.Value });
            }
        }

        /// <summary>
        /// A list of these keeps the entries in order and serializes as an array of objects with
        /// Key and Value members.
        /// </summary>
        [DataContract]
        public class ExtraDataEntry
        {
            [DataMember(Name = "Key")]
            public string Key { get; set; }

            [DataMember(Name = "Value")]
            public string Value { get; set; }
        }
    }
}
