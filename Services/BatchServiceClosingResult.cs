using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Reply to closing a batch: which batch, and the state it was left in (e.g. "Suspended").
    /// </summary>
    [DataContract]
    public class BatchServiceClosingResult
    {
        [DataMember(Name = "batchID")]
        public string BatchId { get; private set; }

        [DataMember(Name = "state")]
        public string State { get; private set; }

        public BatchServiceClosingResult(string batchId, string state)
        {
            BatchId = batchId;
            State = state;
        }
    }
}
