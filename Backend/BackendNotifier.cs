using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// Tells the backend that a document or folder of the open batch changed, so it can store it.
    /// </summary>
    public static class BackendNotifier
    {
        public static void DocumentChanged(BackendLoginToken loginToken, Batch batch, CscXDocInfo docInfo)
        {
            BackendDataLayerLoader.CurrentIBackendDataLayer.NotifyDocumentChanged(loginToken, batch.BackendBatchToken, docInfo);
        }

        /// <summary>
        /// fromSave is true when the whole batch is being saved; modifications may be null.
        /// </summary>
        public static void DocumentChanged(BackendLoginToken loginToken, Batch batch, Document doc, bool fromSave, ValidationDataContainer modifications)
        {
            DocumentChanged(loginToken, batch, doc.XDocInfo);
        }

        public static void FolderChanged(BackendLoginToken loginToken, Batch batch, Folder folder, bool fromSave, ValidationDataContainer modifications)
        {
            BackendDataLayerLoader.CurrentIBackendDataLayer.NotifyFolderChanged(loginToken, batch.BackendBatchToken, folder.XFolder);
        }
    }
}
