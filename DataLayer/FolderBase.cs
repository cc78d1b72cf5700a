/*
 * Carries a folder's id, name and fields to the client. A new folder gets a fresh id from
 * Utils.GenerateGUID, and its name is stored both plain and encoded by Utils.EncodeValue.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Id, name, validity and fields of a folder.
    /// </summary>
    [DataContract]
    public class FolderBase
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "enName")]
        public string EncodedName { get; set; }

        [DataMember(Name = "valid")]
        public bool Valid { get; set; }

        [DataMember(Name = "fields")]
        public List<FieldData> Fields { get; set; }

        /// <summary>
        /// Gives the folder a new unique id.
        /// </summary>
        public FolderBase(string name)
        {
            // The id is made here, so two FolderBase objects for the same folder get different
            // ids.
            Id = Utils.GenerateGUID().ToString();
            Name = name;
            EncodedName = Utils.EncodeValue(name);
            Fields = new List<FieldData>();
        }

        /// <summary>
        /// Valid is set after the chained constructor runs; the one-argument form leaves it false.
        /// </summary>
        public FolderBase(string name, bool valid)
            : this(name)
        {
            Valid = valid;
        }
    }
}
