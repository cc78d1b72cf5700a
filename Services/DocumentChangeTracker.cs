using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// While resumed, follows the field changes of the document's XDoc (made by validation or by a
    /// script): the field is marked dirty so UpdateFields sends it again, and ValidateRequired is set.
    /// </summary>
    public class DocumentChangeTracker
    {
        private readonly Document _document;
        private CscXDocument _attached;

        public bool ValidateRequired { get; set; }

        public DocumentChangeTracker(Document document)
        {
            _document = document;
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
            _attached = _document.XDoc;
            if (_attached != null)
            {
                _attached.FieldChanged += OnFieldChanged;
            }
        }

        private void OnFieldChanged(CscXDocField field)
        {
            ValidateRequired = true;
            if (_document.FieldDictionary.ContainsKey(field.Name))
            {
                FieldData fieldData = _document.FieldDictionary[field.Name];
                fieldData.SetDirty();
                if (field.FieldType == CscExtractionFieldType.cscEXTFieldTypeTable)
                {
                    fieldData.Table.SetDirty();
                }
            }
        }
    }
}
