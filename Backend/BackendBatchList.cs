using System.Collections;
using System.Collections.Generic;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// The batches the backend offers; ExtraData maps each extra column key to its header.
    /// </summary>
    public class BackendBatchList : IEnumerable<BackendBatchToken>
    {
        public List<BackendBatchToken> Batches { get; } = new List<BackendBatchToken>();

        public Dictionary<string, string> ExtraData { get; } = new Dictionary<string, string>();

        public IEnumerator<BackendBatchToken> GetEnumerator() => Batches.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
