using System.Runtime.Serialization;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// A served document: the document itself when it was (re)loaded, and its current state.
    /// </summary>
    [DataContract]
    public class DocumentDataContainer
    {
        [DataMember(Name = "doc")]
        public Document Doc { get; set; }

        [DataMember(Name = "data")]
        public ValidationDataContainer Data { get; set; }
    }
}
