namespace Galtarix.GALNEREL.DataLayer
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The folder update status (validation/verification).
    /// </summary>
    [DataContract]
    public class FolderModified : FolderBase
    {
        /// <summary>
        /// Initializes  a new instance of the <see cref="FolderModified"/> class.
        /// </summary>
        /// <param name="id">The unique folder id.</param>
        /// <param name="name">The folder name.</param>
        /// <param name="valid">The folder validation/verification status.</param>
        public FolderModified(string id, string name, bool valid)
            : base(name, valid)
        {
            // Id is set after the base constructor, so it overrides whatever the base assigned.
            Id = id;
        }

        /// <summary>
        /// Initializes  a new instance of the <see cref="FolderModified"/> class.
        /// </summary>
        /// <param name="id">The unique folder id.</param>
        /// <param name="name">The folder name.</param>
        /// <param name="valid">The folder validation/verification status.</param>
        /// <param name="changedFields">The changed fields.</param>
        public FolderModified(string id, string name, bool valid, List<FieldData> changedFields)
            : this(id, name, valid)
        {
            // Only the changed fields are carried, not every field of the folder.
            Fields = changedFields;
        }
    }
}
