/*
 * Carries out document operations on the open batch that the client names. Each operation looks up
 * that batch through BatchService.OpenedBatch, so it fails with code 430 when the batch is not
 * open. Most operations pass the session's login token or module along to the batch, or to
 * DbLookup. The annotation operations change the document XDoc's annotation list first, then
 * refresh the document's own annotations through UpdateAnnotations and return the stored result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services.Properties;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// The document operations on the session's open batch.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        private static BackendLoginToken Token => BatchService.LoginToken;

        /// <summary>
        /// The base Batch type accepts a batch of any module, unlike the BatchCorrection lookup in
        /// CorrectionService.
        /// </summary>
        private static Batch Opened(string batchId) => BatchService.OpenedBatch<Batch>(batchId);

        public DocumentDataContainer GetDocumentFromBatch(string batchID, string docID, bool reloadDoc, bool backgroundLoading, bool runDocLoadedEvent, bool runFolderLoadedEvent)
        {
            return Opened(batchID).GetDocumentFromBatch(Token, docID, reloadDoc, backgroundLoading, runDocLoadedEvent, runFolderLoadedEvent);
        }

        public Page GetPageFromDocument(string batchID, string docID, int indexOfPage)
        {
            return Opened(batchID).GetPageFromDocument(Token.LoginModule, docID, indexOfPage);
        }

        /// <summary>
        /// A PNG; Imaging.GetImageStream rewinds it and sets the reply's content type and cache time.
        /// </summary>
        public Stream GetPageImage(string batchID, string pageID, ImageResolution imgRes, float zoomLevel)
        {
            string sourceFilename;
            // The cast converts the service's ImageResolution to the data layer's enum by numeric
            // value, so the members of the two enums must keep matching values.
            return Opened(batchID).GetPageImage(Token, pageID, Settings.Default.ImageExpirationTime, Settings.Default.HandleImagesBitonal, (DataLayer.ImageResolution)imgRes, zoomLevel, out sourceFilename);
        }

        public GridDataSet<DbRowResult> GetDBSearchResult(string batchID, string docID, string className, string dbButtonName, List<DataMapItem> queryItems, string queryRequest, bool isImmediateSearch)
        {
            // DbLookup receives the whole open batch together with the token, not a single
            // document.
            return DbLookup.GetDbSearchResult(Token, Opened(batchID), docID, className, dbButtonName, queryItems, queryRequest, isImmediateSearch);
        }

        public ValidationDataContainer PopulateDBSearchResult(string batchID, string docID, string className, List<FieldData> changedFields, string dbButtonName, List<int> index)
        {
            return DbLookup.PopulateDbSearchResult(Token, Opened(batchID), docID, className, changedFields, dbButtonName, index);
        }

        public ValidationDataContainer HandleCustomButtonClick(string batchID, string docID, string className, List<FieldData> changedFields, string buttonName, bool isFolderButton)
        {
            return Opened(batchID).HandleCustomButtonClick(Token, docID, className, changedFields, buttonName, isFolderButton);
        }

        public Annotation CreateAnnotation(string batchID, string docID, Annotation annotation)
        {
            Document doc = Opened(batchID).FindAndLoadDocument(docID);
            // The annotation is appended last, so the catch block below removes exactly this entry
            // unless something else was appended in between.
            doc.XDoc.Annotations.Add(annotation.cscAnnotation);
            try
            {
                return Stored(doc, annotation);
            }
            catch (Exception)
            {
                // Not kept in a module without annotations (see Document.UpdateAnnotations).
                doc.XDoc.Annotations.RemoveAt(doc.XDoc.Annotations.Count - 1);
                // The bare throw keeps the original exception and its stack, and the service error
                // handler turns it into the client's error reply.
                throw;
            }
        }

        /// <summary>
        /// annotation carries the ID of the stored annotation it replaces and its new content.
        /// </summary>
        public Annotation SaveAnnotation(string batchID, string docID, Annotation annotation)
        {
            Document doc = Opened(batchID).FindAndLoadDocument(docID);
            // The stored annotation is replaced at its own index, so the order of the other
            // annotations is kept.
            doc.XDoc.Annotations[doc.FindAnnotationIndex(doc.FindAnnotation(annotation.ID, true), true)] = annotation.cscAnnotation;
            return Stored(doc, annotation);
        }

        public void DeleteAnnotation(string batchID, string docID, string annotationID)
        {
            Document doc = Opened(batchID).FindAndLoadDocument(docID);
            // The annotation is removed from the XDoc before the refresh; unlike CreateAnnotation,
            // nothing puts it back if UpdateAnnotations throws.
            doc.XDoc.Annotations.RemoveAt(doc.FindAnnotationIndex(doc.FindAnnotation(annotationID, true), true));
            doc.UpdateAnnotations();
        }

        public void UpdateRejectionState(string batchID, string docID, bool isRejected, string enRejectNote)
        {
            // Uses FindDocument rather than FindAndLoadDocument, which the annotation operations
            // use.
            Opened(batchID).FindDocument(docID).UpdateRejectionState(isRejected, enRejectNote);
        }

        public void UpdateGroupState(string batchID, string docID, string groupName, bool groupIsFolder, bool isExpanded)
        {
            // This call and the Update calls below only forward client view state for the document
            // or batch: group expansion, active tab, zoom, page and selected table rows.
            Opened(batchID).UpdateGroupState(docID, groupName, groupIsFolder, isExpanded);
        }

        public void UpdateActiveTabIndex(string batchID, string docID, int activeTabIndex)
        {
            Opened(batchID).UpdateActiveTabIndex(docID, activeTabIndex);
        }

        public void UpdateZoomSettings(string batchID, double zoomValue, int zoomMode)
        {
            Opened(batchID).UpdateZoomSettings(zoomValue, zoomMode);
        }

        public void UpdatePageIndex(string batchID, string docID, int pageIndex)
        {
            Opened(batchID).UpdatePageIndex(docID, pageIndex);
        }

        public void UpdateSelectedRowIndexes(string batchID, string docID, string tableFieldName, int[] rowIndexes)
        {
            Opened(batchID).UpdateSelectedRowIndexes(docID, tableFieldName, rowIndexes);
        }

        /// <summary>
        /// Refreshes the document's annotations from its XDoc and returns the stored one with annotation's content.
        /// </summary>
        private static Annotation Stored(Document doc, Annotation annotation)
        {
            // The refresh comes first so that the lookup below searches the updated list.
            doc.UpdateAnnotations();
            // The ID is read from a new Annotation built over the stored content, and that ID is
            // used to find the stored annotation.
            return doc.FindAnnotation(new Annotation(annotation.cscAnnotation).ID, true);
        }
    }
}
