namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Connects the folder panel's script layout events to this tracker's Script* handlers.
    /// </summary>
    public partial class ScriptChangeTrackerFolderLayout
    {
        private void hookEventValidationPanelHandlers() => ScriptHostEvents.Attach(ValidationPanel, this);

        private void unhookValidationPanelEventHandlers() => ScriptHostEvents.Detach(ValidationPanel, this);

        private void hookEventVerificationPanelHandlers() => ScriptHostEvents.Attach(VerificationPanel, this);

        private void unhookVerificationPanelEventHandlers() => ScriptHostEvents.Detach(VerificationPanel, this);
    }
}
