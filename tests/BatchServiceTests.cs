/*
 * Tests the batch service's list, open, suspend, commit and reject operations and its collections
 * against the stored batches, deriving most expected values from the stored Batch.json and
 * Folder.json files. Stored enumerates the batch folders in ordinal order; Waiting picks those the
 * Validation module lists; Root loads a batch's folder tree straight from its file, so the
 * service's view can be compared with the store. The last test passes a service exception through
 * the error handler to check the HTTP reply it builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services;
using Galtarix.GALNEREL.Services.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The batch service as the example host sets it up: the capture-server stand-in over a temp copy of stubs/data
    /// and a Validation login in the session. Expected values are read from the copied store.
    /// </summary>
    [Collection("BatchService.Session")]
    public class BatchServiceTests : ServiceFixture
    {
        private readonly BatchService _service = new BatchService();

        /// <summary>Id and Batch.json of every stored batch.</summary>
        private IEnumerable<(string Id, JObject Meta)> Stored() =>
            Directory.GetDirectories(Path.Combine(Store, "batches")).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => (Path.GetFileName(d), JObject.Parse(File.ReadAllText(Path.Combine(d, "Batch.json")))));

        /// <summary>
        /// Batches in the Validation module that are Ready, or also Suspended when asked, in
        /// directory order; list assertions rely on this order.
        /// </summary>
        private List<string> Waiting(bool includeSuspended) =>
            Stored().Where(b => (string)b.Meta["Module"] == "Validation"
                && ((string)b.Meta["State"] == "Ready" || includeSuspended && (string)b.Meta["State"] == "Suspended")).Select(b => b.Id).ToList();

        /// <summary>
        /// Ids in the order GetBatchList returns them.
        /// </summary>
        private List<string> Listed(bool useFilter, BatchFilter filter) =>
            _service.GetBatchList(useFilter, filter).Records.Select(t => t.Id).ToList();

        private static CscXFolder Root(string folder) => CscXFolder.Load(Path.Combine(folder, "Folder.json"));

        [Fact]
        public void GetBatchList_ListsTheModulesWaitingBatches_AndAKeptFilterShrinksIt()
        {
            // The class of the first waiting batch, so the filter matches at least one batch.
            string batchClass = (string)Stored().First(b => b.Id == Waiting(true)[0]).Meta["BatchClass"];
            var filter = new BatchFilter { Criteria = new List<BatchFilterCriteria> { new BatchFilterCriteria("Batch class", "", "Equal to", batchClass) } };

            Assert.Equal(Waiting(true), Listed(false, null));
            List<string> filtered = Listed(true, filter);
            Assert.Equal(Waiting(true).Where(id => (string)Stored().First(b => b.Id == id).Meta["BatchClass"] == batchClass), filtered);
            // The store must hold waiting batches of more than one class for the filter to shrink
            // the list.
            Assert.True(filtered.Count < Waiting(true).Count);
            // With useFilter true and no filter sent, the service reuses the filter kept from the
            // previous call.
            Assert.Equal(filtered, Listed(true, null));
            // With useFilter false, the kept filter has no effect on the list.
            Assert.Equal(Waiting(true), Listed(false, null));
        }

        [Fact]
        public void GetBatch_OpensTheStoredBatch_AndLeavesOutAProjectTheClientHas()
        {
            // The first Ready batch, suspended ones excluded.
            string id = Waiting(false)[0];

            Batch batch = _service.GetBatch(id, null);

            Assert.IsType<BatchValidation>(batch);
            Assert.Equal((string)Stored().First(b => b.Id == id).Meta["Name"], batch.Name);
            Assert.Equal(Root(BatchFolder(id)).GetTotalDocumentCount(), batch.NumDocs);
            Assert.Equal(Root(BatchFolder(id)).Fields.Select(f => f.Text), batch.RootFolder.Fields.Select(f => f.Value.Split('\n')[0])); // combo values carry "\n<tag>"
            Assert.NotNull(batch.Project);
            // Serialising the project with the data contract serializer must not throw.
            new DataContractSerializer(typeof(Project)).WriteObject(Stream.Null, batch.Project); // combo fill styles included
            // Opening a batch makes it the session's batch.
            Assert.Same(batch, BatchService.GetBatchFromSession(null));
            // Opening locks the stored batch under the fixture's user.
            Assert.Equal("tester", (string)JObject.Parse(File.ReadAllText(Path.Combine(BatchFolder(id), "Batch.json")))["LockedBy"]);

            // When the client sends the project file name it already has, the project is left out
            // but the batch itself still comes back.
            Batch again = _service.GetBatch(id, batch.ProjectFileName);
            Assert.Null(again.Project);
            Assert.Equal(batch.NumDocs, again.NumDocs);
        }

        [Fact]
        public void GetBatch_InVerification_CarriesTheOperatorsPermissionsAndRejectNotesFromTheSettings()
        {
            using (new ServiceFixture(LoginModule.Verification))
            {
                // The cast fails unless a Verification login opens the batch as a
                // BatchVerification.
                var batch = (BatchVerification)new BatchService().GetBatch("B0002", null);

                Assert.Equal(new[] { Settings.Default.AllowAnnotations, Settings.Default.AllowAddCommand, Settings.Default.AllowDeleteCommand, Settings.Default.AllowCopyCommand },
                    new[] { batch.AllowAnnotations, batch.AllowAddCommand, batch.AllowDeleteCommand, batch.AllowCopyCommand });
                // Guards the next equality, which would also pass on two empty lists.
                Assert.NotEmpty(batch.RejectionNotes);
                Assert.Equal(Settings.Default.RejectionNotes.Cast<string>(), batch.RejectionNotes);
                // Batch editing stays off in Verification.
                Assert.False(batch.AllowBatchEditing);
            }
        }

        [Fact]
        public void GetBatch_NamesDocumentsAndFoldersFromTheProjectsTemplates_AndOthersKeepTheirNames()
        {
            Batch batch = _service.GetBatch("B0001", null);

            Folder envelope = batch.RootFolder.Folders[0];
            Assert.Equal("Customer 100234 (Jane Miller)", envelope.Name);
            // Folder and document names are built from the project's templates and the stored
            // field values.
            Assert.Equal("Invoice INV-0042 from ACME SUPPLYS", envelope.Documents[0].DisplayName);
            // This document has no template to fill, so it keeps its stored name.
            Assert.Equal("Price list", batch.RootFolder.Folders[1].Documents[0].DisplayName);
        }

        [Fact]
        public void GetNextBatch_OpensTheWaitingBatchOfHighestPriority()
        {
            // B0004 is the waiting batch with the highest priority in the store.
            Assert.Equal("B0004", _service.GetNextBatch(false, null, false, null).Id);
        }

        [Fact]
        public void SuspendBatch_StoresTheSentFieldEdits_AndTheBatchComesBackWithThem()
        {
            string id = Waiting(false)[0];
            Batch batch = _service.GetBatch(id, null);
            Document doc = batch.GlobalDocumentIndexTable.Values.Cast<Document>().First();
            // Loads the document with its fields, which the batch tree alone does not carry.
            Document loaded = batch.GetDocumentFromBatch(BatchService.LoginToken, doc.Id, true, false, false, false).Doc;
            string fieldName = loaded.Fields.First(f => f.FieldStyle == FieldDefStyle.Standard).Name;
            DocumentModified changed = Wire<DocumentModified>(loaded);
            FieldData field = changed.Fields.First(f => f.Name == fieldName);
            field.Value = "Edited 42";
            // Flagged as changed by the user, like an edit sent from the client.
            field.UserChanged = true;

            BatchServiceClosingResult result = _service.SuspendBatch(id, null, new List<DocumentModified> { changed }, false);

            Assert.Equal("Suspended", result.State);
            Assert.Equal("Suspended", (string)JObject.Parse(File.ReadAllText(Path.Combine(BatchFolder(id), "Batch.json")))["State"]);
            // Suspending takes the batch out of the session.
            Assert.Null(BatchService.GetBatchFromSession(id));
            Batch reopened = _service.GetBatch(id, null);
            Document stored = reopened.GlobalDocumentIndexTable.Values.Cast<Document>().First();
            // The reopened batch reads the edit back from the store.
            Assert.Equal("Edited 42", reopened.GetDocumentFromBatch(BatchService.LoginToken, stored.Id, true, false, false, false).Doc.FindField(fieldName).Value);
        }

        [Fact]
        public void SuspendBatch_MarksOrUnmarksTheDocumentForSpecificLearning_AsTheClientSays_ButKeepsAutomaticTraining()
        {
            string id = Waiting(false)[0], file = Path.Combine(BatchFolder(id), "Doc0001.json"); // its first document, Vendor trains automatically
            // The stored Vendor field is marked Modified by inserting the key after its name.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"Name\": \"Vendor\",", "\"Name\": \"Vendor\", \"Modified\": true,"));
            // Cases as (sent, Vendor edited, expected mark): the client's flag marks the document,
            // no flag and no edit unmarks it, and an edit to Vendor marks it even without the
            // flag.
            foreach ((bool sent, bool editVendor, bool marked) in new[] { (true, false, true), (false, false, false), (false, true, true) })
            {
                DocumentModified changed = Wire<DocumentModified>(Load(id, 0));
                changed.SpecificOnlineEnabled = sent;
                changed.Fields.First(f => f.Name == "Vendor").UserChanged = editVendor;
                _service.SuspendBatch(id, null, new List<DocumentModified> { changed }, false);
                Assert.Equal(marked, Load(id, 0).SpecificOnlineEnabled);
                _service.SuspendBatch(id, null, null, false);
            }
        }

        [Fact]
        public void CommitBatch_CompletesTheBatch_AndTakesItOutOfTheList()
        {
            string id = Waiting(false)[0];
            _service.GetBatch(id, null);

            // Commit reports the new state in its result.
            Assert.Equal("Completed", _service.CommitBatch(id, null, null, false).State);

            Assert.Equal("Completed", (string)JObject.Parse(File.ReadAllText(Path.Combine(BatchFolder(id), "Batch.json")))["State"]);
            // A completed batch no longer waits in Validation, so the list drops it.
            Assert.DoesNotContain(id, Listed(false, null));
        }

        [Fact]
        public void RejectBatch_StoresTheStateAndReason_AndTakesItOutOfTheList()
        {
            string id = Waiting(false)[0];
            _service.GetBatch(id, null);

            Assert.Equal("Rejected", _service.RejectBatch(id, "Pages missing", null, null, false).State);

            JObject meta = JObject.Parse(File.ReadAllText(Path.Combine(BatchFolder(id), "Batch.json")));
            Assert.Equal("Rejected", (string)meta["State"]);
            // The rejection reason is stored beside the state.
            Assert.Equal("Pages missing", (string)meta["RejectReason"]);
            Assert.DoesNotContain(id, Listed(false, null));
        }

        [Fact]
        public void GetPublishedBatchClassCollection_ListsTheStoredBatchClasses()
        {
            // Classes of every stored batch, whatever its module or state, compared without regard
            // to order.
            Assert.Equal(Stored().Select(b => (string)b.Meta["BatchClass"]).Distinct().OrderBy(c => c),
                _service.GetPublishedBatchClassCollection().OrderBy(c => c));
        }

        [Fact]
        public void GetBatchFieldNamesCollection_ListsTheStoredBatchFields()
        {
            // Field names of all stored root folders, each name once.
            Assert.Equal(Stored().SelectMany(b => Root(BatchFolder(b.Id)).Fields.Select(f => f.Name)).Distinct().OrderBy(n => n),
                _service.GetBatchFieldNamesCollection().OrderBy(n => n));
        }

        [Fact]
        public void GetBatchFieldValuesCollection_ListsOneFieldsStoredValues()
        {
            // The first field of the first stored batch supplies the name asked for.
            string name = Root(BatchFolder(Stored().First().Id)).Fields[0].Name;

            // Expected: the field's non-empty values across all batches, each once; batches
            // without the field are skipped.
            Assert.Equal(Stored().Select(b => Root(BatchFolder(b.Id)).Fields.FirstOrDefault(f => f.Name == name)?.Text)
                    .Where(v => !string.IsNullOrEmpty(v)).Distinct().OrderBy(v => v),
                _service.GetBatchFieldValuesCollection(name).OrderBy(v => v));
        }

        [Fact]
        public void AnUnknownBatch_IsADataException_ThatTheErrorHandlerRepliesWith400()
        {
            // An unknown batch id throws a DataException.
            var error = Assert.Throws<DataException>(() => _service.SuspendBatch("NOPE", null, null, false));
            Message reply = null;

            new ServiceErrorHandler().ProvideFault(error, MessageVersion.None, ref reply);

            // The handler replies with HTTP 400 Bad Request.
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name]).StatusCode);
            XElement body = XElement.Load(reply.GetReaderAtBodyContents());
            // The body carries the exception's code and a message that names the unknown id.
            Assert.Equal(error.Code.ToString(), body.Element("code").Value);
            Assert.Contains("NOPE", body.Element("message").Value);
        }
    }
}
