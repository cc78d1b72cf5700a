namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// What synchronising the client's field edits changed.
    /// </summary>
    public class SyncFieldsResult
    {
        public bool IsReclassified { get; set; }

        public int NumDocFieldsChanged { get; set; }

        public int NumFolderFieldsChanged { get; set; }
    }
}
