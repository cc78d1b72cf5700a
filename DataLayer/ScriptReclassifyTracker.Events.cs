namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Listens to the validation form of the tracked document's class for a reclassification by script.
    /// </summary>
    public partial class ScriptReclassifyTracker
    {
        public void SuspendEvents()
        {
            if (_subscribedForEvents)
            {
                _cscValidationForm.OnDocumentReclassified -= CscValidationForm_OnDocumentReclassified;
                _subscribedForEvents = false;
            }
            _cscValidationForm = null;
        }

        private void ResumeEvents(DocClass docClass)
        {
            if (_subscribedForEvents)
            {
                return;
            }

            _cscValidationForm = docClass.Layout.CscValidationForm;
            _cscValidationForm.OnDocumentReclassified += CscValidationForm_OnDocumentReclassified;
            _subscribedForEvents = true;
        }
    }
}
