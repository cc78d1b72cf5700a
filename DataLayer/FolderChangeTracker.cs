using Galtarix.Cascade.XDoc;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// While resumed, marks a folder field dirty when the folder's XFolder reports a change of that
    /// field, so the next UpdateFields sends it to the client.
    /// </summary>
    public class FolderChangeTracker
    {
        private readonly Folder _folder;
        private CscXFolder _attached;

        public FolderChangeTracker(Folder folder)
        {
            _folder = folder;
        }

        public void SuspendEvents()
        {
            if (_attached != null)
            {
                _attached.FieldChanged -= OnFieldChanged;
                _attached = null;
            }
        }

        public void ResumeEvents()
        {
            SuspendEvents();
            _attached = _folder.XFolder;
            if (_attached != null)
            {
                _attached.FieldChanged += OnFieldChanged;
            }
        }

        private void OnFieldChanged(CscXFolderField field)
        {
            foreach (FieldData fieldData in _folder.Fields)
            {
                if (fieldData.Name == field.Name)
                {
                    fieldData.SetDirty();
                }
            }
        }
    }
}
