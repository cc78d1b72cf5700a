/*
 * Keeps one form's event subscriptions and script layout in step with the current document.
 * TrackChanges looks up the document's class. If that fails, it unhooks events. If the class is
 * unchanged, it re-hooks and resets script components when the ID differs. If the class is new, it
 * unhooks, rebuilds the layout from the login module's form with the old zoom, and re-hooks. A
 * shared flag makes repeated suspend or resume calls do nothing.
 */
using System;
using System.Windows.Threading;
using Galtarix.GALNEREL.Script;
using Galtarix.Cascade.XDoc;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Common;

namespace Galtarix.GALNEREL.Services
{
    public partial class ScriptChangeTrackerFormLayout : ScriptChangeTrackerBase
    {
        /// <summary>
        /// At most one of these is non-null at a time, and a non-null ValidationForm picks which
        /// handler set gets hooked or unhooked.
        /// </summary>
        private CscValidationForm ValidationForm { get; set; }
        private CscVerificationForm VerificationForm { get; set; }

        private bool SubscribedForEvents { get; set; }

        public ScriptChangeTrackerFormLayout(Galtarix.GALNEREL.Backend.Batch batch) : base(batch) { }

        public void TrackChanges(string docID)
        {
            // Any failure in the lookup leaves docClass null, which counts as no known class.
            DocClass docClass = null;
            try
            {
                string docClassName = Batch.FindDocument(docID).DocClassName;
                docClass = Batch.Project.GetClassByName(docClassName);
            }
            catch (Exception) { }

            if (docClass == null)
            {
                SuspendEvents();
                return;
            }

            if (ClassName.Equals(docClass.Name))
            {
                ResumeEvents();
                if (!ID.Equals(docID))
                    ResetScriptComponents();
                ID = docID;
            }
            else
            {
                SuspendEvents();
                ClassName = docClass.Name;
                ID = docID;
                // Zoom is read from the outgoing layout before it is replaced, so the new layout
                // keeps it.
                var zoomValue = Layout.DocViewer.ZoomValue;
                var zoomMode = Layout.DocViewer.ZoomMode;
                if (Batch.RootFolder.LoginModule == Galtarix.GALNEREL.Backend.LoginModule.Validation)
                {
                    ValidationForm = docClass.Layout.CscValidationForm;
                    VerificationForm = null;
                    Layout = new ScriptLayout(ValidationForm, zoomValue, zoomMode);
                }
                else if (Batch.RootFolder.LoginModule == Galtarix.GALNEREL.Backend.LoginModule.Verification)
                {
                    ValidationForm = null;
                    VerificationForm = docClass.Layout.CscVerificationForm;
                    Layout = new ScriptLayout(VerificationForm, zoomValue, zoomMode);
                }
                ResumeEvents();
            }
        }
        /// <summary>
        /// This must run before the form fields change, or the old form's handlers would stay
        /// attached.
        /// </summary>
        public void SuspendEvents()
        {
            if (!SubscribedForEvents)
                return;

            if (ValidationForm != null)
                unhookValidationFormEventHandlers();
            else
                unhookVerificationFormEventHandlers();

            SubscribedForEvents = false;
        }
        public void ResumeEvents()
        {
            if (SubscribedForEvents)
                return;

            if (ValidationForm != null)
                hookEventValidationFormHandlers();
            else
                hookEventVerificationFormHandlers();

            SubscribedForEvents = true;
        }
    }
}
