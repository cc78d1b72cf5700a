using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The program as the example host sets it up: the capture-server stand-in over a temp copy of stubs/data and a
    /// Validation login in the session. The session is static, so test classes deriving from this join the
    /// collection "BatchService.Session".
    /// </summary>
    public abstract class ServiceFixture : IDisposable
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/data");
        protected readonly string Store = Path.Combine(Path.GetTempPath(), "galnerel-" + Guid.NewGuid().ToString("N"));

        protected ServiceFixture()
        {
            Copy(Data, Store);
            BackendDataLayerLoader.CurrentIBackendDataLayer = new CaptureServer.CaptureServer(Store);
            BatchService.Session.Clear();
            BatchService.Session[StringConstants.USER_NAME_ATTRIBUTE] = "tester";
            BatchService.Session[StringConstants.USER_LOGINTOKEN_ATTRIBUTE] =
                new BackendLoginToken(LoginModule.Validation, 1, "tester", new Mailroom.Reporting.Session.Validation("tester"));
        }

        public void Dispose()
        {
            BatchService.Session.Clear();
            Directory.Delete(Store, true);
        }

        protected string BatchFolder(string id) => Path.Combine(Store, "batches", id);

        /// <summary>A value as it travels: written as the server sends it, read as the client's type.</summary>
        protected static T Wire<T>(object value)
        {
            var stream = new MemoryStream();
            new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
            stream.Position = 0;
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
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
