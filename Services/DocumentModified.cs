using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// A document's changes as the client sends them when a batch is closed.
    /// </summary>
    [DataContract]
    public class DocumentModified : DocumentBase
    {
        [DataMember(Name = "keysCount")]
        public int KeysCount { get; set; }

        [DataMember(Name = "focusTime")]
        public int FocusTime { get; set; }
    }
}
