/*
 * Defines the calls the service layer makes on the capture server, which
 * BackendDataLayerLoader.CurrentIBackendDataLayer holds. Every call carries the operator's login
 * token. Calls about an open batch also carry the BackendBatchToken that OpenBatch or GetNextBatch
 * returned, which BatchToken keeps and BackendNotifier passes on. Opening a batch also hands back
 * its root folder and a BatchChangesInfo, the value BatchManagement.RaiseEventBatchClosed takes
 * when it records a close.
 */
using System.Collections.Generic;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;
using CscXFolder = Galtarix.Cascade.XDoc.CscXFolder;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// The capture server that stores the batches.
    /// </summary>
    public interface IBackendDataLayer
    {
        void NotifyDocumentIsReclassified(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder, CscXDocument document, int globalIndex);

        void NotifyDocumentIsValid(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder, CscXDocument document, int globalIndex);

        void NotifyDocumentIsVerified(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder, CscXDocument document, int globalIndex);

        /// <summary>
        /// BackendNotifier routes document changes here and folder changes to the next call, both
        /// with the token taken from the batch's BackendBatchToken.
        /// </summary>
        void NotifyDocumentChanged(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXDocInfo docInfo);

        void NotifyFolderChanged(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder);

        /// <summary>
        /// Suspend, close and reject each take a root folder of the type that OpenBatch and
        /// GetNextBatch hand out; only a reject carries a reason.
        /// </summary>
        void SuspendBatch(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder rootFolder);

        void CloseBatch(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder rootFolder);

        void RejectBatch(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder rootFolder, string reason);

        /// <summary>
        /// filter may be null.
        /// </summary>
        BackendBatchList GetBatchList(BackendLoginToken loginToken, BatchFilter filter);

        /// <summary>
        /// rootFolder and changesInfo are out parameters, so an implementation must assign both
        /// before it returns normally.
        /// </summary>
        BackendBatchToken OpenBatch(BackendLoginToken loginToken, string batchId, out CscXFolder rootFolder, out BatchChangesInfo changesInfo);

        /// <summary>
        /// Returns null when no batch is available.
        /// </summary>
        BackendBatchToken GetNextBatch(BackendLoginToken loginToken, bool includeSuspended, BatchFilter filter, out CscXFolder rootFolder, out BatchChangesInfo changesInfo);

        CscProject GetProject(BackendLoginToken loginToken, BackendBatchToken batchToken);

        List<string> GetPublishedBatchClasses(BackendLoginToken loginToken);

        List<string> GetBatchFieldNames(BackendLoginToken loginToken);

        /// <summary>
        /// fieldName is a batch field name such as those GetBatchFieldNames lists.
        /// </summary>
        List<string> GetBatchFieldValues(BackendLoginToken loginToken, string fieldName);
    }
}
