/*
 * Serves the batch list, opening and closing of batches for one operator, through the backend data
 * layer and a static session dictionary that DocumentService and CorrectionService also read.
 * Every operation takes the login token from the session, so a token must be stored there first.
 * Opening clears any batch already open, builds the batch class for the login module, and stores
 * it under its id and under the current-batch key. Closing first applies the client's last folder
 * and document edits. It then suspends the batch, or it runs the close event, save, reporting and
 * backend steps, and finally drops the batch from the session. A batch filter sent by the client
 * is kept in the same session and reused by later calls that ask for filtering.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services.Properties;
using Galtarix.GALNEREL.Services.Resources;
using Galtarix.Reporting.Integration;
using CscXFolder = Galtarix.Cascade.XDoc.CscXFolder;

namespace Galtarix.GALNEREL.Services
{
    public partial class BatchService : IBatchService
    {
        /// <summary>
        /// The operator's session (one host process serves one operator). Opened batches are kept
        /// under their id, the current one also under "currentBatch".
        /// </summary>
        public static readonly IDictionary<string, object> Session = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Session key used by GetBatchFromSession when no batch id is given, and removed together
        /// with the id entry by Drop.
        /// </summary>
        private const string CurrentBatch = "currentBatch";

        public static string EncodeValue(string value) => Utils.EncodeValue(value);

        public static string DecodeValue(string value) => Utils.DecodeValue(value);

        /// <summary>
        /// The batch kept under batchId, or the current batch for null; null when there is none.
        /// </summary>
        public static Batch GetBatchFromSession(string batchId)
        {
            object batch;
            // The as cast gives null instead of throwing when the key holds something that is not
            // a batch, such as the login token or the kept filter.
            return Session.TryGetValue(batchId ?? CurrentBatch, out batch) ? batch as Batch : null;
        }

        /// <summary>
        /// Read on every call, so each operation needs the token in the session; the dictionary
        /// indexer throws KeyNotFoundException when it is missing.
        /// </summary>
        internal static BackendLoginToken LoginToken => (BackendLoginToken)Session[StringConstants.USER_LOGINTOKEN_ATTRIBUTE];

        /// <summary>
        /// Fetched from the loader anew on each access rather than cached in this class.
        /// </summary>
        private static IBackendDataLayer Backend => BackendDataLayerLoader.CurrentIBackendDataLayer;

        /// <summary>
        /// The open batch batchId (null: the current one) as a T, the login module's batch class; a
        /// DataException when it is not open.
        /// </summary>
        internal static T OpenedBatch<T>(string batchId) where T : Batch
        {
            Batch batch = GetBatchFromSession(batchId);
            if (batch == null)
            {
                // Code 430 means nothing is open under this id; for a null batchId, string.Format
                // fills the placeholder with empty text.
                throw new DataException(430, string.Format(Resource.Error_Message_BatchNotOpen, batchId));
            }
            if (!(batch is T))
            {
                // Code 431 means the open batch belongs to another module's class, for example
                // when CorrectionService asks for a BatchCorrection while a BatchValidation is
                // open.
                throw new DataException(431, string.Format(Resource.Error_Message_NotInModule, LoginToken.LoginModule));
            }
            return (T)batch;
        }

        public BatchList GetBatchList(bool useFilter, BatchFilter filter)
        {
            // KeepFilter runs first, so a filter sent with this call is stored before it is used.
            return Converter.ToBatchList(Backend.GetBatchList(LoginToken, KeepFilter(useFilter, filter)));
        }

        public Batch GetBatch(string batchID, string cachedProjectFileName)
        {
            CscXFolder rootFolder;
            BatchChangesInfo changesInfo;
            // The backend returns the batch token, and hands back the root folder and change
            // information through the out parameters that Open needs.
            BackendBatchToken batchToken = Backend.OpenBatch(LoginToken, batchID, out rootFolder, out changesInfo);
            return Open(batchToken, rootFolder, changesInfo, cachedProjectFileName);
        }

        /// <summary>
        /// Null when no batch is available.
        /// </summary>
        public Batch GetNextBatch(bool includeSuspended, string cachedProjectFileName, bool useFilter, BatchFilter filter)
        {
            CscXFolder rootFolder;
            BatchChangesInfo changesInfo;
            BackendBatchToken batchToken = Backend.GetNextBatch(LoginToken, includeSuspended, KeepFilter(useFilter, filter), out rootFolder, out changesInfo);
            // A null token means no batch is available; Open is then skipped, so any batch that is
            // already current stays in the session.
            return batchToken == null ? null : Open(batchToken, rootFolder, changesInfo, cachedProjectFileName);
        }

        public BatchServiceClosingResult CommitBatch(string batchID, List<FolderModified> changedFolders, List<DocumentModified> changedDocs, bool executeInteractiveClosingEvent)
        {
            // Final mode is reported as BatchState.Completed, and that state's name becomes the
            // reply's state text.
            return Close(batchID, changedFolders, changedDocs, CscBatchCloseMode.Final, BatchState.Completed, null);
        }

        public BatchServiceClosingResult SuspendBatch(string batchID, List<FolderModified> changedFolders, List<DocumentModified> changedDocs, bool executeInteractiveClosingEvent)
        {
            return Close(batchID, changedFolders, changedDocs, CscBatchCloseMode.Suspend, BatchState.Suspended, null);
        }

        public BatchServiceClosingResult RejectBatch(string batchID, string reason, List<FolderModified> changedFolders, List<DocumentModified> changedDocs, bool executeInteractiveClosingEvent)
        {
            // Only the reject path passes a reason, which Close hands to the backend's
            // RejectBatch.
            return Close(batchID, changedFolders, changedDocs, CscBatchCloseMode.Reject, BatchState.Rejected, reason);
        }

        public List<string> GetPublishedBatchClassCollection() => Backend.GetPublishedBatchClasses(LoginToken);

        public List<string> GetBatchFieldNamesCollection() => Backend.GetBatchFieldNames(LoginToken);

        public List<string> GetBatchFieldValuesCollection(string fieldName) => Backend.GetBatchFieldValues(LoginToken, fieldName);

        /// <summary>
        /// Keeps a sent filter in the session; the kept one applies when useFilter is set.
        /// </summary>
        private static BatchFilter KeepFilter(bool useFilter, BatchFilter filter)
        {
            // A null filter leaves the stored one in place, so a call with useFilter set and no
            // filter reuses the filter sent last.
            if (filter != null)
            {
                Session[StringConstants.BATCH_FILTER_ATTRIBUTE] = filter;
            }
            object kept;
            // With useFilter false the result is null even when a filter is stored, and the stored
            // filter is kept for later calls.
            return useFilter && Session.TryGetValue(StringConstants.BATCH_FILTER_ATTRIBUTE, out kept) ? (BatchFilter)kept : null;
        }

        /// <summary>
        /// Builds the login module's batch over what the backend opened and makes it the current batch;
        /// the reply leaves the project out when the client has it cached.
        /// </summary>
        private static Batch Open(BackendBatchToken batchToken, CscXFolder rootFolder, BatchChangesInfo changesInfo, string cachedProjectFileName)
        {
            BackendLoginToken token = LoginToken;
            // The previous current batch is cleared before the new one is built, so it is already
            // gone if the project load or construction below throws.
            Drop(GetBatchFromSession(null));
            var project = new Project(token.LoginModule, token.ModuleStep, Backend.GetProject(token, batchToken));
            Batch batch;
            // The batch class follows the login module; any module other than these three throws
            // code 431 and stores nothing.
            switch (token.LoginModule)
            {
                case LoginModule.Validation:
                    batch = new BatchValidation(token, batchToken, project, rootFolder, changesInfo, Settings.Default.LimitLoadedPageCount);
                    break;
                case LoginModule.Verification:
                    batch = new BatchVerification(token, batchToken, project, rootFolder, changesInfo, Settings.Default.LimitLoadedPageCount);
                    break;
                case LoginModule.Correction:
                    batch = new BatchCorrection(token, batchToken, project, rootFolder, changesInfo, Settings.Default.LimitLoadedPageCount);
                    ((BatchCorrection)batch).InitaliseStatistics(token.UserName);
                    break;
                default:
                    throw new DataException(431, string.Format(Resource.Error_Message_NotInModule, token.LoginModule));
            }
            // The flag values and the rejection notes are copied in when the batch opens, so later
            // settings changes do not reach a batch that is already open.
            var verification = batch as BatchVerification;
            if (verification != null)
            {
                verification.AllowAnnotations = Settings.Default.AllowAnnotations;
                verification.AllowAddCommand = Settings.Default.AllowAddCommand;
                verification.AllowDeleteCommand = Settings.Default.AllowDeleteCommand;
                verification.AllowCopyCommand = Settings.Default.AllowCopyCommand;
                verification.RejectionNotes.AddRange(Settings.Default.RejectionNotes.Cast<string>());
            }
            // Document classes and display text templates come from the project just loaded; the
            // SortedList copies keep the templates ordered by key.
            batch.ProjectDataContainer.InitializeDocClassList(project.DocClasses);
            batch.DisplayTextTemplatesPerClass = new SortedList<string, string>(project.CscProject.DisplayTextTemplatesPerClass);
            batch.DisplayTextTemplatesPerFolder = new SortedList<string, string>(project.CscProject.DisplayTextTemplatesPerFolder);
            // Both entries refer to the same batch object, and Drop removes both.
            Session[batch.Id] = batch;
            Session[CurrentBatch] = batch;
            // Names from the templates: documents read the current batch's from the session.
            foreach (Folder folder in batch.GlobalFolderIndexTable.Values)
            {
                folder.SetDisplayName(batch);
            }
            foreach (Document doc in batch.GlobalDocumentIndexTable.Values)
            {
                doc.setDisplayName();
            }
            // When the client's cached project file name differs from the batch's, or none was
            // sent, the full batch goes back with its project; when both name the same file P, a
            // copy without the project goes back.
            if (cachedProjectFileName != batch.ProjectFileName)
            {
                return batch;
            }
            // The session keeps the batch itself, because Close later reads
            // batch.Project.CscProject; the project is cleared only on the object that Clone
            // returns.
            Batch reply = batch.Clone();
            reply.Project = null;
            return reply;
        }

        /// <summary>
        /// Writes the client's last edits, closes the batch in the mode given (Batch.Suspend's order:
        /// close event, save, reporting, backend) and drops it from the session.
        /// </summary>
        private static BatchServiceClosingResult Close(string batchId, List<FolderModified> changedFolders, List<DocumentModified> changedDocs, CscBatchCloseMode mode, BatchState state, string reason)
        {
            BackendLoginToken token = LoginToken;
            // Any module's batch class is accepted here; code 430 is thrown when no batch is open
            // under the id.
            Batch batch = OpenedBatch<Batch>(batchId);
            // Client edits are applied before any closing step, so the close event, the save and
            // the backend calls all see them.
            batch.SynchronizeChangedFolders(token, changedFolders);
            batch.SynchronizeChangedDocuments(token, changedDocs, Settings.Default.AllowRejection);
            if (mode == CscBatchCloseMode.Suspend)
            {
                batch.Suspend(token);
            }
            else
            {
                // Only the Validation module runs Validate before the close event.
                if (token.LoginModule == LoginModule.Validation)
                {
                    batch.Validate(Backend, token);
                }
                // ModInfo is passed by reference, so changes made to it during the event are in
                // the batch token that the backend calls below receive.
                BatchManagement.RaiseEventBatchClosed(token, batch.ChangesInfo, batch.Project.CscProject, batch.XFolder, mode, ref batch.BackendBatchToken.ModInfo);
                batch.Save(token);
                token.ReportingSession.CloseBatch(batch.XFolder, state);
                // Only Final and Reject reach this point, so the else branch rejects the batch.
                if (mode == CscBatchCloseMode.Final)
                {
                    Backend.CloseBatch(token, batch.BackendBatchToken, batch.XFolder);
                }
                else
                {
                    Backend.RejectBatch(token, batch.BackendBatchToken, batch.XFolder, reason);
                }
            }
            // Reached only when every step above succeeds; an exception leaves the batch open in
            // the session.
            Drop(batch);
            return new BatchServiceClosingResult(batch.Id, state.ToString());
        }

        /// <summary>
        /// Clears the open batch (the session holds one at most) and removes it from the session.
        /// </summary>
        private static void Drop(Batch batch)
        {
            // GetBatchFromSession(null) gives null when no batch is current, and in that case
            // nothing is done.
            if (batch != null)
            {
                // The current-batch key is removed whichever batch is passed; because the session
                // holds at most one open batch, it is this same batch.
                Session.Remove(CurrentBatch);
                Session.Remove(batch.Id);
                batch.Clear();
            }
        }
    }
}
