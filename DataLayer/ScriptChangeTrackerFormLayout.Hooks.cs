namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Connects the form's script layout events to this tracker's Script* handlers.
    /// </summary>
    public partial class ScriptChangeTrackerFormLayout
    {
        private void hookEventValidationFormHandlers() => ScriptHostEvents.Attach(ValidationForm, this);

        private void unhookValidationFormEventHandlers() => ScriptHostEvents.Detach(ValidationForm, this);

        private void hookEventVerificationFormHandlers() => ScriptHostEvents.Attach(VerificationForm, this);

        private void unhookVerificationFormEventHandlers() => ScriptHostEvents.Detach(VerificationForm, this);
    }
}
