using System.Collections.Generic;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// A batch as the backend lists and opens it. ExtraData maps the batch list's extra column keys
    /// to this batch's values, in the key order of BackendBatchList.ExtraData.
    /// </summary>
    public class BackendBatchToken
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string BatchClass { get; set; }

        public string Status { get; set; }

        public Dictionary<string, string> ExtraData { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Record of the batch's last close (a field, because BatchManagement takes it by ref).
        /// </summary>
        public string ModInfo;
    }
}
