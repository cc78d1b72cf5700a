using System;
using System.IO;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;
using Sessions = Galtarix.Mailroom.Reporting.Session;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The program as the example host sets it up: the capture-server stand-in over a temp copy of stubs/data and an
    /// operator logged in to one module (step 1) in the session. Dispose drops the session and the copy.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/data");

        public ServiceFixture(LoginModule module)
        {
            Copy(Data, Store);
            BackendDataLayerLoader.CurrentIBackendDataLayer = new CaptureServer.CaptureServer(Store);
            BatchService.Session.Clear();
            BatchService.Session[StringConstants.USER_NAME_ATTRIBUTE] = "tester";
            Sessions.ReportingSession reporting = module switch
            {
                LoginModule.Verification => new Sessions.Verification("tester"),
                LoginModule.Correction => new Sessions.Correction("tester"),
                _ => new Sessions.Validation("tester")
            };
            BatchService.Session[StringConstants.USER_LOGINTOKEN_ATTRIBUTE] = new BackendLoginToken(module, 1, "tester", reporting);
        }

        public string Store { get; } = Path.Combine(Path.GetTempPath(), "galnerel-" + Guid.NewGuid().ToString("N"));

        public string BatchFolder(string id) => Path.Combine(Store, "batches", id);

        public void Dispose()
        {
            BatchService.Session.Clear();
            Directory.Delete(Store, true);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
