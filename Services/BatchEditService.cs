using System;
using System.Collections.Generic;
using System.Linq;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services.BatchEdit;
using Galtarix.GALNEREL.Services.Resources;
using CscXFolder = Galtarix.Cascade.XDoc.CscXFolder;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Restructures the session's open batch (Validation or Verification). Each edit applies the client's changed
    /// fields, changes the folder tree through the engine, then brings the batch's folders, documents, pages and
    /// index tables in line with it: kept objects keep their ids (a page's id follows its image). A rule the edit
    /// breaks (index out of range, wrong folder level) gives code 450, a read-only page structure 451.
    /// </summary>
    public class BatchEditService : IBatchEditService
    {
        private static BackendLoginToken Token => BatchService.LoginToken;

        public BatchEditResults RotateDocumentImages(string batchID, string docID, string className, List<FieldData> changedFields, int[] pageIndexes, ImageRotation imgRotation)
        {
            // Quarter turns clockwise by ImageRotation (left, right, 180).
            return EditDocument(batchID, docID, className, changedFields, (batch, doc) => Writable(doc).XDocInfo.Rotate(pageIndexes, new[] { 3, 1, 2 }[(int)imgRotation]));
        }

        public BatchEditResults MovePages(string batchID, string docID, string toDocID, string className, List<FieldData> changedFields, int[] pageIndexes, int insertIndex)
        {
            return EditDocument(batchID, docID, className, changedFields, (batch, doc) => Writable(doc).XDocInfo.MovePages(pageIndexes, Writable(batch.FindDocument(toDocID)).XDocInfo, insertIndex));
        }

        public BatchEditResults SplitDocument(string batchID, string docID, string className, List<FieldData> changedFields, int pageIndex)
        {
            return EditDocument(batchID, docID, className, changedFields, (batch, doc) => Writable(doc).XDocInfo.Split(pageIndex));
        }

        public BatchEditResults DeletePages(string batchID, string docID, string className, List<FieldData> changedFields, int[] pageIndexes)
        {
            return EditDocument(batchID, docID, className, changedFields, (batch, doc) => Writable(doc).XDocInfo.DeletePages(pageIndexes));
        }

        public BatchEditResults MoveDocument(string batchID, string docID, string className, List<FieldData> changedFields, string folderID, int insertIndex)
        {
            return EditDocument(batchID, docID, className, changedFields, (batch, doc) => doc.XDocInfo.MoveTo(batch.FindFolder(folderID).XFolder, insertIndex));
        }

        public BatchEditResults MergeDocument(string batchID, string docID, string toDocID, string className, List<FieldData> changedFields)
        {
            return EditDocument(batchID, docID, className, changedFields, (batch, doc) => Writable(doc).XDocInfo.MergeInto(Writable(batch.FindDocument(toDocID)).XDocInfo));
        }

        public BatchEditResults DeleteDocument(string batchID, string docID, string className, List<FieldData> changedFields)
        {
            return EditDocument(batchID, docID, className, changedFields, (batch, doc) => doc.XDocInfo.Delete());
        }

        public BatchEditResults CreateFolder(string batchID, string folderID, List<FieldData> changedFields)
        {
            return EditFolder(batchID, folderID, changedFields, (batch, folder) => folder.XFolder.InsertFolder(folder.XFolder.Folders.Count, Definition(batch, folder.Level + 1)));
        }

        public BatchEditResults MoveFolder(string batchID, string folderID, List<FieldData> changedFields, string destinationFolderID, List<FieldData> changedDestinationFields, int insertIndex)
        {
            return EditFolder(batchID, folderID, changedFields, (batch, folder) => folder.XFolder.MoveTo(Synchronized(batch, destinationFolderID, changedDestinationFields).XFolder, insertIndex));
        }

        public BatchEditResults DeleteFolder(string batchID, string folderID, List<FieldData> changedFields)
        {
            return EditFolder(batchID, folderID, changedFields, (batch, folder) => folder.XFolder.Delete());
        }

        public BatchEditResults MergeFolders(string batchID, string folderID, List<FieldData> changedFields, string destinationFolderID, List<FieldData> changedDestinationFields)
        {
            return EditFolder(batchID, folderID, changedFields, (batch, folder) => folder.XFolder.MergeInto(Synchronized(batch, destinationFolderID, changedDestinationFields).XFolder));
        }

        public BatchEditResults SplitFolder(string batchID, string folderID, List<FieldData> changedFields, int index)
        {
            return EditFolder(batchID, folderID, changedFields, (batch, folder) => folder.XFolder.Split(index, Definition(batch, folder.Level)));
        }

        /// <summary>
        /// Applies the changed fields to the loaded document (reclassifying it when className differs) and its folder,
        /// then edits.
        /// </summary>
        private static BatchEditResults EditDocument(string batchId, string docId, string className, List<FieldData> changedFields, Action<Batch, Document> change)
        {
            return Edit(batchId, batch =>
            {
                Document doc = batch.FindAndLoadDocument(docId);
                batch.SynchronizeData(Token, doc.ParentFolder, doc, className == null ? null : batch.Project.GetClassByName(className), changedFields);
                change(batch, doc);
            });
        }

        private static BatchEditResults EditFolder(string batchId, string folderId, List<FieldData> changedFields, Action<Batch, Folder> change)
        {
            return Edit(batchId, batch => change(batch, Synchronized(batch, folderId, changedFields)));
        }

        private static Folder Synchronized(Batch batch, string folderId, List<FieldData> changedFields)
        {
            Folder folder = batch.FindFolder(folderId);
            batch.SynchronizeFolderFields(folder, changedFields);
            return folder;
        }

        private static Document Writable(Document doc)
        {
            if (doc.ReadOnly)
            {
                throw new DataException(451, string.Format(Resource.Error_Message_PageStructureReadOnly, doc.DisplayName));
            }
            return doc;
        }

        private static CscFolderDef Definition(Batch batch, int level)
        {
            return batch.Project.CscProject.get_FolderByLevel(level)
                ?? throw new DataException(450, string.Format(DataLayer.Properties.Resources.Error_Message_FolderLayoutNotFound, level));
        }

        /// <summary>
        /// Runs the edit on the open batch, rebuilds it and answers its folder tree and document counts.
        /// </summary>
        private static BatchEditResults Edit(string batchId, Action<Batch> change)
        {
            Batch batch = BatchService.OpenedBatch<BatchVerification>(batchId);
            try
            {
                change(batch);
            }
            catch (ArgumentException e)
            {
                throw new DataException(450, e.Message, e);
            }
            Rebuild(batch);
            return new BatchEditResults { RootFolder = batch.RootFolder, NumDocs = batch.NumDocs, NumInvalidDocs = batch.NumInvalidDocs };
        }

        /// <summary>
        /// Brings folders, documents, pages and the three index tables in line with the batch's folder tree: kept
        /// objects are reused, new ones built, dropped documents cleared; changed documents and folders are notified
        /// and the document counts refreshed.
        /// </summary>
        private static void Rebuild(Batch batch)
        {
            var folders = batch.GlobalFolderIndexTable.Values.Cast<Folder>().ToDictionary(f => f.XFolder);
            var docs = batch.GlobalDocumentIndexTable.Values.Cast<Document>().ToDictionary(d => d.XDocInfo);
            var pages = new Dictionary<string, Page>();
            foreach (Page page in docs.Values.SelectMany(d => d.Pages))
            {
                pages[page.SourceFilename] = page;
            }
            batch.GlobalFolderIndexTable.Clear();
            batch.GlobalDocumentIndexTable.Clear();
            batch.GlobalPageIndexTable.Clear();
            batch.AddFolder(batch.RootFolder);
            Place(batch, batch.RootFolder, folders, docs, pages);
            foreach (Document gone in docs.Values.Where(d => !batch.GlobalDocumentIndexTable.Contains(d.Id)))
            {
                gone.Pages.RemoveAll(p => batch.GlobalPageIndexTable.Contains(p.Guid));
                gone.Clear();
            }
            Folder.RelinkDerivedFields(batch.RootFolder);

            CscXFolder root = batch.XFolder;
            batch.NumDocs = root.GetTotalDocumentCount();
            batch.NumInvalidDocs = Token.LoginModule == LoginModule.Validation ? root.GetInvalidDocumentCount(Token.ModuleStep - 1) : root.GetNotVerifiedDocumentCount();
        }

        /// <summary>
        /// Gives the folder (already registered) the documents and sub folders of its XFolder, registering them in
        /// tree order, and refreshes its validity.
        /// </summary>
        private static void Place(Batch batch, Folder folder, Dictionary<CscXFolder, Folder> folders, Dictionary<CscXDocInfo, Document> docs, Dictionary<string, Page> pages)
        {
            BackendLoginToken token = Token;
            List<Document> oldDocuments = folder.Documents.ToList();
            List<Folder> oldFolders = folder.Folders.ToList();
            folder.Documents.Clear();
            foreach (CscXDocInfo info in folder.XFolder.DocInfos)
            {
                Document doc;
                bool isNew = !docs.TryGetValue(info, out doc);
                if (isNew)
                {
                    doc = new Document(token.LoginModule, token.ModuleStep, batch, folder, info);
                }
                if (!Folder.IsShown(token.LoginModule, batch.Project, doc))
                {
                    continue;
                }
                if (Repage(batch, doc, pages) | isNew | doc.ParentFolder != folder)
                {
                    BackendNotifier.DocumentChanged(token, batch, info);
                }
                doc.ParentFolder = folder;
                doc.setDisplayName();
                folder.Documents.Add(doc);
                batch.AddDocument(doc);
            }

            folder.Folders.Clear();
            foreach (CscXFolder xfolder in folder.XFolder.Folders)
            {
                Folder sub;
                if (folders.TryGetValue(xfolder, out sub))
                {
                    sub.ParentFolder = folder;
                    batch.AddFolder(sub);
                }
                else
                {
                    sub = new Folder(token.LoginModule, token.ModuleStep, batch, batch.XFolder, xfolder, folder, false);
                }
                folder.Folders.Add(sub);
                Place(batch, sub, folders, docs, pages);
            }

            folder.UpdateFields(batch.Project.CscProject.FolderValidationInstance - 1, token.ModuleStep - 1);
            if (!oldDocuments.SequenceEqual(folder.Documents) || !oldFolders.SequenceEqual(folder.Folders))
            {
                BackendNotifier.FolderChanged(token, batch, folder, false, null);
            }
        }

        /// <summary>
        /// Gives the document a page for each of its images (the page that showed the image before, else a new one)
        /// and registers them; a loaded document reads again the pages whose image changed and its moved fields. True
        /// when the pages changed.
        /// </summary>
        private static bool Repage(Batch batch, Document doc, Dictionary<string, Page> pages)
        {
            batch.RemovePages(doc.Pages);
            List<Page> oldPages = doc.Pages.ToList();
            doc.Pages.Clear();
            bool changed = oldPages.Count != doc.XDocInfo.PageCount;
            for (int i = 0; i < doc.XDocInfo.PageCount; i++)
            {
                string file = doc.XDocInfo.get_ImageFilename(i);
                Page page;
                if (!pages.TryGetValue(file, out page))
                {
                    page = new Page(file);
                }
                doc.Pages.Add(page);
                batch.AddPage(page.Guid, new PageToken(doc.Id, i));
                changed |= i >= oldPages.Count || oldPages[i] != page;
                if (doc.XDoc != null && page.CDocPage != doc.XDoc.CDoc.Pages[i])
                {
                    // Words are sent by GetPageFromDocument, with the masked areas left out.
                    doc.UpdatePage(i);
                    page.ClearData();
                    changed = true;
                }
            }
            if (changed && doc.XDoc != null)
            {
                // Fields whose position the engine moved were marked dirty by the change tracker.
                doc.UpdateFields();
            }
            return changed;
        }
    }
}
