/*
 * Keeps the script layout in step with the document class of the current document. TrackChanges
 * looks the class up by name; if it matches ClassName, the existing ScriptLayout is kept and reset
 * only when the document changes. Otherwise a new ScriptLayout is built from the class's
 * validation or verification form, chosen by the batch's login module, and the viewer's zoom value
 * and mode carry over into it. Form event handlers are unhooked before a form is replaced and
 * hooked again afterwards, with SubscribedForEvents keeping repeated calls from hooking or
 * unhooking twice.
 */
using System;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;

namespace Galtarix.GALNEREL.DataLayer
{
    public partial class ScriptChangeTrackerFormLayout : ScriptChangeTrackerBase
    {
        private CscValidationForm ValidationForm { get; set; }

        private CscVerificationForm VerificationForm { get; set; }

        private bool SubscribedForEvents { get; set; }

        public ScriptChangeTrackerFormLayout(Batch batch)
            : base(batch)
        {
        }

        /// <summary>
        /// If the document lookup fails, className stays empty; the finally block still runs the
        /// two-argument overload, which suspends events unless that name resolves to a class.
        /// </summary>
        public void TrackChanges(string docId)
        {
            var className = string.Empty;
            try
            {
                var document = Batch.FindDocument(docId);
                className = document.DocClassName;
            }
            catch (Exception)
            {
            }
            finally
            {
                TrackChanges(docId, className);
            }
        }

        public void TrackChanges(string docId, string className)
        {
            // A failed or null class lookup suspends events and leaves Layout as it is.
            DocClass docClass = null;
            try
            {
                docClass = Batch.Project.GetClassByName(className);
            }
            catch (Exception)
            {
            }

            if (docClass == null)
            {
                SuspendEvents();
                return;
            }

            if (ClassName.Equals(docClass.Name))
            {
                ResumeEvents();

                if (!Id.Equals(docId))
                {
                    ResetScriptComponents();
                }

                Id = docId;
                return;
            }

            // Must come before ValidationForm changes, since SuspendEvents picks the handlers to
            // unhook from it.
            SuspendEvents();

            ClassName = docClass.Name;
            Id = docId;

            // Read from the outgoing layout so that a class switch keeps the current zoom value
            // and mode.
            var zoomValue = Layout.DocViewer.ZoomValue;
            var zoomMode = Layout.DocViewer.ZoomMode;

            // Any other login module leaves the forms and Layout unchanged.
            if (Batch.RootFolder.LoginModule == LoginModule.Validation)
            {
                ValidationForm = docClass.Layout.CscValidationForm;
                VerificationForm = null;
                Layout = new ScriptLayout(ValidationForm, zoomValue, zoomMode);
            }
            else if (Batch.RootFolder.LoginModule == LoginModule.Verification)
            {
                ValidationForm = null;
                VerificationForm = docClass.Layout.CscVerificationForm;
                Layout = new ScriptLayout(VerificationForm, zoomValue, zoomMode);
            }

            ResumeEvents();
        }

        public void SuspendEvents()
        {
            if (!SubscribedForEvents)
            {
                return;
            }

            if (ValidationForm != null)
            {
                unhookValidationFormEventHandlers();
            }
            else
            {
                unhookVerificationFormEventHandlers();
            }

            SubscribedForEvents = false;
        }

        public void ResumeEvents()
        {
            if (SubscribedForEvents)
            {
                return;
            }

            if (ValidationForm != null)
            {
                hookEventValidationFormHandlers();
            }
            else
            {
                hookEventVerificationFormHandlers();
            }

            SubscribedForEvents = true;
        }
    }
}
