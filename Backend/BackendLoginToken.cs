using Galtarix.Mailroom.Reporting.Session;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// The logged-in operator: module, 1-based module step, user name and the reporting session.
    /// </summary>
    public class BackendLoginToken
    {
        public LoginModule LoginModule { get; }

        public int ModuleStep { get; }

        public string UserName { get; }

        public ReportingSession ReportingSession { get; }

        public BackendLoginToken(LoginModule loginModule, int moduleStep, string userName, ReportingSession reportingSession)
        {
            LoginModule = loginModule;
            ModuleStep = moduleStep;
            UserName = userName;
            ReportingSession = reportingSession;
        }
    }
}
