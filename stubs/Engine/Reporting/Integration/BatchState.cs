// Stand-in for the capture engine's reporting batch states (Galtarix.Reporting.Integration.BatchState).
namespace Galtarix.Reporting.Integration
{
    /// <summary>State a batch leaves the module in, as reported when its session closes the batch.</summary>
    public enum BatchState
    {
        PreviewBackend,
        Completed,
        Rejected,
        Suspended
    }
}
