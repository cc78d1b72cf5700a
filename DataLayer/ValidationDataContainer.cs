/*
 * Carries the result of a validation step back in serialized form: document validity and display
 * name, modified folders, field data, document counts and combo items, plus layout changes and
 * reclassification details. The constructor fills in the basic data, and UpdateLayoutChanges and
 * UpdateDocReclassifiedByScript then pull in state from the batch's layout change tracker and
 * reclassify tracker.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class ValidationDataContainer
    {
        // Display name
        [DataMember(Name = "enDocDisplayName")]
        public string EncodedDocDisplayName
        {
            get; set;
        }

        protected string _docDislayName = String.Empty;
        /// <summary>
        /// Only the encoded form of the name is serialized; this plain copy has no DataMember.
        /// </summary>
        public string DocDisplayName
        {
            get { return _docDislayName; }
            set { _docDislayName = value; }
        }

        // Folder Data
        [DataMember(Name = "foldersModified")]
        public List<FolderModified> FoldersModified
        {
            get; internal set;
        }

        // Field data
        [DataMember(Name = "docValid")]
        public bool DocValid
        {
            get; internal set;
        }

        [DataMember(Name = "fieldDataList")]
        public List<FieldData> FieldDataList
        {
            get; set;
        }

        [DataMember(Name = "comboItems")]
        public List<FieldComboBoxItem> ComboItems
        {
            get; set;
        }

        [DataMember(Name = "numDocs")]
        public int NumDocs
        {
            get; set;
        }

        [DataMember(Name = "numInvalidDocs")]
        public int NumInvalidDocs
        {
            get; set;
        }

        [DataMember(Name = "formLayoutChanges")]
        public List<ScriptBaseComponent> FormLayoutChanges
        {
            get;
            private set;
        }

        [DataMember(Name = "folderLayoutChanges")] 
        public List<ScriptBaseComponent> FolderLayoutChanges
        {
            get;
            private set;
        }

        // If the document is reclassified and new fields are to be displayed
        [DataMember(Name = "docReclassified")]
        public bool DocReclassified
        {
            get; internal set;
        }

        [DataMember(Name = "docTrainExtr")]
        public bool DocExtractionTrainingEnabled { get; internal set; }

        [DataMember(Name = "newDocClassName")]
        public string NewDocClassName { get; internal set; }

        /// <summary>
        /// ComboItems starts as null and both layout change lists start empty, so a container that
        /// never calls UpdateLayoutChanges reports no layout changes.
        /// </summary>
        public ValidationDataContainer(List<FolderModified> foldersModified, 
            bool docValid, string docDisplayName,  List<FieldData> fieldDataList)
        {
            DocDisplayName = docDisplayName;
            EncodedDocDisplayName = Utils.EncodeValue(docDisplayName);
            FoldersModified = foldersModified;
            DocValid = docValid;
            FieldDataList = fieldDataList;
            ComboItems = null;
            FormLayoutChanges = new List<ScriptBaseComponent>();
            FolderLayoutChanges = new List<ScriptBaseComponent>();
        }

        /// <summary>
        /// GetModifiedComponents clears Dirty flags as it collects, so each call reports only the
        /// changes made since the previous call and replaces these lists rather than adding to
        /// them.
        /// </summary>
        public void UpdateLayoutChanges(Batch batch)
        {
            FormLayoutChanges = batch.ScriptLayoutChangeTracker.FormLayout.GetModifiedComponents();
            FolderLayoutChanges = batch.ScriptLayoutChangeTracker.FolderLayout.GetModifiedComponents();
        }

        /// <summary>
        /// When the tracker reports no reclassification, the constructor's field data and validity
        /// are kept and NewDocClassName stays null; otherwise all three are taken from the
        /// document.
        /// </summary>
        public void UpdateDocReclassifiedByScript(Batch batch, Document doc)
        {
            DocReclassified = batch.ReclassifyTracker.DocReclassified;
            if (!DocReclassified)
                return;
            FieldDataList = doc.Fields;
            DocValid = doc.Valid;
            NewDocClassName = doc.DocClassName;
        }
    }
}
