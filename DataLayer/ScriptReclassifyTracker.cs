/*
 * Detects when a validation script moves the current document to another class, so the caller can
 * reload class and field data. StartTracking records the document and its class and subscribes to
 * that class's form events. The reclassification handler compares the document's extraction class
 * with the recorded one, sets DocReclassified, suspends document and form layout change tracking
 * and runs AfterReclassify for the new class. EndTracking must follow, reloading the data and
 * resuming document change tracking if a reclassification happened.
 */
using Galtarix.Cascade.Project;
using System;
using Galtarix.Cascade.Extensions;
using Galtarix.Cascade.XDoc;
using Galtarix.Mailroom.ClientLogic.Validation;
using Galtarix.Mailroom.Common;
using Galtarix.GALNEREL.Services;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;

namespace Galtarix.GALNEREL.DataLayer
{
    public partial class ScriptReclassifyTracker
    {
        private CscValidationForm _cscValidationForm;
        private bool _subscribedForEvents;

        // infomation about the document that might have reclassified
        private readonly Batch _currentBatch;
        private string _docId;
        private string _docClassName;

        // to support Reclassification
        public bool DocReclassified { get; private set; }

        public ScriptReclassifyTracker(Batch batch)
        {
            _currentBatch = batch;
            _docId = string.Empty;
            _docClassName = string.Empty;
            _subscribedForEvents = false;
            DocReclassified = false;
        }

        public void StartTracking(string docId)
        {
            DocReclassified = false;
            _docId = String.Empty;

            if (_currentBatch.RootFolder.LoginModule != Galtarix.GALNEREL.Backend.LoginModule.Validation)
                return;

            // Any failure finding the document or its class is swallowed and treated like a
            // missing class: events are suspended and _docId stays empty.
            DocClass docClass = null;
            try
            {
                var @class = _currentBatch.FindDocument(docId).DocClassName;
                docClass = _currentBatch.Project.GetClassByName(@class);
            }
            catch (Exception)
            {}

            if (docClass == null)
            {
                SuspendEvents();
                return;
            }

            // Subscriptions belong to one class, so a class change suspends them before the
            // recorded name is switched.
            if (!_docClassName.Equals(docClass.Name))
            {
                SuspendEvents();
                _docClassName = docClass.Name;
            }

            ResumeEvents(docClass);
            _docId = docId;
        }

        public void EndTracking(ref DocClass docClass, Batch batch, Document doc)
        {
            if (DocReclassified)
            {
                docClass = doc.ReloadClassAndFieldData(_currentBatch.Project);
                doc.ChangeTracker.ResumeEvents();
            }
            // Clearing the name makes the next StartTracking treat its class as new, even when it
            // is the same class.
            _docClassName = string.Empty;
        }

        private void CscValidationForm_OnDocumentReclassified()
        {
            Document document = _currentBatch.FindDocument(_docId);
            CscXDocument xDoc = document.XDoc;
            // The same extraction class means no real reclassification took place.
            if (xDoc.ExtractionClass == _docClassName)
                return;

            DocReclassified = true;
            _docClassName = xDoc.ExtractionClass;
            var reclassClass = _currentBatch.Project.GetClassByName(_docClassName);

            document.ChangeTracker.SuspendEvents();
            var formLayoutChangeTracker = _currentBatch.ScriptLayoutChangeTracker.FormLayout;
            formLayoutChangeTracker.SuspendEvents();
            formLayoutChangeTracker.Layout.ResetModifiedComponents();
            formLayoutChangeTracker.TrackChanges(_docId, _docClassName);
            new AfterReclassify(reclassClass.CscClass).Execute(xDoc);
        }
    }
}
