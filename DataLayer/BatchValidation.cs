/*
 * Adds the document-editing operations of the validation screen on top of verification. Each
 * public method follows the same sequence: find the document, its class and parent folder;
 * synchronise the field values sent by the client; register layout change tracking; apply the
 * operation (table row insert, delete or interpolate, combo lookup, class change, field
 * confirmation) with its scripts; run Validate; notify listeners that the document and folder
 * changed; and return the validation container. Because the client values are synchronised first,
 * scripts and validation run against the user's current input rather than stale data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class BatchValidation : BatchVerification
    {
        #region Constructor
        public BatchValidation(BackendLoginToken loginToken, BackendBatchToken batchToken, Project project, Cascade.XDoc.CscXFolder xfolder, BatchChangesInfo changesInfo, int limitLoadedPageCount) : base(loginToken, batchToken, project, xfolder, changesInfo, limitLoadedPageCount)
        {
            // Overwrites the not-verified count set by the BatchVerification constructor with the
            // invalid-document count for the previous module step.
            NumInvalidDocs = XFolder.GetInvalidDocumentCount(loginToken.ModuleStep - 1);
        }
        #endregion

        #region Methods

        /// <summary>
        /// rowIndex is the requested position; the table returns the index actually used, and that
        /// value drives the script and the read-only cell handling below.
        /// </summary>
        public ValidationDataContainer InsertTableRow(BackendLoginToken loginToken, string docId, string className, List<FieldData> changedFields, string tableFieldName, int rowIndex)
        {
            Document doc = FindDocument(docId);
            DocClass docClass = Project.GetClassByName(className);
            Folder folder = doc.ParentFolder;

            FieldData tableFieldData = doc.FindField(tableFieldName);

            //synchronize changed fields
            SyncFieldsResult syncRels = SynchronizeData(loginToken, folder, doc, docClass, changedFields);

            ScriptLayoutChangeTracker.TrackLayoutChanges(docId);

            FieldTable tableFieldDef = docClass.Layout.FindFieldDefByname(tableFieldName) as FieldTable;
            // The returned index replaces the requested one, so the script and
            // ForceReadOnlyCellsValid both target the row that was really inserted.
            rowIndex = tableFieldData.Table.InsertRow(tableFieldDef, rowIndex);

            // ScriptAfterTableRowAdded script should be executed after the row has been inserted
            // but BEFORE cells values are restored. Otherwise, some customer scripts
            // won't run correctly because of lost values in new row cells.
            docClass.FireScriptAfterTableRowAdded(doc.XDoc, tableFieldData.XDocField, rowIndex);

            // When a table row is inserted all cells must already be valid
            // if some cell is read-only
            docClass.ForceReadOnlyCellsValid(doc, tableFieldDef, tableFieldName, rowIndex);

            ValidationDataContainer result = Validate(loginToken, folder, doc, docClass, true, false, false, syncRels, true);
            BackendNotifier.DocumentChanged(loginToken, this, doc, false, result);
            BackendNotifier.FolderChanged(loginToken, this, folder, false, result);
            return result;
        }

        /// <summary>
        /// The rows list is sorted and reversed in place, so the caller's list is left in
        /// descending order.
        /// </summary>
        public ValidationDataContainer DeleteTableRow(BackendLoginToken loginToken, string docId, string className, List<FieldData> changedFields, string tableFieldName, List<int> rows)
        {
            Document doc = FindDocument(docId);
            DocClass docClass = Project.GetClassByName(className);
            Folder folder = doc.ParentFolder;

            FieldData tableFieldData = doc.FindField(tableFieldName);

            //synchronize changed fields
            SyncFieldsResult syncRels = SynchronizeData(loginToken, folder, doc, docClass, changedFields);

            ScriptLayoutChangeTracker.TrackLayoutChanges(docId);

            //delete row backward
            rows.Sort();
            // Deleting from the highest index down keeps the remaining indices valid: for rows [1,
            // 3], row 3 goes first and row 1 second, whereas deleting row 1 first would shift the
            // old row 3 to index 2.
            rows.Reverse();
            foreach (int row in rows)
            {
                // The before-delete script runs while the row still exists at that index.
                docClass.FireScriptBeforeTableRowDeleted(doc.XDoc, tableFieldData.XDocField, row);
                tableFieldData.Table.DeleteRow(row);
            }

            ValidationDataContainer result = Validate(loginToken, folder, doc, docClass, true, false, false, syncRels, true);
            BackendNotifier.DocumentChanged(loginToken, this, doc, false, result);
            BackendNotifier.FolderChanged(loginToken, this, folder, false, result);
            return result;
        }


        public ValidationDataContainer Interpolate(BackendLoginToken loginToken, string docId, string className, List<FieldData> changedFields, string tableFieldName, int selectedIndex)
        {
            Document doc = FindDocument(docId);
            DocClass docClass = Project.GetClassByName(className);
            Folder folder = doc.ParentFolder;

            FieldData tableFieldData = doc.FindField(tableFieldName);

            //synchronize changed fields
            SyncFieldsResult syncRels = SynchronizeData(loginToken, folder, doc, docClass, changedFields);

            ScriptLayoutChangeTracker.TrackLayoutChanges(docId);

            FieldTable tableFieldDef = docClass.Layout.FindFieldDefByname(tableFieldName) as FieldTable;
            // Interpolate yields the indices of the rows it adds, and the after-row-added script
            // runs once per yielded row.
            foreach (int row in tableFieldData.Table.Interpolate(tableFieldDef, selectedIndex))
                docClass.FireScriptAfterTableRowAdded(doc.XDoc, tableFieldData.XDocField, row);

            ValidationDataContainer result = Validate(loginToken, folder, doc, docClass, true, false, false, syncRels, true);
            BackendNotifier.DocumentChanged(loginToken, this, doc, false, result);
            BackendNotifier.FolderChanged(loginToken, this, folder, false, result);
            return result;
        }

        public ValidationDataContainer GetComboContentAndValidate(BackendLoginToken loginToken, string docId, string className,
                                List<FieldData> changedFields, string comboFieldName, bool isFolder, int rowIndex, int colIndex)
        {
            Document doc = FindDocument(docId);
            DocClass docClass = Project.GetClassByName(className);
            Folder folder = doc.ParentFolder;

            //synchronize changed fields
            SyncFieldsResult syncRels = SynchronizeData(loginToken, folder, doc, docClass, changedFields);

            ScriptLayoutChangeTracker.TrackLayoutChanges(docId);

            //get combo box item source
            List<FieldComboBoxItem> itemSource;
            // A folder combo is resolved through the folder layout for the folder's level;
            // rowIndex and colIndex are used only for a document combo.
            if (isFolder)
            {
                FolderLayout fLayout = Project.GetFolderLayoutByLevel(folder.XFolder.Level);
                itemSource = ComboBoxLoader.GetFolderComboItemsFromScript(comboFieldName, fLayout, folder);
            }
            else
            {
                itemSource = ComboBoxLoader.GetDocComboItemsFromScript(comboFieldName, rowIndex, colIndex, docClass, doc);
            }

            //validation
            //it references script cachedLayout.
            ValidationDataContainer result = Validate(loginToken, folder, doc, docClass, false, false, false, syncRels, true);

            // The combo items are attached after Validate, so the returned container carries both
            // the validation result and the list for the client.
            result.ComboItems = itemSource;
            BackendNotifier.DocumentChanged(loginToken, this, doc, false, result);
            BackendNotifier.FolderChanged(loginToken, this, folder, false, result);
            return result;
        }

        public ValidationDataContainer ChangeDocClassAndValidate(BackendLoginToken loginToken, string docId, string prevClassName, string className, List<FieldData> changedFields)
        {
            Document doc = FindDocument(docId);
            Folder folder = doc.ParentFolder;
            // The changes are synchronised against the class the client was showing, resolved by
            // the WithoutException lookup, before the document is moved to the new class.
            DocClass prevDocClass = Project.GetClassByNameWithoutException(prevClassName);

            //synchronize changed fields
            SyncFieldsResult syncRels = SynchronizeData(loginToken, folder, doc, prevDocClass, changedFields);

            DocClass newDocClass = Project.GetClassByName(className);
            var localSyncRels = SynchronizeChangedClassAndDocumentFields(loginToken, doc, newDocClass, null);
            // Only IsReclassified is taken from the class-change result, so Validate sees the
            // reclassification together with the earlier field synchronisation.
            syncRels.IsReclassified = localSyncRels.IsReclassified;

            ValidationDataContainer result = Validate(loginToken, folder, doc, newDocClass, true, false, true, syncRels, true);
            // Sent back regardless of what Validate put in the container, because the class change
            // can alter the document's field set.
            result.FieldDataList = doc.Fields; //UI wants that doc fields are send back always.
            BackendNotifier.FolderChanged(loginToken, this, folder, false, result);
            BackendNotifier.DocumentChanged(loginToken, this, doc, false, result);
            return result;
        }

        public ValidationDataContainer ConfirmFieldAndValidate(BackendLoginToken loginToken, string docId, string className,
                                List<FieldData> changedFields, string fieldNameToConfirm, bool isFolder, bool forceToValid, int tableRow, int tableColumn)
        {
            Document doc = FindDocument(docId);
            DocClass docClass = Project.GetClassByName(className);
            Folder folder = doc.ParentFolder;

            //synchronize changed fields
            SyncFieldsResult syncRels = SynchronizeData(loginToken, folder, doc, docClass, changedFields);

            // Tracking surrounds the confirm scripts so that a reclassification done by a script
            // is picked up by EndTracking.
            ReclassifyTracker.StartTracking(docId);
            ScriptLayoutChangeTracker.TrackLayoutChanges(docId);
            //script processing
            if (isFolder)
            {
                //folder layout confirm field;
                FolderLayout fLayout = Project.GetFolderLayoutByLevel(folder.XFolder.Level);
                fLayout.ConfirmField(folder, fieldNameToConfirm, forceToValid);
            }
            else
            {
                docClass.ConfirmField(doc, fieldNameToConfirm, forceToValid, tableRow, tableColumn);
            }
            // docClass is passed by ref, so if a script reclassified the document, the validation
            // below runs against the class EndTracking sets.
            ReclassifyTracker.EndTracking(ref docClass, this, doc);

            //validation, it references script cachedLayout.
            ValidationDataContainer result = Validate(loginToken, folder, doc, docClass, true, isFolder, false, syncRels, true);
            // Records a reclassification made by the confirm script in the result sent to the
            // client.
            result.UpdateDocReclassifiedByScript(this, doc);
            BackendNotifier.DocumentChanged(loginToken, this, doc, false, result);
            BackendNotifier.FolderChanged(loginToken, this, folder, false, result);
            return result;
        }

        #endregion
    }
}
