/*
 * Keeps the script layout in step with the folder of the current document, using the folder layout
 * that the project assigns to that folder's level. TrackChanges either reuses the current
 * ScriptLayout, resetting it when the folder changes, or builds a new one from the validation or
 * verification panel chosen by the batch's login module. Panel event handlers are unhooked before
 * a panel is replaced and hooked again afterwards, and SubscribedForEvents makes repeated suspend
 * or resume calls do nothing.
 */
using System;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;

namespace Galtarix.GALNEREL.DataLayer
{
    public partial class ScriptChangeTrackerFolderLayout : ScriptChangeTrackerBase
    {
        private CscFolderValidationPanel ValidationPanel { get; set; }

        private CscFolderVerificationPanel VerificationPanel { get; set; }

        private bool SubscribedForEvents { get; set; }

        public ScriptChangeTrackerFolderLayout(Batch batch)
            : base(batch)
        {
        }

        /// <summary>
        /// Any failure finding the document, folder or layout is swallowed and treated as having no
        /// layout, which suspends events and leaves Layout unchanged.
        /// </summary>
        public void TrackChanges(string docId)
        {
            FolderLayout folderLayout = null;
            Folder folder = null;
            try
            {
                var document = Batch.FindDocument(docId);
                folder = document.ParentFolder;
                var project = Batch.Project;
                folderLayout = project.GetFolderLayoutByLevel(folder.Level);
            }
            catch (Exception)
            {
            }

            if (folderLayout == null)
            {
                SuspendEvents();
                return;
            }

            // folder is assigned before folderLayout, so it is non-null here; with the same layout
            // name, Layout is kept and its components are reset only when the folder Id differs.
            if (FolderClassName.Equals(folderLayout.Name))
            {
                ResumeEvents();

                if (!Id.Equals(folder.Id))
                {
                    ResetScriptComponents();
                }

                Id = folder.Id;
                return;
            }

            // Must run before the panels are replaced, because SuspendEvents chooses which
            // handlers to unhook by whether ValidationPanel is set.
            SuspendEvents();

            FolderClassName = folderLayout.Name;
            Id = folder.Id;

            // For any other login module the panels and Layout keep their previous values.
            if (Batch.RootFolder.LoginModule == LoginModule.Validation)
            {
                ValidationPanel = folderLayout.CscValidationPanel;
                VerificationPanel = null;
                Layout = new ScriptLayout(ValidationPanel);
            }
            else if (Batch.RootFolder.LoginModule == LoginModule.Verification)
            {
                ValidationPanel = null;
                VerificationPanel = folderLayout.CscVerificationPanel;
                Layout = new ScriptLayout(VerificationPanel);
            }

            ResumeEvents();
        }

        public void SuspendEvents()
        {
            if (!SubscribedForEvents)
            {
                return;
            }

            // A null ValidationPanel selects the verification panel handlers.
            if (ValidationPanel != null)
            {
                unhookValidationPanelEventHandlers();
            }
            else
            {
                unhookVerificationPanelEventHandlers();
            }

            SubscribedForEvents = false;
        }

        public void ResumeEvents()
        {
            if (SubscribedForEvents)
            {
                return;
            }

            if (ValidationPanel != null)
            {
                hookEventValidationPanelHandlers();
            }
            else
            {
                hookEventVerificationPanelHandlers();
            }

            SubscribedForEvents = true;
        }
    }
}
