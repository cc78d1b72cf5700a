using System.Runtime.Serialization;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services.BatchEdit
{
    /// <summary>
    /// Reply to a batch edit: the rebuilt folder tree and the batch's document counts.
    /// </summary>
    [DataContract]
    public class BatchEditResults
    {
        [DataMember(Name = "rootFolder")]
        public Folder RootFolder { get; set; }

        [DataMember(Name = "numDocs")]
        public int NumDocs { get; set; }

        [DataMember(Name = "numInvalidDocs")]
        public int NumInvalidDocs { get; set; }
    }
}
