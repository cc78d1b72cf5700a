using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Server = Galtarix.CaptureServer.CaptureServer;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// Runs the capture-server stand-in on a store built in a temp folder from stubs/data: its project and copies of
    /// batch B0001's folder tree, with the Batch.json and root field value of each row below.
    /// </summary>
    public class CaptureServerTests : IDisposable
    {
        private static readonly object[][] Stored =
        {
            // Id, Name, BatchClass, Module, State, Priority, CreationDate, StationId, ScanUser, ScanStationId, HasError, Reserved01, root field
            new object[] { "T1", "Invoices March", "Invoices", "Validation", "Ready", 5, "2024-03-05T10:15:00", "SCAN-01", "jdoe", "ST-7", false, 0, "R-100" },
            new object[] { "T2", "Invoices April", "Invoices", "Validation", "Suspended", 2, "2024-04-02T08:00:00", "SCAN-02", "asmith", "ST-8", true, 3, "R-200" },
            new object[] { "T3", "Letters", "Letters", "Validation", "Ready", 10, "2024-03-05T16:45:00", "SCAN-01", "Jdoe", "ST-7", false, 4, "X-300" },
            new object[] { "T4", "Orders", "Orders", "Verification", "Ready", 1, "2024-03-01T09:00:00", "SCAN-03", "bwhite", "ST-9", false, 1, "R-400" },
            new object[] { "T5", "Invoices Feb", "Invoices", "Validation", "Completed", 1, "2024-02-01T09:00:00", "SCAN-01", "jdoe", "ST-7", false, 1, "R-500" }
        };
        private static readonly BackendLoginToken Jdoe = new BackendLoginToken(LoginModule.Validation, 1, "jdoe", null);
        private readonly string _store = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;
        private string _field;

        public CaptureServerTests()
        {
            ServiceFixture.Copy(Path.Combine(ServiceFixture.Data, "project"), Path.Combine(_store, "project"));
            foreach (object[] b in Stored)
            {
                string dir = Path.Combine(_store, "batches", (string)b[0]);
                ServiceFixture.Copy(Path.Combine(ServiceFixture.Data, "batches", "B0001"), dir);
                File.WriteAllText(Path.Combine(dir, "Batch.json"), JsonConvert.SerializeObject(new
                {
                    Name = b[1], BatchClass = b[2], Project = "../../project/Project.json", Module = b[3], State = b[4], Priority = b[5],
                    CreationDate = b[6], StationId = b[7], ScanUser = b[8], ScanStationId = b[9], HasError = b[10], Reserved01 = b[11]
                }));
                CscXFolder root = CscXFolder.Load(Path.Combine(dir, "Folder.json"));
                _field = root.Fields[0].Name;
                root.Fields[0].Text = (string)b[12];
                root.Save(Path.Combine(dir, "Folder.json"));
            }
            _server = new Server(_store);
        }

        public void Dispose() => Directory.Delete(_store, true);

        private BatchFilter Filter(string name, string op, string value) =>
            new BatchFilter { Criteria = new List<BatchFilterCriteria> { new BatchFilterCriteria(name, _field, op, value) } };

        private JObject Meta(string id) => JObject.Parse(File.ReadAllText(Path.Combine(_store, "batches", id, "Batch.json")));

        [Theory]
        [InlineData("Batch name", "Contains", "invoices", "T1,T2")]
        [InlineData("Batch name", "Starts with", "LET", "T3")]
        [InlineData("Batch name", "Not equal to", "letters", "T1,T2")]
        [InlineData("Batch name", "Greater than", "Invoices March", "T3")]
        [InlineData("Station ID", "Equal to", "scan-01", "T1,T3")]
        [InlineData("Scan user", "Equal to", "JDOE", "T1,T3")]
        [InlineData("Scan station ID", "Less than", "ST-8", "T1,T3")]
        [InlineData("Batch field", "Starts with", "r-", "T1,T2")]
        [InlineData("Batch class", "Equal to", "letters,Orders", "T3")]
        [InlineData("Status", "Equal to", "Suspended", "T2")]
        [InlineData("Priority", "Greater than", "4", "T1,T3")]
        [InlineData("Priority", "Not equal to", "5", "T2,T3")]
        [InlineData("Has error", "Equal to", "true", "T2")]
        [InlineData("Has error", "Equal to", "0", "T1,T3")]
        [InlineData("Batch creation date/time", "Same date as", "3/5/2024 11:00 PM", "T1,T3")]
        [InlineData("Batch creation date/time", "Greater than", "3/5/2024 12:00 PM", "T2,T3")]
        [InlineData("Reserved01", "Bit and", "1", "T2")]
        [InlineData("Reserved01", "Bit and", "6", "T2,T3")]
        [InlineData("Batch class", "Contains", "Let", "T1,T2,T3")]
        public void GetBatchList_AppliesTheCriterion(string name, string op, string value, string expected)
        {
            Assert.Equal(expected, string.Join(",", _server.GetBatchList(Jdoe, Filter(name, op, value)).Select(t => t.Id)));
        }

        [Fact]
        public void GetBatchList_ListsTheModulesQueueWithExtraData()
        {
            BackendBatchList list = _server.GetBatchList(new BackendLoginToken(LoginModule.Verification, 1, "jdoe", null), null);
            Assert.Equal("T4", list.Single().Id);
            Assert.Equal(list.ExtraData.Keys, list.Single().ExtraData.Keys);
            Assert.Equal(new[] { "1", "2024-03-01 09:00", "bwhite" }, list.Single().ExtraData.Values);
        }

        [Theory]
        [InlineData(false, null, "T1")]
        [InlineData(true, null, "T2")]
        [InlineData(true, "Letters", "T3")]
        public void GetNextBatch_OpensTheFirstByPriority(bool includeSuspended, string batchClass, string expected)
        {
            BatchFilter filter = batchClass == null ? null : Filter("Batch class", "Equal to", batchClass);
            BackendBatchToken token = _server.GetNextBatch(Jdoe, includeSuspended, filter, out CscXFolder root, out BatchChangesInfo info);
            Assert.Equal(expected, token.Id);
            Assert.Equal((string)Row(expected)[12], root.Fields[0].Text);
            Assert.Equal("Open", (string)Meta(expected)["State"]);
            Assert.Equal("jdoe", info.OpenedBy);
        }

        private static object[] Row(string id) => Stored.Single(s => (string)s[0] == id);

        [Theory]
        [InlineData("T1")]
        [InlineData("T4")]
        [InlineData("T5")]
        [InlineData("T9")]
        public void OpenBatch_RefusesLockedUnknownOrOtherQueueBatches(string id)
        {
            _server.OpenBatch(new BackendLoginToken(LoginModule.Validation, 1, "asmith", null), "T1", out _, out _);
            Assert.Throws<ApplicationException>(() => _server.OpenBatch(Jdoe, id, out _, out _));
        }

        [Theory]
        [InlineData("Suspended", null)]
        [InlineData("Completed", null)]
        [InlineData("Rejected", "Blurred scan")]
        public void Closing_WritesTheFolderStateAndReason(string state, string reason)
        {
            BackendBatchToken token = _server.OpenBatch(Jdoe, "T1", out CscXFolder root, out _);
            root.Fields[0].Text = "EDITED";
            token.ModInfo = "closed by jdoe";
            if (state == "Suspended")
                _server.SuspendBatch(Jdoe, token, root);
            else if (state == "Completed")
                _server.CloseBatch(Jdoe, token, root);
            else
                _server.RejectBatch(Jdoe, token, root, reason);
            JObject stored = Meta("T1");
            Assert.Equal(new[] { state, reason, null, "closed by jdoe" }, new[] { "State", "RejectReason", "LockedBy", "ModInfo" }.Select(k => (string)stored[k]));
            Assert.Equal("EDITED", CscXFolder.Load(Path.Combine(_store, "batches", "T1", "Folder.json")).Fields[0].Text);
        }

        [Fact]
        public void Lists_AndNotifications_ComeFromTheStore()
        {
            BackendBatchToken token = _server.OpenBatch(Jdoe, "T1", out CscXFolder root, out _);
            Assert.Equal(new[] { "Invoices", "Letters", "Orders" }, _server.GetPublishedBatchClasses(Jdoe));
            Assert.Equal(root.Fields.Select(f => f.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase), _server.GetBatchFieldNames(Jdoe));
            Assert.Equal(new[] { "R-100", "R-200", "R-400", "R-500", "X-300" }, _server.GetBatchFieldValues(Jdoe, _field));
            CscXDocInfo doc = root.GetDocInfoByGlobalIndex(0);
            _server.NotifyDocumentChanged(Jdoe, token, doc);
            Assert.StartsWith($"DocumentChanged | {Path.GetFileName(doc.FileName)} | 0 | jdoe | ", (string)Meta("T1")["Notifications"].Single());
        }
    }
}
