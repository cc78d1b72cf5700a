using System;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// Who opened the batch and when, as the backend reports it when the batch is opened.
    /// </summary>
    public class BatchChangesInfo
    {
        public string OpenedBy { get; }

        public DateTime OpenedAt { get; }

        public BatchChangesInfo(string openedBy, DateTime openedAt)
        {
            OpenedBy = openedBy;
            OpenedAt = openedAt;
        }
    }
}
