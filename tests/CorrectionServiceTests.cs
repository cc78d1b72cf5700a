/*
 * Tests the correction service against batch B0003, opened under a Correction login, by comparing
 * what it serves and stores with the project and document JSON files in the fixture's store. Each
 * test opens the batch through BatchService, calls the service by the same batch id and checks the
 * result against the files. Fields are matched by the pair of document global index and field name
 * that Key builds. Changes the client would send are made by round-tripping a served field through
 * its data-contract JSON in Sent. Tests that write changes reread the store after SuspendBatch or
 * reopen the batch, so they check what was persisted as well as what is in memory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The correction service on the sample's correction batch B0003, with a Correction login as the example host
    /// makes it. Expected values are read from the copied store's project and document files.
    /// </summary>
    [Collection("BatchService.Session")]
    public class CorrectionServiceTests : IDisposable
    {
        /// <summary>
        /// The only batch these tests open; every service call passes it.
        /// </summary>
        private const string Id = "B0003";
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each test gets its own
        /// fixture, and Dispose releases it.
        /// </summary>
        private readonly ServiceFixture _host = new ServiceFixture(LoginModule.Correction);
        private readonly CorrectionService _service = new CorrectionService();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// GetBatch is called with null as its second argument; the cast holds only while the
        /// Correction login makes the batch a BatchCorrection.
        /// </summary>
        private BatchCorrection Open() => (BatchCorrection)new BatchService().GetBatch(Id, null);

        private string StoredFile(string name) => Path.Combine(_host.BatchFolder(Id), name);

        /// <summary>
        /// Folder.json is parsed again on every access and never cached, so reads made after a
        /// suspend see what was written.
        /// </summary>
        private JArray DocInfos => (JArray)JObject.Parse(File.ReadAllText(StoredFile("Folder.json")))["DocInfos"];

        /// <summary>
        /// The index counts positions in the DocInfos array, which StoredFields also uses as the
        /// document's global index.
        /// </summary>
        private JObject StoredDoc(int doc) => JObject.Parse(File.ReadAllText(StoredFile((string)DocInfos[doc]["File"])));

        /// <summary>The stored fields shown in correction: document (global index), its class, the field.</summary>
        private List<(int Doc, string Class, JObject Field)> StoredFields() =>
            DocInfos.SelectMany((info, doc) => StoredDoc(doc)["Fields"].Cast<JObject>().Where(f => (bool?)f["ShowInCorrection"] == true)
                .Select(f => (doc, (string)info["ExtractionClass"], f))).ToList();

        /// <summary>
        /// DocId alone cannot be compared with the stored files, so a served field is identified by
        /// its document's global index plus its name, the same shape as the tuples built from
        /// StoredFields.
        /// </summary>
        private static (int, string) Key(Batch batch, FieldDataCorrection field) => (batch.FindDocument(field.DocId).XDocInfo.GlobalIndex, field.Name);

        /// <summary>A served field as the client sends it back, edited.</summary>
        private static FieldDataCorrection Sent(FieldDataCorrection served, Action<JObject> edit)
        {
            // Uses the same data-contract serializer as the wire, so the JSON edited below uses
            // the member names a client sees, such as "chars", "value" and "docID".
            var serializer = new DataContractJsonSerializer(typeof(FieldDataCorrection));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, served);
            // Editing the JSON and deserializing again returns a new object, so the served field
            // passed in is left unchanged.
            JObject json = JObject.Parse(Encoding.UTF8.GetString(stream.ToArray()));
            edit(json);
            return (FieldDataCorrection)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json.ToString())));
        }

        [Fact]
        public void GetCorrectionFields_GivesTheCorrectionDocumentsFieldsInFieldOrder_WithTheirCharacters()
        {
            var stored = StoredFields();
            JObject project = JObject.Parse(File.ReadAllText(Path.Combine(_host.Store, "project", "Project.json")));
            BatchCorrection batch = Open();

            // Asks for the range 0 to stored.Count, which should be exactly every field marked
            // ShowInCorrection.
            List<FieldDataCorrection> fields = _service.GetCorrectionFields(Id, 0, stored.Count);

            // Distinct keeps first-occurrence order, so the root folder must hold only the
            // documents that have correction fields, in stored order.
            Assert.Equal(stored.Select(f => f.Doc).Distinct(), batch.RootFolder.Documents.Select(d => d.XDocInfo.GlobalIndex));
            // NumDocs still counts every document in Folder.json, not only those with correction
            // fields.
            Assert.Equal(DocInfos.Count, batch.NumDocs);
            // The default load order is by field: ordinal field name, then extraction class, then
            // document index. For example, "Amount" in documents 2 and 0 comes before "Date" in
            // document 1, ordered as 0 and then 2.
            Assert.Equal(stored.OrderBy(f => (string)f.Field["Name"], StringComparer.Ordinal).ThenBy(f => f.Class, StringComparer.Ordinal).ThenBy(f => f.Doc)
                .Select(f => (f.Doc, (string)f.Field["Name"])), fields.Select(f => Key(batch, f)));
            foreach (FieldDataCorrection field in fields)
            {
                // Single relies on each field name occurring once per document.
                JObject expected = stored.Single(f => (f.Doc, (string)f.Field["Name"]) == Key(batch, field)).Field;
                var chars = expected["Chars"].ToList();
                int rejected = chars.Count(c => (bool?)c["IsRejected"] == true);
                // The class definition is the first JSON object anywhere in the project with this
                // class name and a Fields array; its field entry supplies CorrectionLimit and
                // CorrectionMode.
                JObject definition = project.Descendants().OfType<JObject>().First(c => (string)c["Name"] == field.DocClassName && c["Fields"] != null)["Fields"]
                    .Cast<JObject>().First(f => (string)f["Name"] == field.Name);
                Assert.Equal((string)expected["Text"], field.Value);
                Assert.Equal(chars.Select(c => (string)c["Text"]), field.Chars.Select(c => c.Text));
                Assert.Equal(rejected, field.NumberOfRejectedChars);
                // A missing CorrectionLimit counts as 0, and CorrectionMode is parsed from its
                // enum member name.
                Assert.Equal(FieldDataCorrection.IsSingleKeyMode(chars.Count, rejected, (int?)definition["CorrectionLimit"] ?? 0,
                    (CscCorrectionMode)Enum.Parse(typeof(CscCorrectionMode), (string)definition["CorrectionMode"])), field.SinglekeyMode);
            }
        }

        [Fact]
        public void DocumentLoadingOrder_GivesTheFieldsDocumentByDocument()
        {
            string projectFile = Path.Combine(_host.Store, "project", "Project.json");
            // The project's load order is switched by text replacement before the batch is opened,
            // because the setting is read when the batch opens.
            File.WriteAllText(projectFile, File.ReadAllText(projectFile).Replace("cscCorrectionLoadOrderField", "cscCorrectionLoadOrderDocument"));
            BatchCorrection batch = Open();

            List<FieldDataCorrection> fields = _service.GetCorrectionFields(Id, 0, batch.CorrectionFieldCount);

            // With load order by document, the fields arrive grouped by ascending document index,
            // so sorting the stored document indexes reproduces the sequence.
            Assert.Equal(StoredFields().Select(f => f.Doc).OrderBy(d => d), fields.Select(f => Key(batch, f).Item1));
        }

        [Theory]
        [InlineData(1, 3)]
        [InlineData(2, 2)]
        [InlineData(3, 50)]
        public void GetCorrectionFields_PagesFromStartToBeforeEnd(int start, int end)
        {
            BatchCorrection batch = Open();
            // The full list of all CorrectionFieldCount fields is the reference that each page
            // must match as a slice.
            var all = _service.GetCorrectionFields(Id, 0, batch.CorrectionFieldCount).Select(f => Key(batch, f)).ToList();

            // The end index is exclusive and is clamped to the count: with 10 fields, (3, 50)
            // expects items 3 to 9, and (2, 2) expects an empty page.
            Assert.Equal(all.Skip(start).Take(Math.Min(end, all.Count) - start), _service.GetCorrectionFields(Id, start, end).Select(f => Key(batch, f)));
        }

        [Theory]
        [InlineData(-1, 2)]
        [InlineData(3, 1)]
        public void GetCorrectionFields_OutOfBounds_IsAnError(int start, int end)
        {
            Open();

            // A negative start and a start beyond the end are both rejected with
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => _service.GetCorrectionFields(Id, start, end));
        }

        [Theory]
        [InlineData(5, 1, 0, CscCorrectionMode.cscCorrectionModeSingleKey, true)]
        [InlineData(5, 5, 9, CscCorrectionMode.cscCorrectionModeAllCharacters, false)]
        [InlineData(20, 3, 7, CscCorrectionMode.cscCorrectionModeByAvrRej, true)]
        [InlineData(20, 3, 6, CscCorrectionMode.cscCorrectionModeByAvrRej, false)]
        [InlineData(20, 0, 7, CscCorrectionMode.cscCorrectionModeByAvrRej, false)]
        [InlineData(5, 2, 3, CscCorrectionMode.cscCorrectionBySingleKey, true)]
        [InlineData(5, 3, 3, CscCorrectionMode.cscCorrectionBySingleKey, false)]
        public void SingleKeyMode_FollowsTheModeAndTheRejectedCharacters(int chars, int rejected, int limit, CscCorrectionMode mode, bool singleKey)
        {
            // The rows show that SingleKey mode is always single key and AllCharacters never is.
            // Under ByAvrRej, 3 of 20 rejected is single key with limit 7 but not with limit 6,
            // and no rejected characters is never single key. Under BySingleKey, 2 rejected with
            // limit 3 is single key but 3 is not.
            Assert.Equal(singleKey, FieldDataCorrection.IsSingleKeyMode(chars, rejected, limit, mode));
        }

        [Fact]
        public void GetFieldSnippet_IsThePageImageCutAtTheField()
        {
            BatchCorrection batch = Open();
            // Uses the first served field; its stored position gives the page area that the
            // snippet should reproduce.
            FieldDataCorrection field = _service.GetCorrectionFields(Id, 0, 1)[0];
            int doc = Key(batch, field).Item1;
            JObject stored = (JObject)StoredDoc(doc)["Fields"].First(f => (string)f["Name"] == field.Name);

            using (var snippet = new Bitmap(_service.GetFieldSnippet(Id, field.DocId, field.Name)))
            using (var page = new Bitmap(StoredFile((string)DocInfos[doc]["Images"][0])))
            {
                // The share of dark pixels inside the stored field rectangle on the first page
                // image is the reference for the snippet.
                double inked = Inked(page, new Rectangle((int)stored["Left"], (int)stored["Top"], (int)stored["Width"], (int)stored["Height"]));
                Assert.Equal(new Size(field.Width, field.Height), snippet.Size);
                // The area must hold real ink, otherwise the range check below would also pass on
                // a blank snippet.
                Assert.True(inked > 0.05);
                // The snippet's ink share may differ from the page area's by at most 0.05 either
                // way.
                Assert.InRange(Inked(snippet, new Rectangle(Point.Empty, snippet.Size)), inked - 0.05, inked + 0.05);
            }
        }

        /// <summary>The share of dark pixels in an area.</summary>
        private static double Inked(Bitmap image, Rectangle area) =>
            Enumerable.Range(area.Left, area.Width).SelectMany(x => Enumerable.Range(area.Top, area.Height).Select(y => image.GetPixel(x, y)))
                .Count(p => p.GetBrightness() < 0.5) / (double)(area.Width * area.Height);

        [Fact]
        public void SetCorrectionFields_WritesCharactersAndValues_KeptWhenSuspended_WithTheStatistics()
        {
            BatchCorrection batch = Open();
            List<FieldDataCorrection> served = _service.GetCorrectionFields(Id, 0, batch.CorrectionFieldCount);
            // Needs one invalid field with rejected characters to correct character by character,
            // and one invalid field in another document to correct by value alone.
            FieldDataCorrection byChars = served.First(f => f.NumberOfRejectedChars > 0 && !f.Valid);
            FieldDataCorrection byValue = served.First(f => f.DocId != byChars.DocId && !f.Valid);
            // The expected text keeps accepted characters and replaces each rejected one with "0",
            // matching the per-character edit below.
            string corrected = string.Concat(byChars.Chars.Select(c => c.IsRejected ? "0" : c.Text));
            string typed = byValue.Value.Replace('O', '0');
            int charsDoc = Key(batch, byChars).Item1, valueDoc = Key(batch, byValue).Item1;

            _service.SetCorrectionFields(Id, new List<FieldDataCorrection>
            {
                Sent(byChars, f =>
                {
                    // Each rejected character entry gets "s" set to "0", "r" cleared and "c" set
                    // to 1.0, so the characters agree with the corrected value.
                    foreach (JObject c in f["chars"].Where(c => (bool)c["r"])) { c["s"] = "0"; c["r"] = false; c["c"] = 1.0; }
                    // keyStrokes, time and start feed the document's user statistic that is
                    // checked after the suspend.
                    f["value"] = corrected; f["userChanged"] = true; f["keyStrokes"] = 2; f["time"] = 3000; f["start"] = 1710061200000L;
                }),
                Sent(byValue, f => { f["chars"] = null; f["value"] = typed; f["userChanged"] = true; f["keyStrokes"] = 8; f["time"] = 5000; })
            });
            // Suspending writes the batch back to the store, which the file reads below depend on.
            new BatchService().SuspendBatch(Id, new List<FolderModified>(), new List<DocumentModified>(), false);

            JObject charsField = (JObject)StoredDoc(charsDoc)["Fields"].First(f => (string)f["Name"] == byChars.Name);
            JObject valueField = (JObject)StoredDoc(valueDoc)["Fields"].First(f => (string)f["Name"] == byValue.Name);
            Assert.Equal(corrected, (string)charsField["Text"]);
            Assert.Equal(corrected, string.Concat(charsField["Chars"].Select(c => (string)c["Text"])));
            // No character may stay rejected once the correction is saved.
            Assert.DoesNotContain(charsField["Chars"], c => (bool)c["IsRejected"]);
            Assert.Equal(typed, (string)valueField["Text"]);
            Assert.True((bool)valueField["Valid"] && (bool)charsField["Valid"]);
            // The newest entry in UsrStatistics is expected to carry the login user, the
            // keystrokes and time that were sent, and a DateTime built from the start value.
            JToken statistic = StoredDoc(charsDoc)["UsrStatistics"].Last;
            Assert.Equal(("tester", 2, 3000, "20240310090000"), ((string)statistic["UserName"], (int)statistic["Keystrokes"], (int)statistic["TimeSpan"], (string)statistic["DateTime"]));

            // Reopening the batch reads the suspended files again, so the corrected values must
            // survive the round trip.
            BatchCorrection again = Open();
            Assert.Equal(corrected, again.FieldsForCorrection.Single(f => Key(again, f) == (charsDoc, byChars.Name)).Value);
            Assert.Equal(typed, again.FieldsForCorrection.Single(f => Key(again, f) == (valueDoc, byValue.Name)).Value);
        }

        [Fact]
        public void SetCorrectionFields_AddsEachCallsKeystrokesAndTimeToTheDocumentsStatistic()
        {
            BatchCorrection batch = Open();
            // Needs a document with at least two correction fields, so that two fields of one
            // document can be sent in one call.
            var served = _service.GetCorrectionFields(Id, 0, batch.CorrectionFieldCount).GroupBy(f => f.DocId).First(g => g.Count() > 1).ToList();
            Func<FieldDataCorrection, int, int, long, FieldDataCorrection> edit = (f, keys, time, start) =>
                Sent(f, j => { j["keyStrokes"] = keys; j["time"] = time; j["start"] = start; });

            // The first call sends two fields of the same document, and the second call resends
            // one of them later.
            _service.SetCorrectionFields(Id, new List<FieldDataCorrection> { edit(served[0], 3, 1000, 1710061260000L), edit(served[1], 4, 2000, 1710061200000L) });
            _service.SetCorrectionFields(Id, new List<FieldDataCorrection> { edit(served[1], 5, 4000, 1710061320000L) });

            // These statistics are read from the batch object opened at the start, so the service
            // must have changed that same in-memory batch.
            var statistic = batch.FindDocument(served[0].DocId).XDoc.UsrStatistics.Last();
            // The document statistic adds up everything sent: 3+4+5 = 12 keystrokes and
            // 1000+2000+4000 = 7000 for time.
            Assert.Equal((3 + 4 + 5, 1000 + 2000 + 4000, "20240310090200"), (statistic.Keystrokes, statistic.TimeSpan, statistic.DateTime));
            // The per-field statistic of the resent field holds 5, the latest call's value, not
            // 4+5.
            Assert.Equal(5, batch.FindDocument(served[0].DocId).XDocInfo.ActiveSessionStatistics.FieldStatistics.get_ItemByName(served[1].Name).Keystrokes);
        }

        [Fact]
        public void SetCorrectionFields_TakesBackAnEmptyFieldWithoutAPosition()
        {
            // The first shown field of document 0 is emptied and given PageIndex -1 before the
            // batch opens. Replace handling swaps its arrays for empty ones instead of merging
            // them by index.
            JObject doc = StoredDoc(0);
            ((JObject)doc["Fields"].First(f => (bool?)f["ShowInCorrection"] == true)).Merge(JObject.Parse("{Text: '', PageIndex: -1, Words: [], Chars: []}"),
                new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            File.WriteAllText(StoredFile((string)DocInfos[0]["File"]), doc.ToString());
            BatchCorrection batch = Open();
            FieldDataCorrection empty = _service.GetCorrectionFields(Id, 0, batch.CorrectionFieldCount).First(f => f.Value == "" && f.PageIndex < 0);

            // The field is sent back unchanged; an empty value with no position must not be marked
            // valid.
            _service.SetCorrectionFields(Id, new List<FieldDataCorrection> { Sent(empty, f => { }) });

            Assert.False(batch.FieldsForCorrection.Single(f => f.DocId == empty.DocId && f.Name == empty.Name).Valid);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void AnUnknownDocumentOrField_IsAnError(bool knownDocument, bool set)
        {
            BatchCorrection batch = Open();
            FieldDataCorrection field = _service.GetCorrectionFields(Id, 0, 1)[0];
            // The cases are an unknown document with a real field and a known document with an
            // unknown field. Only the second is also tried through SetCorrectionFields.
            string docId = knownDocument ? field.DocId : Guid.NewGuid().ToString();
            string name = knownDocument ? "NoSuchField" : field.Name;

            Assert.Throws<ApplicationException>(() =>
            {
                if (set)
                    _service.SetCorrectionFields(Id, new List<FieldDataCorrection> { Sent(field, f => { f["docID"] = docId; f["name"] = name; }) });
                else
                    _service.GetFieldSnippet(Id, docId, name);
            });
        }
    }
}
