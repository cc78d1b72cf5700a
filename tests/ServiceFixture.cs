using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services;
using Sessions = Galtarix.Mailroom.Reporting.Session;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The program as the example host sets it up for one login module: the capture-server stand-in over a temp copy
    /// of stubs/data and the operator's login token in the session. Test classes using it share the
    /// "BatchService.Session" collection, as the session is static.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        internal static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/data");

        public ServiceFixture(LoginModule module = LoginModule.Validation)
        {
            Copy(Data, Store);
            BackendDataLayerLoader.CurrentIBackendDataLayer = new CaptureServer.CaptureServer(Store);
            Sessions.ReportingSession reporting = module == LoginModule.Validation ? new Sessions.Validation("tester")
                : module == LoginModule.Verification ? (Sessions.ReportingSession)new Sessions.Verification("tester")
                : new Sessions.Correction("tester");
            BatchService.Session.Clear();
            BatchService.Session[StringConstants.USER_NAME_ATTRIBUTE] = "tester";
            BatchService.Session[StringConstants.USER_LOGINTOKEN_ATTRIBUTE] = new BackendLoginToken(module, 1, "tester", reporting);
        }

        /// <summary>The temp batch store.</summary>
        public string Store { get; } = Path.Combine(Path.GetTempPath(), "galnerel-" + Guid.NewGuid().ToString("N"));

        public string BatchFolder(string id) => Path.Combine(Store, "batches", id);

        /// <summary>Opens the batch through the batch service and loads its document of that global index, as the client does.</summary>
        public Document Load(string batchId, int index)
        {
            Batch batch = BatchService.GetBatchFromSession(batchId) ?? new BatchService().GetBatch(batchId, null);
            var doc = (Document)batch.GlobalDocumentIndexTable[index];
            return batch.GetDocumentFromBatch(BatchService.LoginToken, doc.Id, true, false, false, false).Doc;
        }

        /// <summary>A value as it travels: written as the server sends it, read as the client's type.</summary>
        public static T Wire<T>(object value)
        {
            var stream = new MemoryStream();
            new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
            stream.Position = 0;
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }

        public void Dispose()
        {
            BatchService.Session.Clear();
            Directory.Delete(Store, true);
        }

        internal static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
