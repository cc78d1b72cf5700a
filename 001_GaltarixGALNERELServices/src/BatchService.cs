using System.Collections.Concurrent;
using System.Collections.Generic;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{
    public partial class BatchService
    {
        /// <summary>
        /// The operator's session (one host process serves one operator). Opened batches are kept
        /// under their id, the current one also under "currentBatch".
        /// </summary>
        public static readonly IDictionary<string, object> Session = new ConcurrentDictionary<string, object>();

        public static string EncodeValue(string value) => Utils.EncodeValue(value);

        public static string DecodeValue(string value) => Utils.DecodeValue(value);

        /// <summary>
        /// The batch kept under batchId, or the current batch for null; null when there is none.
        /// </summary>
        public static Batch GetBatchFromSession(string batchId)
        {
            object batch;
            return Session.TryGetValue(batchId ?? "currentBatch", out batch) ? batch as Batch : null;
        }
    }
}
