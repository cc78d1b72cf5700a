/*
 * Keeps one open batch in memory: its project, its batch folder object, and three id-keyed tables
 * of folders, documents and pages that the lookup, removal and sync methods all resolve against.
 * Client edits come in through the Synchronize methods, which decode field values, reclassify when
 * the class name differs, write the fields and then validate or verify them. The results go back
 * in a ValidationDataContainer built by GetModifications or Validate. Document loads and page
 * images go through FindAndLoadDocument and CachePage, where a short most-recently-used list
 * unloads images as entries drop out. Script reclassify and layout trackers are shared by most
 * operations. Save and Suspend push state out through the notifier and the backend, and Clear
 * tears everything down.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.IO;
using System.Globalization;

using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;
using Galtarix.Cascade.XDoc;
using Galtarix.Cascade.Extensions;
using Galtarix.Reporting.Integration;
using Galtarix.Mailroom.ClientLogic.NewSamples;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Serialized as a data contract; the KnownType attributes let the serializer accept
    /// BatchCorrection, BatchValidation and BatchVerification instances wherever a Batch is
    /// declared.
    /// </summary>
    [DataContract]
    [KnownType(typeof(BatchCorrection))]
    [KnownType(typeof(BatchValidation))]
    [KnownType(typeof(BatchVerification))]
    public class Batch : BatchToken
    {
        /// <summary>
        /// File name of the project's underlying project object, copied in the full constructor.
        /// </summary>
        [DataMember(Name = "projectFileName")]
        public string ProjectFileName { get; protected internal set; }

        [DataMember(Name = "project")]
        public Project Project { get; protected internal set; }

        [DataMember(Name = "rootFolder")]
        public Folder RootFolder { get; protected internal set; }

        [DataMember(Name = "numDocs")]
        public int NumDocs { get; protected internal set; }

        [DataMember(Name = "numInvalidDocs")]
        public int NumInvalidDocs { get; protected internal set; }

        /// <summary>
        /// Not a data member, so it is absent after deserialization. Counts, validation and saving
        /// all read the batch's documents through this object, so those methods need it set.
        /// </summary>
        public CscXFolder XFolder { get; protected internal set; }

        /// <summary>
        /// Folders keyed by folder id. OrderedDictionary keeps insertion order, and its key indexer
        /// gives null for an unknown key instead of throwing, which FindFolder relies on.
        /// </summary>
        public OrderedDictionary GlobalFolderIndexTable { get; }

        /// <summary>
        /// Documents keyed by document id, filled by AddDocument and searched by FindDocument,
        /// Validate and Clear.
        /// </summary>
        public OrderedDictionary GlobalDocumentIndexTable { get; }

        /// <summary>
        /// PageToken entries keyed by page id. CachePage and RemovePages use the page Guid string,
        /// so ids added here must use that same form for eviction and removal to find them.
        /// </summary>
        public OrderedDictionary GlobalPageIndexTable { get; }

        public BatchChangesInfo ChangesInfo { get; }

        // key: class name; value: template string
        public SortedList<string, string> DisplayTextTemplatesPerClass { get; protected internal set; }

        // key: folder level; value: template string
        public SortedList<string, string> DisplayTextTemplatesPerFolder { get; protected internal set; }

        /// <summary>
        /// Holds page Guid strings when LimitLoadedPageCount is above zero, or document ids
        /// otherwise. BeforeItemRemoved reads each entry the same way.
        /// </summary>
        private MruList<string, string> LatestLoadedDocumentsOrImages { get; }

        /// <summary>
        /// Created with a reference to this batch; HandleCustomButtonClick starts and ends its
        /// tracking around a button script.
        /// </summary>
        public ScriptReclassifyTracker ReclassifyTracker { get; }

        /// <summary>
        /// Layout tracker that is pointed at a document id with TrackLayoutChanges before scripts
        /// or client updates touch the form layout.
        /// </summary>
        public ScriptLayoutChangeTracker ScriptLayoutChangeTracker { get; }

        public bool ReportingCompleteBatch { get; set; }

        #region Project-Metadata
        [DataMember(Name = "projectdatacontainer")]
        public ProjectDataContainer ProjectDataContainer { get; set; }
        #endregion

        /// <summary>
        /// Above zero, images are cached and unloaded per page, up to this many pages. Zero or less
        /// caches whole documents. The parameterless constructor leaves it at zero.
        /// </summary>
        private int LimitLoadedPageCount { get; }

        /// <summary>
        /// Used for deserialization and empty instances: no project, folder or change info is set,
        /// the MRU list holds one entry, and no eviction handler is attached.
        /// </summary>
        public Batch()
        {
            GlobalFolderIndexTable = new OrderedDictionary();
            GlobalDocumentIndexTable = new OrderedDictionary();
            GlobalPageIndexTable = new OrderedDictionary();
            DisplayTextTemplatesPerClass = new SortedList<string, string>();
            DisplayTextTemplatesPerFolder = new SortedList<string, string>();
            // Capacity 1 with KeyCompare as the equality test; nothing unloads images in this
            // instance, because BeforeItemRemoved is never subscribed here.
            LatestLoadedDocumentsOrImages = new MruList<string, string>(1, new MruEqualityComparer<string, string>(this.KeyCompare));
            ReclassifyTracker = new ScriptReclassifyTracker(this);
            ScriptLayoutChangeTracker = new ScriptLayoutChangeTracker(this);
            ProjectDataContainer = new ProjectDataContainer();
        }

        /// <summary>
        /// Builds the batch around an already opened folder object. XFolder must be non-null
        /// because NumDocs is read from it straight away.
        /// </summary>
        public Batch(BackendBatchToken batchToken, Project project, CscXFolder xfolder, BatchChangesInfo changesInfo, int limitLoadedPageCount)
                : base(batchToken)
        {
            this.Project = project;
            this.XFolder = xfolder;
            this.ChangesInfo = changesInfo;
            this.LimitLoadedPageCount = limitLoadedPageCount;

            GlobalFolderIndexTable = new OrderedDictionary();
            GlobalDocumentIndexTable = new OrderedDictionary();
            GlobalPageIndexTable = new OrderedDictionary();
            DisplayTextTemplatesPerClass = new SortedList<string, string>();
            DisplayTextTemplatesPerFolder = new SortedList<string, string>();
            // NumDocs is a snapshot taken here; GetModifications and Validate read a fresh count
            // each time.
            NumDocs = XFolder.GetTotalDocumentCount();
            ReclassifyTracker = new ScriptReclassifyTracker(this);
            ScriptLayoutChangeTracker = new ScriptLayoutChangeTracker(this);
            ProjectDataContainer = new ProjectDataContainer();
            // Example: a limit of 5 keeps up to 5 page ids; a limit of 0 or less keeps 3 document
            // ids instead.
            int listSize = (limitLoadedPageCount > 0) ? limitLoadedPageCount : 3;
            LatestLoadedDocumentsOrImages = new MruList<string, string>(listSize, new MruEqualityComparer<string, string>(this.KeyCompare));
            // The handler unloads the images of the entry being dropped, so only the most recent
            // pages or documents keep images in memory.
            LatestLoadedDocumentsOrImages.BeforeItemRemovedEvent += new ListChangedEventHandler(this.BeforeItemRemoved);
        }

        /// <summary>
        /// Adds the root folder, built from the login's module and step with the batch folder as
        /// both folder and batch folder and no parent.
        /// </summary>
        public Batch(BackendLoginToken loginToken, BackendBatchToken batchToken, Project project, CscXFolder xfolder, BatchChangesInfo changesInfo, int limitLoadedPageCount) : this(batchToken, project, xfolder, changesInfo, limitLoadedPageCount)
        {
            RootFolder = new Folder(loginToken.LoginModule, loginToken.ModuleStep, this, xfolder, xfolder, null) { Name = batchToken.Id }; // Batch root folder always has same ID as batch
            ProjectFileName = project.CscProject.FileName;
        }

        /// <summary>
        /// Shallow copy: the clone shares the index tables, trackers, MRU list, project and folder
        /// object with this instance, so clearing either one affects both.
        /// </summary>
        public Batch Clone() => this.MemberwiseClone() as Batch;

        /// <summary>
        /// Releases the project, every document and every folder, and empties all tables.
        /// Afterwards Project, XFolder and RootFolder are null, so methods that read them cannot be
        /// used again.
        /// </summary>
        public void Clear()
        {
            if (Project != null)
            {
                Project.Clear();
                Project = null;
            }

            // Both trackers are suspended before any document or folder is cleared, so teardown is
            // not reported as layout or class changes.
            this.ReclassifyTracker.SuspendEvents();
            this.ScriptLayoutChangeTracker.SuspendEvents();
            foreach (Document doc in this.GlobalDocumentIndexTable.Values) { doc.Clear(); }
            foreach (Folder folder in this.GlobalFolderIndexTable.Values) { folder.Clear(); }

            LatestLoadedDocumentsOrImages.Clear();
            // A new delegate for the same instance method compares equal, so this detaches the
            // handler added in the full constructor.
            LatestLoadedDocumentsOrImages.BeforeItemRemovedEvent -= new ListChangedEventHandler(this.BeforeItemRemoved);

            GlobalFolderIndexTable.Clear();
            GlobalDocumentIndexTable.Clear();
            GlobalPageIndexTable.Clear();
            XFolder = null;
            RootFolder = null;
        }

        /// <summary>
        /// OrderedDictionary.Add throws ArgumentException on a duplicate id, so each document,
        /// folder or page id can be added once until removed.
        /// </summary>
        public void AddDocument(Document doc) => this.GlobalDocumentIndexTable.Add(doc.Id, doc);
        public void AddFolder(Folder folder) => this.GlobalFolderIndexTable.Add(folder.Id, folder);
        public void AddPage(string pageId, PageToken token) => this.GlobalPageIndexTable.Add(pageId, token);

        //  internal accessors
        public Folder FindFolder(string folderId)
        {
            // A missing id and an entry of another type both give null here and end in the
            // exception below, which names the folder id and the batch id.
            Folder folder = this.GlobalFolderIndexTable[folderId] as Folder;
            if (folder == null)
            {
                throw new ApplicationException(string.Format(Properties.Resources.Error_Message_CannotFindFolderInBatch, folderId, this.Id));
            }

            return folder;
        }

        /// <summary>
        /// Throws instead of returning null, so callers that get a result can use it without a null
        /// check.
        /// </summary>
        public Document FindDocument(string docId)
        {
            Document doc = null;
            if (this.GlobalDocumentIndexTable.Contains(docId))
            {
                doc = this.GlobalDocumentIndexTable[docId] as Document;
            }
            if (doc != null)
            {
                return doc;
            }
            throw new ApplicationException(string.Format(Properties.Resources.Error_Message_CannotFindDocumentInBatch, docId, this.Id));
        }


        /// <summary>
        /// Looks the document up, then has it load its data for this batch before returning it. An
        /// unknown id throws before any loading starts.
        /// </summary>
        public Document FindAndLoadDocument(string docId)
        {
            Document doc = FindDocument(docId);
            doc.LoadData(this);
            return doc;
        }

        /// <summary>
        /// Resolves a page id to its token, which gives the owning document id and the page's index
        /// in that document. Throws when the id is unknown.
        /// </summary>
        public PageToken FindPage(string pageId)
        {
            PageToken pageToken = null;
            if (this.GlobalPageIndexTable.Contains(pageId))
            {
                pageToken = this.GlobalPageIndexTable[pageId] as PageToken;
            }
            if (pageToken != null)
            {
                return pageToken;
            }
            throw new ApplicationException(string.Format(Properties.Resources.Error_Message_CannotFindPage, pageId, this.Id));
        }

        /// <summary>
        /// An unknown id is ignored; the Remove methods never throw for ids that are absent.
        /// </summary>
        public void RemoveDocument(string docId)
        {
            if (this.GlobalDocumentIndexTable.Contains(docId))
            {
                this.GlobalDocumentIndexTable.Remove(docId);
            }
        }

        public void RemoveFolder(string folderId)
        {
            if (this.GlobalFolderIndexTable.Contains(folderId))
            {
                this.GlobalFolderIndexTable.Remove(folderId);
            }
        }

        public void RemovePage(string pageId)
        {
            if (this.GlobalPageIndexTable.Contains(pageId))
            {
                this.GlobalPageIndexTable.Remove(pageId);
            }
        }

        /// <summary>
        /// Page keys are built from each page's Guid in invariant form, the same string CachePage
        /// stores, so both sides refer to the same entry.
        /// </summary>
        public void RemovePages(List<Page> pages)
        {
            foreach (var page in pages)
            {
                RemovePage(page.Guid.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Ordinal string equality used by the MRU list to match ids; a null first id would throw.
        /// </summary>
        private bool KeyCompare(string docId1, string docId2) => docId1.Equals(docId2);

        /// <summary>
        /// Runs when the MRU list drops an entry. In page mode the entry is a page id: it maps to a
        /// document and page index, and only that page's image is unloaded. In document mode the
        /// entry is a document id, and all images of that document are unloaded.
        /// </summary>
        private void BeforeItemRemoved(object sender, ListChangedEventArgs e)
        {
            // Any failure while looking up or unloading is swallowed, so an id that was already
            // removed from the tables does not break the MRU list.
            try
            {
                if (LimitLoadedPageCount > 0)
                {
                    string pageId = e.Item as string;
                    PageToken token = this.FindPage(pageId);
                    if (token != null)
                    {
                        Document doc = this.FindDocument(token.DocId);
                        if (doc != null && doc.XDoc != null)
                        {
                            doc.Pages[token.PageIndex].CDocPage.UnloadImage();
                        }
                    }
                }
                else
                {
                    string docId = e.Item as string;
                    Document doc = this.FindDocument(docId);
                    if (doc != null && doc.XDoc != null)
                    {
                        doc.XDoc.CDoc.UnloadImages();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds the page's Guid string, or the document id in document mode, only if it is not
        /// already listed, so reading the same page twice adds nothing.
        /// </summary>
        internal void CachePage(string docId, Page page)
        {
            if (LimitLoadedPageCount > 0)
            {
                if (LatestLoadedDocumentsOrImages.Find(page.Guid.ToString()) == null)
                {
                    LatestLoadedDocumentsOrImages.Add(page.Guid.ToString());
                }
            }
            else if (LatestLoadedDocumentsOrImages.Find(docId) == null)
            {
                LatestLoadedDocumentsOrImages.Add(docId);
            }
        }

        /// <summary>
        /// Builds the reply to the client without running validation: the document's current fields
        /// and validity, the folder changes, the document count and, for Validation and
        /// Verification, the count of invalid or unverified documents.
        /// </summary>
        public ValidationDataContainer GetModifications(BackendLoginToken loginToken, Folder folder, Document doc, bool getLayoutChanges = false)
        {
            ValidationDataContainer dataContainer;

            if (doc != null)
            {
                List<FieldData> fields = doc.UpdateFields();
                dataContainer = new ValidationDataContainer(null, doc.Valid, doc.DisplayName, fields);
            }
            else
            {
                // With no document, the container reports valid, an empty display name and no
                // fields. Validate reports invalid in the same case.
                dataContainer = new ValidationDataContainer(null, true, "", new List<FieldData>());
            }

            // Batch-level checks use the step before the login's module step. Example: ModuleStep
            // 3 gives step 2.
            int batchFieldModuleStep = loginToken.ModuleStep - 1;
            dataContainer.FoldersModified = FolderLayout.GetFolderModifications(this, folder, batchFieldModuleStep);
            if (getLayoutChanges)
            {
                dataContainer.UpdateLayoutChanges(this);
            }
            dataContainer.NumDocs = XFolder.GetTotalDocumentCount();

            // Other login modules leave NumInvalidDocs at its default.
            switch (loginToken.LoginModule)
            {
                case LoginModule.Validation:
                    dataContainer.NumInvalidDocs = XFolder.GetInvalidDocumentCount(batchFieldModuleStep);
                    break;
                case LoginModule.Verification:
                    dataContainer.NumInvalidDocs = XFolder.GetNotVerifiedDocumentCount();
                    break;
            }
            return dataContainer;
        }

        /// <summary>
        /// Fires the script loaded events for a document and its folder, then, if asked, drops and
        /// reloads page data.
        /// </summary>
        public void LoadDocumentWithEvent(LoginModule loginModule, bool backgroundLoading, bool reloadDocument, Document doc, bool runDocumentLoadedEvent, Folder folder, bool runFolderLoadedEvent)
        {
            // Background loads suspend layout tracking so scripts run during prefetch are not
            // reported; interactive loads track this document.
            if (backgroundLoading)
            {
                ScriptLayoutChangeTracker.SuspendEvents();
            }
            else
            {
                ScriptLayoutChangeTracker.TrackLayoutChanges(doc.Id);
            }
            var docClassByDocument = this.Project.GetClassByNameWithoutException(doc.DocClassName);
            if (docClassByDocument != null && runDocumentLoadedEvent)
            {
                // The class setting decides whether form layout changes made by the loaded script
                // are reported. Its events are suspended here when they are not.
                if (!docClassByDocument.RunLoadedEventOnClick)
                {
                    ScriptLayoutChangeTracker.FormLayout.SuspendEvents();
                }
                docClassByDocument.FireScriptDocumentLoaded(doc.XDoc);
            }

            if (runFolderLoadedEvent)
            {
                // Folder must be non-null whenever runFolderLoadedEvent is true, because its level
                // selects the folder layout.
                var layoutByFolder = Project.GetFolderLayoutByLevel(folder.Level);
                if (!layoutByFolder.RunLoadedEventOnClick)
                {
                    ScriptLayoutChangeTracker.FolderLayout.SuspendEvents();
                }
                folder.FireFolderLoaded(Project);
            }

            // Without a reload, only the events run and the pages keep their loaded data.
            if (!reloadDocument)
            { return; }

            foreach (Page page in doc.Pages)
            {
                page.ClearData();
            }

            // Only the first page is reloaded, with the document's masked areas, and only in
            // Validation. A document without pages skips this step.
            if (doc.Pages.Count > 0 && loginModule == LoginModule.Validation)
            {
                Galtarix.Cascade.Project.CscMaskedAreas maskedAreas = doc.GetMaskedAreas(this);
                doc.Pages[0].LoadData(0, maskedAreas);
            }
        }

        /// <summary>
        /// Revalidates every loaded document that is still invalid with its class's field rules,
        /// then runs the project's batch-level validation.
        /// </summary>
        public void Validate(IBackendDataLayer backend, BackendLoginToken loginToken)
        {
            foreach (Document doc in GlobalDocumentIndexTable.Values)
            {
                if (doc.XDocInfo.IsDocumentLoaded && !doc.XDoc.Valid)
                {
                    try
                    {
                        this.Project.GetClassByName(doc.DocClassName).ValidateFields(backend, loginToken, this, doc);
                    }
                    catch (Exception) { } // no errors when validation fails
                }
            }

            // Casting through object makes this a runtime conversion to the project library's
            // folder type; a different runtime type would throw InvalidCastException.
            this.XFolder.ExecuteWithFolderAccessDenied(
                () => this.Project.CscProject.ValidateBatch((Galtarix.Cascade.Project.CscXFolder)(object)this.XFolder));
        }

        /// <summary>
        /// Decodes the client's values first, then applies the document fields, then the folder
        /// fields. The result carries the reclassify flag and both change counts.
        /// </summary>
        public SyncFieldsResult SynchronizeData(BackendLoginToken loginToken, Folder folder, Document doc, DocClass docClass, List<FieldData> changedFields)
        {
            Utils.DecodeChangedFields(changedFields);

            SyncFieldsResult syncResult = SynchronizeChangedClassAndDocumentFields(loginToken, doc, docClass, changedFields);
            syncResult.NumFolderFieldsChanged = SynchronizeFolderFields(folder, changedFields);
            return syncResult;
        }

        /// <summary>
        /// Applies client values to the document's fields under the given class, reclassifying
        /// first when the class name differs.
        /// </summary>
        public SyncFieldsResult SynchronizeChangedClassAndDocumentFields(BackendLoginToken loginToken, Document doc, DocClass docClass, List<FieldData> changedFields)
        {
            SyncFieldsResult returnValues = new SyncFieldsResult();

            // A null class returns an empty result: not reclassified and zero document fields
            // changed.
            if (docClass == null)
            {
                return returnValues;
            }

            try
            {
                // change class if necessary
                if (!doc.DocClassName.Equals(docClass.Name))
                {
                    // Case-sensitive name comparison; the result records whether the class change
                    // took place.
                    returnValues.IsReclassified = docClass.ChangeClass(BackendDataLayerLoader.CurrentIBackendDataLayer, loginToken, this, doc);
                }

                // suspend change tracker for field change events when form field values are synchronized with the document
                doc.ChangeTracker.SuspendEvents();

                if (changedFields != null)
                {
                    foreach (FieldData fieldData in changedFields)
                    {
                        // Folder fields are skipped here and handled by SynchronizeFolderFields.
                        if (!fieldData.IsFolder)
                        {
                            FieldDef fieldDef = docClass.Layout.FindFieldDefByname(fieldData.Name);
                            // Update field data for changed fields
                            if (fieldDef != null && doc.FindField(fieldData.Name).UpdateField(fieldData, fieldDef, doc, null))
                            {
                                // Counted only when the layout defines the field and UpdateField
                                // reports a change. The document must have a field of the same
                                // name.
                                returnValues.NumDocFieldsChanged++;
                            }
                        }
                    }
                }
            }
            finally
            {
                // The finally block resumes tracking even when reclassification or an update
                // throws, so the tracker is not left suspended.
                doc.ChangeTracker.ResumeEvents();

                // layout change event and DocumentLoaded event must be triggered manually after reclassification, because doc.SetXDocument does not call TrackLayoutChanges
                if (returnValues.IsReclassified)
                {
                    ScriptLayoutChangeTracker.TrackLayoutChanges(doc.Id);
                    docClass.FireScriptDocumentLoaded(doc.XDoc);
                }
            }

            return returnValues;
        }

        /// <summary>
        /// Returns how many folder fields changed. A null list gives 0.
        /// </summary>
        public int SynchronizeFolderFields(Folder folder, List<FieldData> changedFields)
        {
            int numFolderFieldsChanged = 0;
            if (changedFields == null)
            {
                return numFolderFieldsChanged;
            }

            try
            {
                folder.SuspendChangeTracker();
                FolderLayout folderLayout = null;
                foreach (FieldData fieldData in changedFields)
                {
                    if (fieldData.IsFolder)
                    {
                        // The folder layout is looked up once, and only when the list holds a
                        // folder field. Example: three changed fields, two of them folder fields
                        // and one accepted, returns 1.
                        if (folderLayout == null)
                        {
                            folderLayout = Project.GetFolderLayoutByLevel(folder.XFolder.Level);
                        }

                        FieldDef fieldDef = folderLayout.FindFieldDefByName(fieldData.Name);
                        // Update field data for changed fields
                        if (fieldDef != null && folder.FindField(fieldData.Name).UpdateField(fieldData, fieldDef, null, folder))
                        {
                            numFolderFieldsChanged++;
                        }
                    }
                }
            }
            finally
            {
                // Tracking resumes even if a lookup or update throws.
                folder.ResumeChangeTracker();
            }

            return numFolderFieldsChanged;
        }

        /// <summary>
        /// Applies each modified document sent by the client: fields and validation, reporting,
        /// statistics, online learning flags and rejection state, depending on the login module.
        /// </summary>
        public void SynchronizeChangedDocuments(BackendLoginToken loginToken, List<DocumentModified> changedDocs, bool allowRejection)
        {
            if (changedDocs == null)
            {
                return;
            }

            foreach (DocumentModified docModified in changedDocs)
            {
                DocClass docClass = null;
                // An unknown document id throws and stops the loop, leaving later documents
                // unapplied.
                Document doc = FindDocument(docModified.Id);
                // The flag is read before field sync, so the later branch can tell whether the
                // sync itself switched training on.
                bool specificOnlineEnabled = doc.SpecificOnlineEnabled;
                try
                {
                    // In Validation and Correction a missing class leaves docClass null; field
                    // sync then does nothing and field validation is skipped.
                    docClass = Project.GetClassByName(docModified.DocClassName);
                }
                catch (Exception) { if (loginToken.LoginModule == LoginModule.Verification) { throw; } } // No error when GetClassByName fails

                // Only documents with a loaded document object take part in field sync, validation
                // and reporting.
                if (doc.XDoc != null)
                {
                    switch (loginToken.LoginModule)
                    {
                        case LoginModule.Validation:
                            SyncFieldsResult syncFieldsResult = SynchronizeChangedClassAndDocumentFields(loginToken, doc, docClass, docModified.Fields);
                            // Passes no folder-field check and no layout changes, so document
                            // fields are validated only when the sync changed at least one.
                            Validate(loginToken, doc.ParentFolder, doc, docClass, false, false, false, syncFieldsResult, false);
                            ((Galtarix.Mailroom.Reporting.Session.Validation)loginToken.ReportingSession).Validate(doc.XDoc, "", "");
                            break;
                        case LoginModule.Verification:
                            docClass.SynchAndVerifyFields(BackendDataLayerLoader.CurrentIBackendDataLayer, loginToken, this, doc, docModified.Fields, false);
                            ((Galtarix.Mailroom.Reporting.Session.Verification)loginToken.ReportingSession).Verify(doc.XDoc);
                            break;
                        case LoginModule.Correction:
                            ((Galtarix.Mailroom.Reporting.Session.Correction)loginToken.ReportingSession).Correct(doc.XDoc);
                            break;
                    }
                }

                // Correction stops here: no statistics, learning or rejection updates.
                if (loginToken.LoginModule != LoginModule.Correction)
                {
                    doc.UpdateDocumentStatistics(docModified);

                    // The learning info file is written only when one of the four generic values
                    // differs. The document's comment must be non-null for this test.
                    if ((doc.GenericOnlineEnabled != docModified.GenericOnlineEnabled)
                        || (doc.GenericOnlineClassification != docModified.GenericOnlineClassification)
                        || (doc.GenericOnlineExtraction != docModified.GenericOnlineExtraction)
                        || (!doc.GenericOnlineLearningComment.Equals(docModified.GenericOnlineLearningComment)))
                    {
                        var info = new OnlineLearningInfoFile(doc.XDocInfo.FileName) { OnlineLearningInfoDto = { NtUser = loginToken.UserName } };
                        info.MarkForOnlineLearning(docModified.GenericOnlineEnabled,
                            docModified.GenericOnlineExtraction,
                            docModified.GenericOnlineClassification,
                            docModified.GenericOnlineLearningComment);

                        doc.GenericOnlineEnabled = docModified.GenericOnlineEnabled;
                        doc.GenericOnlineExtraction = docModified.GenericOnlineExtraction;
                        doc.GenericOnlineClassification = docModified.GenericOnlineClassification;
                        doc.GenericOnlineLearningComment = docModified.GenericOnlineLearningComment;
                    }

                    // Runs when the enabled flag changed, and also whenever it is already on, so
                    // an enabled document refreshes its learning data on every sync. The client's
                    // choice wins, but training that the field sync above turned on is kept.
                    if ((doc.SpecificOnlineEnabled != docModified.SpecificOnlineEnabled) || doc.SpecificOnlineEnabled)
                    {
                        // Example: training off before sync, on after sync, client sends off: true
                        // && (false || true) is true, so the document's on state is kept and sent
                        // back. Training on before and after, client sends off: true && (false ||
                        // false) is false, so the client's off is applied.
                        if (doc.SpecificOnlineEnabled && (docModified.SpecificOnlineEnabled || !specificOnlineEnabled))
                        {
                            doc.UpdateSpecificOnlineLearning(loginToken.UserName, doc.XDocInfo.FileName);
                            docModified.SpecificOnlineEnabled = doc.SpecificOnlineEnabled;
                        }
                        else
                        {
                            docModified.UpdateSpecificOnlineLearning(loginToken.UserName, doc.XDocInfo.FileName);
                            doc.SpecificOnlineEnabled = docModified.SpecificOnlineEnabled;
                        }
                    }

                    // Without permission to reject, rejection state is left as it is.
                    if (!allowRejection) { continue; }

                    if ((doc.Rejected != docModified.Rejected) || (!doc.RejectNote.Equals(docModified.RejectNote)))
                    {
                        doc.UpdateRejectionState(docModified.Rejected, docModified.RejectNote);
                    }
                }
            }
        }

        /// <summary>
        /// Applies client folder field values per folder. Validation syncs and then validates,
        /// Verification syncs and verifies at the previous step, and other modules do nothing.
        /// </summary>
        public void SynchronizeChangedFolders(BackendLoginToken loginToken, List<FolderModified> changedFolders)
        {
            if (changedFolders == null) { return; }

            foreach (FolderModified folderModified in changedFolders)
            {
                // An unknown folder id throws and stops the loop.
                Folder folder = FindFolder(folderModified.Id);

                switch (loginToken.LoginModule)
                {
                    case LoginModule.Validation:
                        var syncfields = new SyncFieldsResult() { NumFolderFieldsChanged = SynchronizeFolderFields(folder, folderModified.Fields) };
                        // Passing true for both folder flags makes Validate always revalidate the
                        // folder fields; no document is given.
                        Validate(loginToken, folder, null, null, true, true, false, syncfields, false);
                        break;

                    case LoginModule.Verification:
                        FolderLayout.SynchAndVerifyFields(this, folder, null, folderModified.Fields, loginToken.ModuleStep - 1, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs document and folder validation as needed and builds the reply container. Document
        /// fields are validated when the call is not a folder-field check on a folder field or when
        /// the sync changed document fields.
        /// </summary>
        public ValidationDataContainer Validate(BackendLoginToken loginToken, Folder folder, Document doc, DocClass docClass, bool checkIsFolderField, bool isFolderField, bool skipValidation, SyncFieldsResult syncResult, bool getLayoutChanges = true)
        {
            ValidationDataContainer dataContainer;

            int batchFieldModuleStep = loginToken.ModuleStep - 1;

            if (doc != null)
            {
                if (!skipValidation && docClass != null)
                {
                    // Example: checkIsFolderField true and isFolderField false validates the
                    // document even with zero changed fields; both true validates only if
                    // NumDocFieldsChanged is above 0.
                    if ((checkIsFolderField && !isFolderField) || syncResult.NumDocFieldsChanged > 0)
                    {
                        docClass.ValidateFields(BackendDataLayerLoader.CurrentIBackendDataLayer, loginToken, this, doc);
                    }
                }

                List<FieldData> fields = doc.UpdateFields();
                // Also reports whether specific training is on for the document.
                dataContainer = new ValidationDataContainer(null, doc.Valid, doc.DisplayName, fields) { DocExtractionTrainingEnabled = doc.SpecificOnlineEnabled };
            }
            else
            {
                // With no document the container reports invalid, an empty name and no fields.
                dataContainer = new ValidationDataContainer(null, false, string.Empty, new List<FieldData>());
            }


            // Folder fields are revalidated when the document is valid, or valid for this step, or
            // the change was to folder fields; otherwise only the folder changes are collected.
            // When doc.Valid is false, XDoc must be non-null.
            if ((doc != null && (doc.Valid || doc.XDoc.get_ValidForInstance(batchFieldModuleStep))) || ((checkIsFolderField && isFolderField) || syncResult.NumFolderFieldsChanged > 0))
            {
                dataContainer.FoldersModified = FolderLayout.ValidateFields(this, folder, batchFieldModuleStep);
            }
            else
            {
                dataContainer.FoldersModified = FolderLayout.GetFolderModifications(this, folder, batchFieldModuleStep);
            }

            if (getLayoutChanges)
            {
                dataContainer.UpdateLayoutChanges(this);
            }

            dataContainer.NumDocs = XFolder.GetTotalDocumentCount();
            // Unlike GetModifications, the invalid count here always comes from the validation
            // step, whatever the login module.
            dataContainer.NumInvalidDocs = XFolder.GetInvalidDocumentCount(batchFieldModuleStep);
            dataContainer.DocReclassified = syncResult.IsReclassified;
            return dataContainer;
        }

        /// <summary>
        /// Reports every document and then the root folder to the notifier.
        /// </summary>
        public void Save(BackendLoginToken loginToken)
        {
            CscXFolder folder = this.XFolder;

            int globalDocIndex = folder.NextGlobalDocIndex;
            // Example: NextGlobalDocIndex 4 with 3 documents requests global indexes 4, 5 and 6.
            for (int i = 0, n = folder.GetTotalDocumentCount(); i < n; i++)
            {
                CscXDocInfo docInfo = folder.GetDocInfoByGlobalIndex(globalDocIndex++);
                BackendNotifier.DocumentChanged(loginToken, this, docInfo);
            }

            BackendNotifier.FolderChanged(loginToken, this, this.RootFolder, true, null);
        }

        /// <summary>
        /// Runs a form or folder button script against a document and returns the resulting
        /// changes.
        /// </summary>
        public ValidationDataContainer HandleCustomButtonClick(BackendLoginToken loginToken, string docId, string className, List<FieldData> changedFields, string buttonName, bool isFolderButton)
        {
            Document doc = FindDocument(docId);
            DocClass docClass = Project.GetClassByName(className);
            Folder folder = doc.ParentFolder;
            // Client values are applied before the script runs, so the script sees the edits the
            // user made.
            SynchronizeData(loginToken, folder, doc, docClass, changedFields);
            // Reclassify tracking brackets the script, and the layout tracker is pointed at this
            // document so layout changes made by the script are reported.
            ReclassifyTracker.StartTracking(docId);
            ScriptLayoutChangeTracker.TrackLayoutChanges(docId);
            if (isFolderButton)
            {
                var folderLayout = Project.GetFolderLayoutByLevel(folder.XFolder.Level);
                folderLayout.FireScriptButtonClicked((object)folder.XFolder as Galtarix.Cascade.Project.CscXFolder, buttonName);
            }
            else
            {
                docClass.FireScriptButtonClicked((object)doc.XDoc as Galtarix.Cascade.Project.CscXDocument, buttonName);
            }

            // Passed by ref, so docClass may be replaced when the script reclassified the
            // document. The validation below uses the updated class.
            ReclassifyTracker.EndTracking(ref docClass, this, doc);

            if (doc.ChangeTracker.ValidateRequired)
            {
                docClass.ValidateFields(BackendDataLayerLoader.CurrentIBackendDataLayer, loginToken, this, doc);
            }

            // Requests layout changes so the client gets the script's layout updates along with
            // the field changes.
            ValidationDataContainer dataContainer = this.GetModifications(loginToken, doc.ParentFolder, doc, true);
            dataContainer.UpdateDocReclassifiedByScript(this, doc);

            BackendNotifier.DocumentChanged(loginToken, this, doc, false, dataContainer);
            BackendNotifier.FolderChanged(loginToken, this, folder, false, dataContainer);
            return dataContainer;
        }

        /// <summary>
        /// The page index must be valid for the document's page list. Page data with masked areas
        /// is loaded only in Validation.
        /// </summary>
        public Page GetPageFromDocument(LoginModule loginModule, string docId, int indexOfPage)
        {
            Document doc = this.FindAndLoadDocument(docId);

            Page page = doc.Pages[indexOfPage];
            if (loginModule == LoginModule.Validation)
            {
                var maskedAreas = doc.GetMaskedAreas(this);
                page.LoadData(indexOfPage, maskedAreas);
            }

            return page;
        }

        /// <summary>
        /// Loads the document and fires its events. The document object itself is returned only on
        /// reload; the modifications are always returned.
        /// </summary>
        public DocumentDataContainer GetDocumentFromBatch(BackendLoginToken loginToken, string docId, bool reloadDoc, bool backgroundLoading, bool runDocLoadedEvent, bool runFolderLoadedEvent)
        {
            Document doc = this.FindAndLoadDocument(docId);
            Folder folder = doc.ParentFolder;
            this.LoadDocumentWithEvent(loginToken.LoginModule, backgroundLoading, reloadDoc, doc, runDocLoadedEvent, folder, runFolderLoadedEvent);

            var data = new DocumentDataContainer();
            data.Doc = reloadDoc ? doc : null;
            data.Data = GetModifications(loginToken, folder, doc, true);

            // Init Masking
            if (loginToken.LoginModule == LoginModule.Validation)
            {
                ((Galtarix.Mailroom.Reporting.Session.Validation)loginToken.ReportingSession).InitFields(doc.XDoc);
            }

            return data;
        }

        /// <summary>
        /// Renders one page as an image stream and also reports the page's source file name.
        /// </summary>
        public MemoryStream GetPageImage(BackendLoginToken loginToken, string pageId, int imageExpirationTime, bool handleImagesBitonal, ImageResolution imgRes, float zoomLevel, out string sourceFilename)
        {
            // The page id resolves through its token to the document and page index; the document
            // is loaded first if needed.
            PageToken token = this.FindPage(pageId);
            Document doc = this.FindAndLoadDocument(token.DocId);
            Page page = doc.Pages[token.PageIndex];

            // Get sourceFilename from local page variable (temporarily stored sourcename to split and joint pages)
            // Not needed for GetPageFromDocument(), because sourceFilename cannot be changed after the page is loaded
            sourceFilename = page.SourceFilename;

            var imageBitmap = Imaging.GetPageImage(doc.XDoc, token.PageIndex, page.ImageWidth, page.ImageHeight, zoomLevel, handleImagesBitonal, imgRes, this.Project.CscProject.ColorConversion);
            // Recording the page after it is rendered may evict the oldest entry and unload that
            // page's or document's images.
            this.CachePage(token.DocId, page);

            if (loginToken.LoginModule == LoginModule.Validation)
            {
                var maskingSettings = doc.GetMaskingSettings(this);
                if (maskingSettings != null)
                {
                    // Masking is drawn on the bitmap before it becomes a stream, so in Validation
                    // the stream never holds unmasked areas.
                    Imaging.ApplyMasking(imageBitmap, maskingSettings, token.PageIndex, zoomLevel, page.XResolution, page.YResolution);
                }
            }

            var imageStream = Imaging.GetImageStream(imageBitmap, imageExpirationTime);
            // The bitmap may be a COM object or a managed disposable; each kind is released the
            // way it needs.
            if (Marshal.IsComObject(imageBitmap))
                Marshal.FinalReleaseComObject(imageBitmap);
            else
                imageBitmap.Dispose();
            return imageStream;
        }

        /// <summary>
        /// Order matters: close event, save notifications, reporting close, then backend suspend.
        /// ModInfo is passed by ref, so the close event can update it.
        /// </summary>
        public void Suspend(BackendLoginToken loginToken)
        {
            BatchManagement.RaiseEventBatchClosed(loginToken, this.ChangesInfo, Project.CscProject, this.XFolder, Galtarix.Cascade.Project.CscBatchCloseMode.Suspend, ref BackendBatchToken.ModInfo);

            this.Save(loginToken);

            // signal to finish reporting
            loginToken.ReportingSession.CloseBatch(this.XFolder, BatchState.PreviewBackend);

            BackendDataLayerLoader.CurrentIBackendDataLayer.SuspendBatch(loginToken, this.BackendBatchToken, this.XFolder);
        }

        /// <summary>
        /// Each client update below points the layout tracker at the document before forwarding the
        /// value, so the change is tied to that document's form.
        /// </summary>
        public void UpdateSelectedRowIndexes(string docId, string tableFieldName, int[] rowIndexes)
        {
            this.ScriptLayoutChangeTracker.TrackLayoutChanges(docId);
            this.ScriptLayoutChangeTracker.FormLayout.ScriptUpdateSelectedRowIndexFromClient(tableFieldName, rowIndexes);
        }

        public void UpdatePageIndex(string docId, int pageIndex)
        {
            this.ScriptLayoutChangeTracker.TrackLayoutChanges(docId);
            this.ScriptLayoutChangeTracker.FormLayout.ScriptDocViewerUpdateActivePageIndexFromClient(pageIndex);
        }

        public void UpdateZoomSettings(double zoomValue, int zoomMode)
        {
            // Unlike its neighbours, this does not call TrackLayoutChanges first.
            this.ScriptLayoutChangeTracker.FormLayout.ScriptDocViewerUpdateZoomSettingsFromClient(zoomValue, zoomMode);
        }

        public void UpdateActiveTabIndex(string docId, int activeTabIndex)
        {
            this.ScriptLayoutChangeTracker.TrackLayoutChanges(docId);
            this.ScriptLayoutChangeTracker.FormLayout.ScriptTabActivateFromClient(activeTabIndex);
        }

        public void UpdateGroupState(string docId, string groupName, bool groupIsFolder, bool isExpanded)
        {
            // The tracker takes the document id itself, together with whether the group belongs to
            // the folder or the form.
            this.ScriptLayoutChangeTracker.UpdateGroupState(docId, groupName, groupIsFolder, isExpanded);
        }
    }
}
