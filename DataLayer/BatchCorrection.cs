/*
 * Builds the correction view of a batch: one flat list of every field marked ShowInCorrection
 * across all documents, sorted by the project's CorrectionLoadOrder. The constructor's order
 * matters: the per-document field count is summed, the sorted list is built (loading each
 * document's data), and only then is the first field that is neither valid nor forced valid
 * located in that list. Clients page through the list with GetCorrectionFields, which loads
 * character data for just the requested slice. Edits come back through SetCorrectionFields, which
 * groups them by document, writes them into each document's XDoc and statistics, and sends one
 * change notification per document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;
using Galtarix.GALNEREL.DataLayer.Properties;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class BatchCorrection : Batch
    {
        #region Fields
        /// <summary>
        /// Serialized as "fieldCount"; the sum of each document's CorrectionFieldCount, fixed when
        /// the batch is constructed.
        /// </summary>
        [DataMember(Name = "fieldCount")]
        private int _correctionFieldCount;

        /// <summary>
        /// Serialized as "firstIncorrectFieldIdx"; an index into FieldsForCorrection, or -1 when no
        /// field needs attention.
        /// </summary>
        [DataMember(Name = "firstIncorrectFieldIdx")]
        private int _firstIncorrectField;
        #endregion

        #region Constructor
        public BatchCorrection(BackendLoginToken loginToken, BackendBatchToken batchToken, Project project, Cascade.XDoc.CscXFolder xfolder, BatchChangesInfo changesInfo, int limitLoadedPageCount) : base(loginToken, batchToken, project, xfolder, changesInfo, limitLoadedPageCount)
        {
            _firstIncorrectField = -1;
            _correctionFieldCount = GetCorrectionFieldsCount();
            // Must run before GetFirstIncorrectField, which scans this list.
            FieldsForCorrection = GetCorrectionFieldsInOrder();
            _firstIncorrectField = GetFirstIncorrectField();
        }
        #endregion

        #region Getters/Setters
        public List<FieldDataCorrection> FieldsForCorrection { get; }

        public int CorrectionFieldCount
        {
            get { return _correctionFieldCount; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Linear scan in list order, so the result is the first failing field in correction load
        /// order. Example: if fields 0 and 1 are valid and field 2 is invalid but ForcedValid, an
        /// invalid, unforced field 3 gives 3. An empty list, or one in which every field is valid
        /// or forced valid, gives -1.
        /// </summary>
        public int GetFirstIncorrectField()
        {
            for (int idx = 0; idx < FieldsForCorrection.Count; idx++)
            {
                FieldDataCorrection fd = FieldsForCorrection[idx];
                if (!fd.Valid && !fd.ForcedValid)
                {
                    return idx;
                }
            }
            return -1;
        }

        private int GetCorrectionFieldsCount()
        {
            int count = 0;
            foreach (Document doc in GlobalDocumentIndexTable.Values)
            {
                count += doc.CorrectionFieldCount;
            }
            return count;
        }

        /// <summary>
        /// This method gets a list of all correction fields that must be shown in the
        /// correction UI.
        /// Fields are in the ShowInCorrection field are in the list. They are sorted based
        /// on the order the fields are defined in the project definition file.
        /// </summary>
        private List<FieldDataCorrection> GetCorrectionFieldsInOrder()
        {
            List<FieldDataCorrection> results = new List<FieldDataCorrection>();
            foreach (Document doc in GlobalDocumentIndexTable.Values)
            {
                doc.LoadData(this); // We need the class in order to know the fields to show in correction
                foreach (FieldDataCorrection fd in doc.Fields)
                {
                    if (fd.XDocField.ShowInCorrection)
                    {
                        results.Add(fd);
                    }
                }
            }

            results.Sort(new FieldDataCorrectionComparer(Project.CorrectionLoadOrder));
            return results;
        }

        /// <summary>
        /// Replaces each document's CorrectionStats with a new object seeded with the document's
        /// current UsrStatistics count and the given user, so any earlier correction stats on the
        /// documents are dropped.
        /// </summary>
        public void InitaliseStatistics(string userName)
        {
            foreach (Document doc in GlobalDocumentIndexTable.Values)
            {
                doc.CorrectionStats = new StatsCorrection(doc.XDoc, doc.XDoc.UsrStatistics.Count, userName);
            }
        }

        /// <summary>
        /// The field's PageIndex selects both the batch page, which is cached, and the CDoc page
        /// used to render the snippet.
        /// </summary>
        public System.IO.MemoryStream GetFieldSnippet(BackendLoginToken loginToken, string docId, string fieldId, int imageExpirationTime, out string sourceFilename)
        {
            Document doc = FindDocument(docId);
            FieldData fd = doc.FindField(fieldId);
            var page = doc.Pages[fd.PageIndex];

            var cDocPage = doc.XDoc.CDoc.Pages[fd.PageIndex];
            var displayImage = Imaging.GetDisplayImage(cDocPage);

            var snippetImage = Imaging.CreateSnippetImgFromField(fd, displayImage);

            CachePage(docId, page);

            // Read before the release below, because a released COM page can no longer be used.
            sourceFilename = cDocPage.SourceFileName;

            // A COM page is released through the interop marshaller; otherwise the display image
            // is disposed directly. Only the snippet image remains in use to build the returned
            // stream.
            if (System.Runtime.InteropServices.Marshal.IsComObject(cDocPage))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(cDocPage);
            else
                displayImage.Dispose();

            return Imaging.GetImageStream(snippetImage, imageExpirationTime);
        }

        /// <summary>
        /// endIndex is exclusive: startIndex 10 and endIndex 20 return fields 10 to 19, and equal
        /// indices return an empty list. An endIndex past the end is not rejected; Take just
        /// returns fewer items.
        /// </summary>
        public List<FieldDataCorrection> GetCorrectionFields(int startIndex, int endIndex)
        {
            if (startIndex < 0 || startIndex > endIndex)
                throw new ApplicationException(Resources.Error_Message_GetCorrectionFieldsIndexOutOfBounds);

            return SliceFields(startIndex, endIndex - startIndex);
        }

        internal List<FieldDataCorrection> SliceFields(int startIdx, int count)
        {
            // Skip and Take stop quietly at the end of the list, so a slice reaching past the end
            // is shortened rather than failing.
            List<FieldDataCorrection> list = FieldsForCorrection.Skip(startIdx).Take(count).ToList();
            foreach (FieldDataCorrection fdc in list)
            {
                fdc.LoadCharData(this);
            }

            return list;
        }

        public void SetCorrectionFields(BackendLoginToken loginToken, List<FieldDataCorrection> changedFields)
        {
            // first decode the values (.Value and .Description)
            Utils.DecodeChangedFields(changedFields);

            // we create a dictionary of a document id an it's changed fields.
            Dictionary<string, List<FieldDataCorrection>> dic = new Dictionary<string, List<FieldDataCorrection>>();

            // Groups the changes by DocId, keeping their incoming order, so each document is
            // synchronised and notified once whatever the number of its changed fields.
            foreach (FieldDataCorrection changedField in changedFields)
            {
                if (!dic.ContainsKey(changedField.DocId))
                {
                    dic.Add(changedField.DocId, new List<FieldDataCorrection>() { changedField });
                }
                else
                {
                    dic[changedField.DocId].Add(changedField);
                }
            }

            foreach (string docId in dic.Keys)
            {
                // We save the data in the cache.
                // Please pay attention that this method doesn't save to the disk the changes.
                Document doc = FindDocument(docId);
                List<FieldDataCorrection> docChangedFields = dic[docId];
                doc.SynchroniseXDocWithFields(docChangedFields);
                doc.UpdateCorrectionStatistics(docChangedFields);

                // Say to everyone that the document was changed.
                BackendNotifier.DocumentChanged(loginToken, this, doc, false, null);
            }
        }
        #endregion

    }
}
