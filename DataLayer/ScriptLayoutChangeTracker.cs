/*
 * Tracks script-made layout changes for both the form and the folder of a batch, and keeps the
 * class names of the two trackers in step.
 */
namespace Galtarix.GALNEREL.DataLayer
{    
    public class ScriptLayoutChangeTracker
    {
        public ScriptChangeTrackerFormLayout FormLayout { get; }
        public ScriptChangeTrackerFolderLayout FolderLayout { get; }

        public ScriptLayoutChangeTracker(Batch batch)
        {
            FormLayout = new ScriptChangeTrackerFormLayout(batch);
            FolderLayout = new ScriptChangeTrackerFolderLayout(batch);
        }

        public void SuspendEvents()
        {
            FormLayout.SuspendEvents();
            FolderLayout.SuspendEvents();
        }

        public void TrackLayoutChanges(string docId)
        {
            FormLayout.TrackChanges(docId);
            FolderLayout.TrackChanges(docId);

            // sync form and folder
            FormLayout.FolderClassName = FolderLayout.FolderClassName;
            // The copy runs after both TrackChanges calls, so each side gets the other's value for
            // the same document.
            FolderLayout.ClassName = FormLayout.ClassName;
        }

        public void UpdateGroupState(string docId, string groupName, bool groupIsFolder, bool isExpanded)
        {
            // Tracking runs first so both trackers are set to docId before the group state goes to
            // the form or folder tracker, as chosen by groupIsFolder.
            TrackLayoutChanges(docId);

            if (!groupIsFolder)
            {
                FormLayout.ScriptGroupUpdateStateFromClient(groupName, isExpanded);
            }
            else
            {
                FolderLayout.ScriptGroupUpdateStateFromClient(groupName, isExpanded);
            }
        }
    }        
}
