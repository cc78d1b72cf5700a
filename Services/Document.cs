/*
 * Wraps one captured document for the web service and exposes its pages, fields, annotations,
 * validity and rejection state in the current login module. The constructor caches cheap values
 * from the CscXDocInfo: validity, class name, one Page per image, read-only flag and rejection
 * marks. It also registers each page with the batch. LoadData opens the full CscXDocument later,
 * initialises the pages from it and then loads class and field data, which sets the display name,
 * rebuilds fields and annotations and recomputes Valid. Validation, Verification and Correction
 * each pick their own field loader and validity rule. Rejection state round-trips through the XDoc
 * XValues.
 */
using System;
using System.Collections.Generic;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services.Resources;
using Galtarix.Mailroom.NewSamples;
using Galtarix.Mailroom.Reporting;
using Galtarix.Mailroom.Common;
using Galtarix.GALNEREL.Services.Properties;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.Services
{
    [DataContract]
    public partial class Document: DocumentBase
    {
        /// <summary>
        /// Backing field for XDoc; LoadClassAndFieldData and ReloadClassAndFieldData read it
        /// directly, so both need LoadData to have run first.
        /// </summary>
        private CscXDocument xDoc;
        private LoginModule _loginModule;
        /// <summary>
        /// Zero-based layout instance passed to get_ValidForInstance; moduleStep 1 gives instance
        /// 0.
        /// </summary>
        private int _layoutInstance;

        /// <summary>
        /// Backing store for DisplayName; empty until the constructor copies the XDocInfo display
        /// name.
        /// </summary>
        protected string _displayName = string.Empty;

        /// <summary>
        /// Encoded display name
        /// </summary>
        [DataMember(Name="enDisplayName")]
        public string EncodedDisplayName { get; set; }

        /// <summary>
        /// Is the document read only.
        /// </summary>
        [DataMember(Name="readOnly")]
        public bool ReadOnly { get; protected internal set; }

        /// <summary>
        /// Are the document fields valid
        /// </summary>
        [DataMember(Name="valid")]
        public bool Valid { get; private set; }

        /// <summary>
        /// Document pages.
        /// </summary>
        [DataMember(Name = "pages")]
        public List<Page> Pages { get; private set; }

        /// <summary>
        /// Parent Folder
        /// </summary>
        public Folder ParentFolder { get; set; }


        /// <summary>
        /// Convenience property to access the DisplayName variable in DocumentBase.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// XDoc information object
        /// </summary>
        public CscXDocInfo XDocInfo { get; private set; }

        /// <summary>
        /// Change Tracker object.
        /// </summary>
        public DocumentChangeTracker ChangeTracker { get; private set; }

        /// <summary>
        /// XDoc object
        /// </summary>
        public CscXDocument XDoc 
        {
            get
            {
                return this.xDoc;
            }
            private set
            {
                // Suspends change events so that swapping or clearing the loaded document is not
                // reported as a user change; this needs ChangeTracker to exist before XDoc is ever
                // assigned.
                ChangeTracker.SuspendEvents();
                xDoc = value;
                ChangeTracker.ResumeEvents();
            }
        }

        /// <summary>
        /// Returns the count of correction fields to be displayed in the document.
        /// </summary>
        public int CorrectionFieldCount 
        { 
            get
            {
                // Read from XDocInfo rather than from Fields, so it is available before LoadData
                // has loaded any fields.
                return this.XDocInfo.CorrectionFieldsCount;
            }
        }

        /// <summary>
        /// Document constructor.
        /// </summary>
        public Document(LoginModule loginModule, Int32 moduleStep, Batch batch, Folder folder, CscXDocInfo xdocInfo)
        {
            _loginModule = loginModule;
            // moduleStep is one-based, the layout instance zero-based.
            _layoutInstance = moduleStep - 1;

            //Create new xDoc
            this.XDocInfo = xdocInfo;
            this.DisplayName = XDocInfo.Displayname;
            // Provisional name only; LoadClassAndFieldData later calls setDisplayName, which may
            // replace it with a template-based name.
            this.EncodedDisplayName = BatchService.EncodeValue(XDocInfo.Displayname);

            //Create a page list.
            this.Pages = new List<Page>();
            this.ParentFolder = folder;

            // Created before anything can assign XDoc, because the XDoc setter calls into the
            // tracker.
            this.ChangeTracker = new DocumentChangeTracker(this);
            // Needs XDocInfo and the empty Pages list set above, since it fills Pages and
            // registers each page with the batch.
            loadDataFromXdocInfo(batch);
            //load OL data
            if (loginModule == LoginModule.Validation)
            {
                // Online learning flags are read only in the Validation module; in other modules
                // they keep their defaults.
                loadOnlineLearningData();
            }
        }

        /// <summary>
        /// Reset xdoc so that corrections will be removed.
        /// </summary>
        public void Reset()
        {
            // Dropping the loaded XDoc makes the next LoadData reload it from XDocInfo.XDocument,
            // so edits held only in the old object are discarded.
            this.XDoc = null;
        }

        /// <summary>
        /// Resets the document back to a pre load state.
        /// </summary>
        public void Clear()
        {
            if (this.XDoc != null && this.XDoc.CDoc != null)
            {
                // Images are unloaded through the old CDoc before Reset drops the only reference
                // to it here.
                this.XDoc.CDoc.UnloadImages();
            }
            this.Reset();

            // Each field and page is cleared before its list is emptied, so per-item data is
            // released and not just unlinked.
            foreach (FieldData fd in this.Fields)
            {
                fd.Clear();
            }

            this.Fields.Clear();

            foreach (Page page in this.Pages)
            {
                page.Clear();
            }

            this.Pages.Clear();

            // Called last, after all lists are empty; this method has no matching ResumeEvents.
            this.ChangeTracker.SuspendEvents();
        }



        /// <summary>
        /// Does nothing when an XDoc is already loaded, so calling it twice is cheap; after Reset
        /// or Clear it loads again.
        /// </summary>
        public void LoadData(Project project)
        {
            // if the xdoc was already loaded then do nothing
            if (this.XDoc != null)
            {
                return;
            }

            this.XDoc = this.XDocInfo.XDocument;
            int i = 0;
            // Pages[i] is paired with CDoc.Pages[i] by position, so the XDoc must have at least as
            // many pages as XDocInfo.PageCount reported when Pages was built.
            foreach (Page page in this.Pages)
            {
                //Something is not setup correctly in the ALM SchemaBuilder.
                //This Initializes our Pages when no words exist.
                if (this.XDoc.Representations.Count == 0) {
                    page.InitPage(this.XDoc.CDoc.Pages[i]);
                }
                else {
                    page.InitPage(this.XDoc.CDoc.Pages[i], this.XDoc.Pages[i].Words);
                }
                i++;
            }

            // Uses the default forceFireDocumentLoadedEvent of false, so the first load never
            // fires the script document-loaded event.
            this.LoadClassAndFieldData(project);

        }

        /// <summary>
        /// (re)loads the extraction class and field data from the XDoc into this.Fields
        /// </summary>
        public DocClass ReloadClassAndFieldData(Project project)
        {
            // Compared before LoadClassAndFieldData overwrites DocClassName; for example a stored
            // class "A" and an XDoc class "B" gives true and the event fires.
            bool forceFireDocumentLoadedEvent = (this.DocClassName != this.xDoc.ExtractionClass); // If the class changed, fire the event.

            return this.LoadClassAndFieldData(project, forceFireDocumentLoadedEvent);
        }

        /// <summary>
        /// Loads the extraction class and field data from the XDoc into this.Fields
        /// </summary>
        private DocClass LoadClassAndFieldData(Project project, bool forceFireDocumentLoadedEvent = false)
        {
            // The class name always comes from the loaded XDoc, which can differ from the XDocInfo
            // value cached by the constructor.
            this.DocClassName = this.xDoc.ExtractionClass;
            this.setDisplayName();

            DocClass foundClass = null;
            // A failed class lookup is rethrown only in Verification and Correction; in other
            // modules foundClass stays null, the fields are left as they were, and annotations and
            // Valid are still refreshed.
            try
            {
                foundClass = project.GetClassByName(this.DocClassName);
            }
            catch (Exception ex)
            {
                if (_loginModule == LoginModule.Verification || _loginModule == LoginModule.Correction)
                    throw ex;                
            }

            // Only fire event if the class is different.
            if (forceFireDocumentLoadedEvent && foundClass != null)
            {
                foundClass.FireScriptDocumentLoaded(XDoc);
            }
           
            if (foundClass != null)
            {
                this.ReloadFieldsFromXdoc(foundClass);
            }

            // Runs whether or not the class was found, and needs XDoc loaded.
            this.UpdateAnnotations();

            this.UpdateValid();

            return foundClass;
        }

        /// <summary>
        /// (re)loads the external rule results or correction fields from the XDoc into this.Fields
        /// </summary>
        public void ReloadFieldsFromXdoc(DocClass docClass)
        {
            // Validation and Verification share one loader; Correction keeps only
            // correction-visible fields; any other module leaves the fields untouched.
            switch (_loginModule)
            {
                case LoginModule.Validation:
                case LoginModule.Verification:
                    loadFieldsFromXdoc(docClass);
                    break;
                case LoginModule.Correction:
                    loadCorrectionFieldsFromXdoc(docClass);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the extraction results
        /// </summary>
        /// <returns>A list of the fields that have changed</returns>
        public List<FieldData> UpdateFields()
        {
            // Only fields flagged Dirty are reloaded and returned, so the list is empty when
            // nothing changed; Valid is recomputed either way.
            List<FieldData> changedFields = new List<FieldData>();

            foreach (FieldData fd in this.Fields)
            {
                if (fd.Dirty)
                {
                    fd.LoadFieldData(_loginModule, this);
                    changedFields.Add(fd);
                }
            }

            this.UpdateValid();

            return changedFields;
        }

        /// <summary>
        /// Updates the valid state of the document
        /// </summary>
        /// <returns>New value of valid</returns>
        public Boolean UpdateValid()
        {
            // Same per-module rule as loadDataFromXdocInfo, but read from the loaded XDoc instead
            // of XDocInfo; Correction and any other module always count as valid.
            switch (_loginModule)
            {
                case LoginModule.Validation:
                    Valid = XDoc.get_ValidForInstance(_layoutInstance);
                    break;
                case LoginModule.Verification:
                    Valid = XDoc.Verified;
                    break;
                case LoginModule.Correction:
                default:
                    Valid = true;
                    break;
            }
            return Valid;
        }

        /// <summary>
        /// Syncronizes the document in XDoc with the fields in this.Fields
        /// </summary>
        public void SynchroniseXDocWithFields(List<FieldDataCorrection> newFields)
        {
            foreach (FieldDataCorrection newField in newFields)
            {
                // Each incoming field must match, by name, a field already in FieldDictionary as
                // built by loadCorrectionFieldsFromXdoc; an unknown name throws from FindField.
                FieldDataCorrection oldField = FindField(newField.Name) as FieldDataCorrection;
                oldField.UpdateField(this, newField);
            }
        }

        /// <summary>
        /// Updates the page
        /// </summary>
        /// <param name="pageIndex"></param>
        public void UpdatePage(int pageIndex)
        {
            // pageIndex must be a valid index into Pages and into the XDoc page lists; the page is
            // rebuilt from the current XDoc before its data is loaded.
            Page page = this.Pages[pageIndex];

            //Something is not setup correctly in the ALM SchemaBuilder.
            //This Initializes our Pages when no words exist.
            if (this.XDoc.Representations.Count == 0) {
                page.InitPage(this.XDoc.CDoc.Pages[pageIndex]);
            }
            else {
                page.InitPage(this.XDoc.CDoc.Pages[pageIndex],this.XDoc.Pages[pageIndex].Words);
            }

            page.LoadData(pageIndex);
        }

        /// <summary>
        /// Updates the correction statistcs
        /// </summary>
        public void UpdateCorrectionStatistics(List<FieldDataCorrection> fields)
        {
            // Totals are summed over all given fields, and earliestStart keeps the smallest start
            // time, with 0 meaning none seen yet; start times 500, 300, 400 give 300.
            int totalKeySTrokes = 0;
            int totalTime = 0;
            long earliestStart = 0;

            // Calculate document level stats
            foreach (FieldDataCorrection field in fields)
            {
                // A field's keystrokes are also written to its own statistic when one exists by
                // that name; fields without one still count toward the totals.
                CscFieldStatistic csc_fieldStats = this.XDocInfo.ActiveSessionStatistics.FieldStatistics.get_ItemByName(field.Name) as CscFieldStatistic;
                if (csc_fieldStats != null)
                {
                    csc_fieldStats.Keystrokes = field.KeyStrokes;
                }

                totalKeySTrokes += field.KeyStrokes;
                totalTime += field.Time;

                if (earliestStart == 0 || earliestStart > field.StartTime)
                {
                    earliestStart = field.StartTime;
                }
            }

            // Totals go to the model statistics first, then the same values are written into the
            // active session statistics of the XDocInfo.
            CorrectionStats.Update(earliestStart, totalTime, totalKeySTrokes);  // Update model CorrectionStats so it's exposed correctly to the API

            {
                CscUsrStatistic actStats = this.XDocInfo.ActiveSessionStatistics;
                actStats.TimeSpan = totalTime;
                actStats.Keystrokes = totalKeySTrokes;
            }
        }

        public FieldData FindField(string fieldName)
        {
            // Fields are looked up by name in FieldDictionary; a missing name throws an
            // ApplicationException built from a resource message instead of returning null.
            if (!FieldDictionary.ContainsKey(fieldName))
            {			
                throw new ApplicationException(string.Format(Resource.Error_Message_CannotFindField, fieldName));
            }
            return FieldDictionary[fieldName];    
		}

        /// <summary>
        /// Find an annotation by ID
        /// </summary>
        /// <param name="annotationID"></param>
        /// <returns></returns>
        public Annotation FindAnnotation(string annotationID, bool throwException)
        {
            // Linear search by ID that returns the first match; with throwException false a
            // missing ID yields null.
            Annotation foundAnnotation = null;

            foreach (Annotation a in this.Annotations)
            {
                if (a.ID.Equals(annotationID))
                {
                    foundAnnotation = a;
                    break;
                }
            }

            if (foundAnnotation == null && throwException)
            {
                throw new ApplicationException(string.Format(Resource.Error_Message_CannotFindAnnotation, annotationID));
            }
            
            return foundAnnotation;
        }

        /// <summary>
        /// Find the index of an annotation
        /// </summary>
        public int FindAnnotationIndex(Annotation annotation, bool throwException)
        {
            // Matches by content rather than by reference: author, timestamp, text, page index,
            // left and top must all be equal, and the first such XDoc annotation wins.
            CscXDocAnnotations annotations = this.XDoc.Annotations;
            int numAnnotations = annotations.Count;
                    
            int i = 0;
            CscXDocAnnotation fromAnn = annotation.cscAnnotation;
            CscXDocAnnotation theAnn =  fromAnn;

            for (; i < numAnnotations; ++i)
            {
                theAnn = annotations[i];
                if (fromAnn.Author.Equals(theAnn.Author))
                    if (fromAnn.TimeStamp.Equals(theAnn.TimeStamp))
                        if (fromAnn.Text.Equals(theAnn.Text))
                            if (fromAnn.PageIndex.Equals(theAnn.PageIndex))
                                if (fromAnn.Left.Equals(theAnn.Left))
                                    if (fromAnn.Top.Equals(theAnn.Top))
                                        break;
            }

            // The loop leaves i equal to numAnnotations only when nothing matched, so any smaller
            // value is the found index.
            if (i != numAnnotations)
            {
                return i;
            }

            // A missing annotation is reported as a converted service error with code 437,
            // wrapping an ApplicationException with the same message; otherwise -1 is returned.
            if (throwException)
            {
                // throw the old-school deprecated style exception too.
                throw ServiceErrorHandler.ProcessAndConvertException(437, string.Format(Resource.Error_Message_CannotFindAnnotation, annotation.ID), new ApplicationException(string.Format(Resource.Error_Message_CannotFindAnnotation, annotation.ID))); 
            }

            return -1;            
        }

        /// <summary>
        /// Updates the rejection state of the document
        /// </summary>
        /// <param name="rejected">The new rejection state</param>
        /// <param name="enRejectionNote">The encoded rejection note</param>
        public void UpdateRejectionState(bool rejected, string enRejectionNote)
        {
            // When AllowRejection is off the call has no effect at all, not even on the local
            // state.
            if (Settings.Default.AllowRejection)
            {
                this.Rejected = rejected;
                // The note arrives encoded, is stored decoded and re-encoded into
                // EncodedRejectNote; clearing the rejection empties both.
                this.RejectNote = (rejected ? BatchService.DecodeValue(enRejectionNote) : string.Empty);
                this.EncodedRejectNote = (rejected ? BatchService.EncodeValue(this.RejectNote) : string.Empty);
                // Writes the new state into the XDoc XValues so that it persists with the
                // document.
                synchronizeRejectionToXDoc();
            }
        }

        /// <summary>
        /// Updates the document annotation data so that it matches the XDoc
        /// </summary>
        public List<Annotation> UpdateAnnotations()
        {
            // Annotations are currently only applicable in the classification and verification moduels.
            if ((_loginModule == LoginModule.Validation) ||
                (_loginModule == LoginModule.Verification))
            {
                Annotations.Clear();

                int annotationCount = this.XDoc.Annotations.Count;

                for (int i = 0; i < annotationCount; i++)
                {
                    this.Annotations.Add(new Annotation(XDoc.Annotations[i]));
                }
            }
            return this.Annotations;            
        }
        
        /// <summary>
        /// Updates the FocusTime and Keys count stats on the CscUserStat
        /// </summary>
        /// <param name="changedDoc"></param>
        public void UpdateDocumentStatistics(DocumentModified changedDoc)
        {
            // Overwrites the session counters with the client-reported totals rather than adding
            // to them.
            CscUsrStatistic cscUsrStats = XDocInfo.ActiveSessionStatistics;
            cscUsrStats.Keystrokes = changedDoc.KeysCount;
            cscUsrStats.TimeSpan = changedDoc.FocusTime;
        }

        /// <summary>
        /// Caches document data from the XDocInfo that requires pass during the first page.
        /// </summary>
        private void loadDataFromXdocInfo(Batch batch)
        {


            // XDoc is not loaded yet, so validity comes from XDocInfo; UpdateValid later
            // recalculates it from the loaded XDoc.
            switch (_loginModule)
            {
                case LoginModule.Validation:
                    Valid = XDocInfo.get_ValidForInstance(_layoutInstance);
                    break;
                case LoginModule.Verification:
                    Valid = XDocInfo.Verified;
                    break;
                case LoginModule.Correction:
                default:
                    Valid = true;
                    break;
            }
            this.DocClassName = XDocInfo.ExtractionClass;
            // A new GUID is generated on every construction, and the page tokens below refer to
            // it, so it must be set before the page loop.
            this.Id = Utils.GenerateGUID().ToString();

            for (int pageIndex = 0; pageIndex < XDocInfo.PageCount; pageIndex++)
            {
                // One Page per image in XDocInfo, each registered with the batch under its own
                // Guid with a token holding this document Id and the zero-based page index.
                Page newPage = new Page(XDocInfo.get_ImageFilename(pageIndex));
                this.Pages.Add(newPage);
                batch.AddPage(newPage.Guid.ToString(), new PageToken(this.Id, pageIndex));
            }

            // The document is read-only when its page structure is read-only in XDocInfo.
            this.ReadOnly = XDocInfo.IsPageStructureReadOnly;
            // Must follow the page loop because it marks rejected pages by index into Pages.
            this.synchronizeRejectionFromXDoc();
        }

        /// <summary>
        /// Metod for synchronizing the document rejection state with the XDoc-object
        /// </summary>
        private void synchronizeRejectionFromXDoc()
        {
            // A document counts as rejected when the key is present; this method only sets
            // rejection and never clears it.
            CscXValues values = this.XDocInfo.XValues;

            if (values.get_ItemExists(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT))
            {
                this.Rejected = true;
                this.RejectNote = values.get_Item(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT_NOTE);
                this.EncodedRejectNote = BatchService.EncodeValue(this.RejectNote);
            }

            for (int i = 0; i < Pages.Count; i++)
            {
                // Page keys use a one-based suffix, so Pages[0] is checked under the page key
                // followed by "1".
                if (values.get_ItemExists(StringConstants.XVALUEKEY_AC_REJECTED_PAGE + (i + 1)))
                {
                    // Set when at least one page has a rejection key.
                    hasRejectedPages = true;
                    Page page = Pages[i];
                    page.Rejected = true;
                    page.RejectNote = values.get_Item(StringConstants.XVALUEKEY_AC_REJECTED_PAGE_NOTE + (i + 1));
                }
            }
        }

        /// <summary>
        /// Metod for synchronizing the document rejection state with the XDoc-object
        /// </summary>
        private void synchronizeRejectionToXDoc()
        {
            CscXValues values = this.XDocInfo.XValues;

            // Rejection writes "1" and the note; un-rejecting deletes only keys that exist.
            // Page-level keys are not touched here.
            if (Rejected)
            {
                values.Set(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT, "1");
                values.Set(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT_NOTE, RejectNote);
            }
            else
            {
                if (values.get_ItemExists(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT))
                {
                    values.Delete(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT);
                }
                if (values.get_ItemExists(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT_NOTE))
                {
                    values.Delete(StringConstants.XVALUEKEY_AC_REJECTED_DOCUMENT_NOTE);
                }
            }
        }

        /// <summary>
        /// Sets the Display field in the document.
        /// </summary>
        protected internal void setDisplayName()
        {
            // Uses the XDocInfo class, not the loaded XDoc class, to choose a template.
            string rootClassification = XDocInfo.ExtractionClass;
            string displayTextTemplate = null;
            Batch curBatch = BatchService.GetBatchFromSession(null);
            // Without a batch in the session there is no template, so the fallbacks below apply.
            if (curBatch != null)
            {
                SortedList<String, String> displayTextTemplates = curBatch.DisplayTextTemplatesPerClass;
                // A class-specific template wins; otherwise the entry under the empty key serves
                // as the default template.
                if (displayTextTemplates.ContainsKey(rootClassification))
                {
                    displayTextTemplate = displayTextTemplates[rootClassification];
                }
                else
                {
                    if (displayTextTemplates.ContainsKey(""))
                    {
                        displayTextTemplate = displayTextTemplates[""];
                    }
                }
            }

            string displayName = string.Empty;
            if (displayTextTemplate != null)
            {
                displayName = HelperFunctions.GetDisplayTextForDocument(displayTextTemplate, XDocInfo,  false);
            }
            else
            {
                if (!string.IsNullOrEmpty(XDocInfo.Displayname))
                {
                    displayName = XDocInfo.Displayname;
                }
                else
                {
                    // Last fallback is the one-based folder position plus the class; IndexInFolder
                    // 2 with class "Invoice" gives "3: Invoice".
                    displayName = string.Format("{0}{1}{2}", (XDocInfo.IndexInFolder + 1), ": ", rootClassification);
                }
            }

            this.DisplayName = displayName;
            // DisplayName and its encoded form are always set together.
            this.EncodedDisplayName = BatchService.EncodeValue(displayName);
        }

        /// <summary>
        /// Loads the fields from the xdoc
        /// </summary>
        private void loadFieldsFromXdoc(DocClass docClass)
        {
            // Rebuilt from scratch; XDoc fields without a matching definition in the class layout
            // are skipped.
            this.FieldDictionary.Clear();

            int fieldCount = this.XDoc.Fields.Count;

            for (int fieldIndex = 0; fieldIndex < fieldCount; fieldIndex++)
            {
                CscXDocField field = this.XDoc.Fields[fieldIndex];
                FieldDef fieldDef = docClass.Layout.FindFieldDefByname(field.Name);
                if (fieldDef != null)
                {
                    // Table fields get the constructor that takes the FieldTable definition; all
                    // other styles pass only the style.
                    FieldData fieldData = fieldDef.FieldStyle == FieldDefStyle.Table
                                              ? new FieldData(_loginModule, this, field, fieldDef as FieldTable)
                                              : new FieldData(_loginModule, this, field, fieldDef.FieldStyle);

                    // Verification fields also receive their verification definition after
                    // construction.
                    if (this._loginModule == LoginModule.Verification)
                    {
                        fieldData.InitVerificationField(fieldDef as FieldDefVerification);
                    }

                    // Index takes Fields.Count read just before this field is added to
                    // FieldDictionary.
                    fieldData.Index = this.Fields.Count;
                    this.FieldDictionary.Add(field.Name, fieldData);
                }
            }

        }

        /// <summary>
        /// Load all the visible correction fields from the xdoc
        /// </summary>
        private void loadCorrectionFieldsFromXdoc(DocClass docClass)
        {
            // Only fields flagged ShowInCorrection are created, each built against the found
            // document class.
            this.Fields.Clear();

            int fieldCount = this.XDoc.Fields.Count;

            for (int fieldIndex = 0; fieldIndex < fieldCount; fieldIndex++)
            {
                CscXDocField field = this.XDoc.Fields[fieldIndex];

                if (field.ShowInCorrection)
                {
                    FieldDataCorrection newField = new FieldDataCorrection(this, field, docClass);
                    newField.Index = this.Fields.Count;
                    this.FieldDictionary.Add(field.Name, newField);
                }
            }
        }
        /// <summary>
        /// Flags and the classification, extraction and comment values come from online learning
        /// marks kept for the document's file.
        /// </summary>
        private void loadOnlineLearningData()
        {
            // Populate OL data
            OnlineLearningInfo olInfo = new OnlineLearningInfo(XDocInfo.FileName);
            this.GenericOnlineEnabled = olInfo.IsFileMarkedForOnlineLearningGeneric();
            this.SpecificOnlineEnabled = olInfo.IsFileMarkedForOnlineLearningSpecific();

            this.GenericOnlineClassification = olInfo.OLClassification;
            this.GenericOnlineExtraction = olInfo.OLExtraction;
            this.GenericOnlineLearningComment = olInfo.OLComment;
        }
    }


}
