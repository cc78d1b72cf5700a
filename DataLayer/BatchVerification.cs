using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Verification module view of a batch, together with the permission flags sent to the client.
    /// </summary>
    [DataContract]
    public class BatchVerification : Batch
    {
        #region Constructor
        public BatchVerification(BackendLoginToken loginToken, BackendBatchToken batchToken, Project project, Cascade.XDoc.CscXFolder xfolder, BatchChangesInfo changesInfo, int limitLoadedPageCount) : base(loginToken, batchToken, project, xfolder, changesInfo, limitLoadedPageCount)
        {
            RejectionNotes = new List<string>();
            // In verification, "invalid" means not yet verified; BatchValidation overwrites this
            // with its own count.
            NumInvalidDocs = XFolder.GetNotVerifiedDocumentCount();
        }
        #endregion

        #region Properties

        [DataMember(Name = "rejectNotes")]
        public List<string> RejectionNotes { get; set; }
        /// <summary>
        /// True if this batch can be edited in batch editing or not?
        /// It is set to true if batch is opened in the Batch Edit and then it is again set to false if batch
        /// on the server is again opened in verification. In verification it is ignored.
        /// </summary>
        [DataMember(Name = "allowBatchEdit")]
        public bool AllowBatchEditing { get; set; }

        [DataMember(Name = "allowAddCmd")]
        public bool AllowAddCommand { get; set; }

        [DataMember(Name = "allowDelCmd")]
        public bool AllowDeleteCommand { get; set; }

        [DataMember (Name = "allowCopyCmd")]
        public bool AllowCopyCommand { get; set; }

        [DataMember(Name = "allowAnnotations")]
        public bool AllowAnnotations { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Runs both document and folder field verification and returns fresh document counts, so
        /// the client's progress figures are not stale.
        /// </summary>
        public ValidationDataContainer VerifyFields(BackendLoginToken loginToken, string docId, List<FieldData> changedFields)
        {
            Document doc = FindDocument(docId);
            // The class is taken from the document's current class name instead of a
            // caller-supplied one.
            DocClass docClass = Project.GetClassByName(doc.DocClassName);
            Folder folder = doc.ParentFolder;

            //update layout ssentials that it tracked layout change after document opened
            ScriptLayoutChangeTracker.TrackLayoutChanges(docId);

            //decode changed field values
            Utils.DecodeChangedFields(changedFields);

            //cachedLayout was set in open process.
            //at verification, this synchronize method validates fields synchronized.
            List<FieldData> docFields = docClass.SynchAndVerifyFields(Backend.BackendDataLayerLoader.CurrentIBackendDataLayer, loginToken, this, doc, changedFields, true);

            //at verification, this validation method validates script constrainted fields as invalid.
            ValidationDataContainer result = new ValidationDataContainer(FolderLayout.SynchAndVerifyFields(this, folder, doc, changedFields, loginToken.ModuleStep - 1, true), doc.Valid, doc.DisplayName, docFields)
            {
                NumDocs = XFolder.GetTotalDocumentCount(),
                NumInvalidDocs = XFolder.GetNotVerifiedDocumentCount()
            };

            // Layout changes tracked since the document was opened are merged into the result
            // before notifications are sent.
            result.UpdateLayoutChanges(this);
            BackendNotifier.DocumentChanged(loginToken, this, doc, false, result);
            BackendNotifier.FolderChanged(loginToken, this, folder, false, result);
            return result;
        }

        #endregion

    }
}
