/*
 * Tests the document service on batches B0001 to B0003, opened under the login module each test
 * chooses, against the project, document and lookup files in the fixture's store. Project scripts
 * are stood in for by .NET handlers attached to the validation form's and folder panel's events,
 * so tests can see what a script reads and return what it changes. Tests that change project
 * settings or the lookup database create the fixture first, edit the store, and only then open the
 * batch. Open reuses that fixture. Tests that change Settings.Default restore the old value in a
 * finally block, because those settings are shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services;
using Galtarix.GALNEREL.Services.Properties;
using Newtonsoft.Json.Linq;
using Xunit;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;
using ImageResolution = Galtarix.GALNEREL.Services.ImageResolution;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The document service on batches opened as the example host does (ServiceFixture). Project scripts are played
    /// by .NET handlers on the script hosts' events; expected values are read from the copied store.
    /// </summary>
    [Collection("BatchService.Session")]
    public class DocumentServiceTests : IDisposable
    {
        /// <summary>
        /// A single service instance per test; it finds the batch again from the id passed to each
        /// call.
        /// </summary>
        private readonly DocumentService _service = new DocumentService();
        /// <summary>
        /// Created on first use in Open, or earlier by a test that must edit the store before the
        /// batch opens.
        /// </summary>
        private ServiceFixture _fixture;
        /// <summary>
        /// The batch most recently opened; Docs, Loaded and Form all read from it.
        /// </summary>
        private Batch _batch;

        public void Dispose() => _fixture?.Dispose();

        private Batch Open(string id, LoginModule module = LoginModule.Validation)
        {
            // An existing fixture is kept, so the module argument takes effect only when no
            // fixture exists yet. Reopening the same batch keeps the same store.
            _fixture = _fixture ?? new ServiceFixture(module);
            return _batch = new BatchService().GetBatch(id, null);
        }

        /// <summary>
        /// The documents in the order of the batch's global index table; index 0 is the document
        /// most tests use.
        /// </summary>
        private List<Document> Docs => _batch.GlobalDocumentIndexTable.Values.Cast<Document>().ToList();

        private Document Loaded(int index) => _batch.FindAndLoadDocument(Docs[index].Id);

        /// <summary>
        /// The Invoice class's validation form, whose events stand in for the project's validation
        /// scripts.
        /// </summary>
        private CscValidationForm Form => _batch.Project.GetClassByName("Invoice").Layout.CscValidationForm;

        private static JObject Json(string file) => JObject.Parse(File.ReadAllText(file));

        /// <summary>
        /// Project.json is parsed again on every access, so reads after EditProject see the edited
        /// project.
        /// </summary>
        private JObject Project => Json(Path.Combine(_fixture.Store, "project", "Project.json"));

        /// <summary>The grid columns (name, type, sortType) as the client receives them.</summary>
        private static List<JToken> Columns(GridDataSet<DbRowResult> result)
        {
            var stream = new MemoryStream();
            // Serializes the grid with the wire's data-contract serializer, so the column metadata
            // is checked under the names the client receives.
            new DataContractJsonSerializer(result.GetType()).WriteObject(stream, result);
            return JObject.Parse(System.Text.Encoding.UTF8.GetString(stream.ToArray()))["metaData"]["fields"].ToList();
        }

        /// <summary>
        /// Every search runs on batch B0001, its first document and the Invoice class.
        /// </summary>
        private GridDataSet<DbRowResult> Search(string button, string query, bool immediate = false, params DataMapItem[] items) =>
            _service.GetDBSearchResult("B0001", Docs[0].Id, "Invoice", button, items.ToList(), query, immediate);

        /// <summary>The vendor names of the rows; a similarity search puts its confidence before them.</summary>
        private static List<string> Names(GridDataSet<DbRowResult> result) =>
            result.Records.Select(r => r.Cells[r.Cells[0].CellText.EndsWith("%") ? 1 : 0].CellText).ToList();

        /// <summary>Runs SQL on the copy of the lookup database (Mono's SQLite provider, as the engine stand-in uses).</summary>
        private void Sql(string sql, int count)
        {
            // The SQLite provider is loaded by name, and passing true makes a missing assembly
            // throw here rather than return null.
            var type = Type.GetType("Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite", true);
            // Opens the copy of vendors.sqlite in the fixture's store, so inserts and schema
            // changes affect only this test's store.
            using (var connection = (DbConnection)Activator.CreateInstance(type, "Data Source=" + Path.Combine(_fixture.Store, "project", "lookup", "vendors.sqlite")))
            using (DbCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                DbParameter parameter = command.CreateParameter();
                // Every statement gets an @count parameter carrying the test's number, which the
                // SQL may use as a row count or as a column value.
                parameter.ParameterName = "@count";
                parameter.Value = count;
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A read-modify-write of Project.json, which takes effect only if it happens before the
        /// batch is opened.
        /// </summary>
        private void EditProject(Action<JObject> edit)
        {
            JObject project = Project;
            edit(project);
            File.WriteAllText(Path.Combine(_fixture.Store, "project", "Project.json"), project.ToString());
        }

        /// <summary>
        /// Searches the whole project for ValidationButtons entries; First throws if no button has
        /// this name.
        /// </summary>
        private static JToken Button(JObject project, string name) => project.SelectTokens("$..ValidationButtons[*]").First(b => (string)b["Name"] == name);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetDocumentFromBatch_ReturnsTheStoredFields_AndFiresTheLoadedEventsWhenAsked(bool runEvents)
        {
            Open("B0001");
            Document doc = Docs[0];
            int docLoaded = 0, folderLoaded = 0;
            Form.DocumentLoaded += d => docLoaded++;
            // The folder panel is the one for the document's parent folder level, which is where
            // the service raises FolderLoaded.
            _batch.Project.GetFolderLayoutByLevel(doc.ParentFolder.Level).CscValidationPanel.FolderLoaded += f => folderLoaded++;

            // Both trailing flags follow runEvents, so the loaded events fire either both once or
            // neither.
            DocumentDataContainer data = _service.GetDocumentFromBatch("B0001", doc.Id, true, false, runEvents, runEvents);

            foreach (JToken field in Json(doc.XDocInfo.FileName)["Fields"])
            {
                // A null stored Text is compared as "", and only the first line of the served
                // value is compared.
                Assert.Equal((string)field["Text"] ?? "", data.Doc.FindField((string)field["Name"]).Value.Split('\n')[0]);
            }
            Assert.Equal(_batch.XFolder.GetTotalDocumentCount(), data.Data.NumDocs);
            Assert.Equal(runEvents ? 1 : 0, docLoaded);
            Assert.Equal(runEvents ? 1 : 0, folderLoaded);
        }

        [Fact]
        public void GetPageFromDocument_InValidation_LeavesOutTheWordsUnderTheProjectsMaskedAreas()
        {
            Open("B0001");
            // Masked areas are taken from the project's masking settings, limited to page 0.
            JToken[] masks = Project.SelectTokens("$..MaskingSettings.MaskedAreas[?(@.PageIndex == 0)]").ToArray();
            // Words without a PageIndex count as page 0. A word is expected only if its rectangle
            // meets none of the masked rectangles.
            List<string> visible = Json(Docs[0].XDocInfo.FileName)["Words"].Where(w => (int?)w["PageIndex"] == 0 || w["PageIndex"] == null)
                .Where(w => !masks.Any(m => new Rectangle((int)m["Left"], (int)m["Top"], (int)m["Width"], (int)m["Height"])
                    .IntersectsWith(new Rectangle((int)w["Left"], (int)w["Top"], (int)w["Width"], (int)w["Height"]))))
                .Select(w => (string)w["Text"]).ToList();

            Page page = _service.GetPageFromDocument("B0001", Docs[0].Id, 0);

            // The remaining words must come back in stored order.
            Assert.Equal(visible, page.Words.Select(w => w.Text));
            // At least one word must actually be masked, or this test would prove nothing about
            // masking.
            Assert.True(visible.Count < Json(Docs[0].XDocInfo.FileName)["Words"].Count(w => (int?)w["PageIndex"] == 0 || w["PageIndex"] == null));
        }

        [Theory]
        [InlineData(ImageResolution.HiRes, 1f)]
        [InlineData(ImageResolution.LowRes, 0.5f)]
        [InlineData(ImageResolution.ThumbnailRes, 1f)]
        public void GetPageImage_ScalesThePageImage_WithTheMaskingBurnedIn(ImageResolution resolution, float zoom)
        {
            Open("B0001");
            Page page = Loaded(0).Pages[0];
            JToken mask = Project.SelectTokens("$..MaskingSettings.MaskedAreas[?(@.PageIndex == 0)]").First();
            // Shrinking the mask by 2 pixels on every side keeps the sample points away from the
            // edge of the blacked-out area.
            var area = new Rectangle((int)mask["Left"] + 2, (int)mask["Top"] + 2, (int)mask["Width"] - 4, (int)mask["Height"] - 4);

            using (var source = new Bitmap(page.SourceFilename))
            using (var image = new Bitmap(_service.GetPageImage("B0001", page.Guid, resolution, zoom)))
            {
                // HiRes scales the source bitmap's width by the zoom, and the other resolutions
                // scale ImageWidth, with a further quarter for thumbnails. For example,
                // ThumbnailRes at zoom 1 on an ImageWidth of 2000 expects 500.
                float scale = resolution == ImageResolution.HiRes ? zoom * source.Width : page.ImageWidth * zoom * (resolution == ImageResolution.ThumbnailRes ? 0.25f : 1f);
                Assert.Equal((int)Math.Round(scale), image.Width);
                // Maps source coordinates proportionally onto the given bitmap, so the same point
                // can be tested on images of any size.
                Func<Bitmap, int, int, bool> black = (bitmap, x, y) => bitmap.GetPixel(x * bitmap.Width / source.Width, y * bitmap.Height / source.Height).GetBrightness() < 0.1f;
                // A 10 by 10 grid of points spread across the shrunken mask area.
                var inside = Enumerable.Range(0, 10).SelectMany(i => Enumerable.Range(0, 10).Select(j => new Point(area.Left + area.Width * i / 10, area.Top + area.Height * j / 10))).ToList();
                Assert.All(inside, p => Assert.True(black(image, p.X, p.Y)));
                // At least one sampled point is not black in the source file, so the black in the
                // served image comes from the masking burned in.
                Assert.Contains(inside, p => !black(source, p.X, p.Y));
            }
        }

        /// <summary>
        /// The first page served is re-read from its file only once it has dropped out of the batch's list of recently
        /// served documents (page limit 0: the last three) or pages (page limit n: the last n).
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        public void GetPageImage_KeepsTheRecentlyServedImages_AndRereadsAnEvictedOne(int limitLoadedPageCount)
        {
            // The setting is shared by all tests, so its old value is kept and restored in
            // finally.
            object limit = Settings.Default["LimitLoadedPageCount"];
            Settings.Default["LimitLoadedPageCount"] = limitLoadedPageCount;
            try
            {
                Open("B0001");
                // Loads the first page of every document in B0001; the test needs at least kept +
                // 1 documents.
                List<Page> firstPages = Docs.Select(d => _batch.FindAndLoadDocument(d.Id).Pages[0]).ToList();
                // A page limit of 0 keeps the last three documents; a limit of n keeps the last n
                // pages.
                int kept = limitLoadedPageCount > 0 ? limitLoadedPageCount : 3;
                Func<int> firstWidth = () => new Bitmap(_service.GetPageImage("B0001", firstPages[0].Guid, ImageResolution.HiRes, 1f)).Width;
                // Serving the first page once puts it in the batch's recently served list.
                int width = firstWidth();
                using (var source = new Bitmap(firstPages[0].SourceFilename))
                using (var half = new Bitmap(source, source.Width / 2, source.Height / 2))
                {
                    File.Delete(firstPages[0].SourceFilename);
                    // The page file is replaced with a half-size copy, so a re-read from disk
                    // shows up as a halved width.
                    half.Save(firstPages[0].SourceFilename);
                }

                // Serving kept - 1 other pages leaves the first page still within the last kept
                // served pages.
                for (int i = 1; i < kept; i++)
                {
                    _service.GetPageImage("B0001", firstPages[i].Guid, ImageResolution.ThumbnailRes, 1f).Dispose();
                }
                // The width is unchanged, so the kept image was used and the file was not read
                // again.
                Assert.Equal(width, firstWidth());
                // Serving kept more pages pushes the first page out of the list.
                for (int i = 1; i <= kept; i++)
                {
                    _service.GetPageImage("B0001", firstPages[i].Guid, ImageResolution.ThumbnailRes, 1f).Dispose();
                }
                // The evicted page is read again from the altered file. This is exact only while
                // the served HiRes width at zoom 1 equals the source width.
                Assert.Equal(width / 2, firstWidth());
            }
            finally
            {
                Settings.Default["LimitLoadedPageCount"] = limit;
            }
        }

        [Theory]
        [InlineData("btnVendorSql", "acme", false, "Acme Supplies|Acme Logistics")]
        [InlineData("btnVendorColumns", "City=River", false, "Copperfield Tools|Riverside Bakery")]
        [InlineData("btnVendorFuzzy", "acme", false, "Acme Supplies|Acme Logistics")]
        [InlineData("btnVendorFuzzy", "", true, "Acme Supplies|Acme Logistics")]
        [InlineData("btnVendorAssociative", "springfield acme", false, "Acme Supplies|Acme Logistics|Springfield Stationers")]
        public void GetDBSearchResult_FindsTheRowsOfEachKindOfSearch_BestFirst(string button, string query, bool immediate, string names)
        {
            Open("B0001");
            // A query such as "City=River" becomes a data-map item with ColumnName "City" and
            // FieldValue "River"; other queries pass no items.
            DataMapItem[] items = query.Contains("=") ? new[] { new DataMapItem { ColumnName = query.Split('=')[0], FieldValue = query.Split('=')[1] } } : new DataMapItem[0];

            GridDataSet<DbRowResult> result = Search(button, query, immediate, items);

            // Only the leading rows are checked, in order; further rows may follow.
            Assert.Equal(names.Split('|'), Names(result).Take(names.Split('|').Length));
            List<double> confidences = result.Records.Select(r => r.Cells[0].CellText).Where(c => c.EndsWith(" %")).Select(c => double.Parse(c.TrimEnd(' ', '%'))).ToList();
            // Confidences ending in " %" must already be in descending order, with the best match
            // first.
            Assert.Equal(confidences.OrderByDescending(c => c), confidences);
            // RecordId numbers the rows 0 to n-1 in the order they are sent.
            Assert.Equal(Enumerable.Range(0, result.Records.Length), result.Records.Select(r => r.RecordId));
        }

        [Fact]
        public void GetDBSearchResult_OfLocatorAlternatives_ListsTheDocumentsAlternativesWithTheirConfidence()
        {
            Open("B0001");
            // The expected rows are the first document's stored alternatives of VendorLocator, in
            // stored order.
            JToken[] alternatives = Json(Loaded(0).XDocInfo.FileName)["Locators"].First(l => (string)l["Name"] == "VendorLocator")["Alternatives"].ToArray();

            GridDataSet<DbRowResult> result = Search("btnVendorAlternatives", "");

            Assert.Equal(alternatives.Select(a => (string)a["SubFields"][0]["Text"]), Names(result));
            // Each confidence is shown as a percentage with two decimals, so 0.875 becomes "87.50
            // %".
            Assert.Equal(alternatives.Select(a => ((double)a["Confidence"] * 100).ToString("0.00") + " %"), result.Records.Select(r => r.Cells[0].CellText));
        }

        /// <summary>At most 1000 rows, flagged when more were found; fewer when the button's MaxResults says so.</summary>
        [Theory]
        [InlineData(0, 1000, 1000, true)]
        [InlineData(0, 980, 1000, false)]
        [InlineData(30, 1000, 30, false)]
        public void GetDBSearchResult_SendsAtMostTheLimitsRows(int maxResults, int added, int expected, bool limited)
        {
            // The fixture is created first so the SQL insert and the project edit land in its
            // store before the batch opens.
            _fixture = new ServiceFixture(LoginModule.Validation);
            // A recursive CTE inserts @count rows named "Vendor 1" to "Vendor n" on top of the
            // existing vendors.
            Sql("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < @count) INSERT INTO Vendors (Name) SELECT 'Vendor ' || i FROM n", added);
            // MaxResults 0 leaves the default cap of 1000 rows. With 980 rows added the search
            // still returns 1000 rows but is not flagged, so the flag marks only results beyond
            // the cap.
            EditProject(p => Button(p, "btnVendorSql")["MaxResults"] = maxResults);
            Open("B0001");

            GridDataSet<DbRowResult> result = Search("btnVendorSql", "");

            Assert.Equal(expected, result.Records.Length);
            Assert.Equal(limited, result.LimitedRecords);
        }

        [Fact]
        public void GetDBSearchResult_TypesNumberAndBooleanColumnsForTheClient()
        {
            _fixture = new ServiceFixture(LoginModule.Validation);
            // Adds an Active column and sets it to 1 on every vendor through the @count parameter.
            Sql("ALTER TABLE Vendors ADD COLUMN Active BOOLEAN; UPDATE Vendors SET Active = @count", 1);
            EditProject(p =>
            {
                JArray columns = (JArray)p["Databases"].First(d => (string)d["Name"] == "Vendors")["Columns"];
                // Unhides the first column of the Vendors database, which the assertion expects to
                // appear as "Vendor ID".
                columns[0]["Hidden"] = false;
                // Declares the new column as cscsqlBoolean so the service has to type it as bool
                // for the client.
                columns.Add(new JObject { ["Name"] = "Active", ["DisplayName"] = "Active", ["FieldType"] = "cscsqlBoolean" });
            });
            Open("B0001");

            List<JToken> columns = Columns(Search("btnVendorSql", "acme"));

            Assert.Equal(new[] { "float/asFloat", "string/asUCText", "bool/asUCString" },
                new[] { "Vendor ID", "Vendor", "Active" }.Select(n => columns.First(c => (string)c["name"] == n)).Select(c => c["type"] + "/" + c["sortType"]));
        }

        [Fact]
        public void PopulateDBSearchResult_CopiesTheChosenRowIntoTheMappedFields()
        {
            Open("B0001");
            Document doc = Loaded(0);
            GridDataSet<DbRowResult> found = Search("btnVendorSql", "acme");
            // The chosen row is sent by its index in the result, as a client would send it.
            int chosen = Names(found).IndexOf("Acme Logistics");
            List<string> cells = found.Records[chosen].Cells.Select(c => c.CellText).ToList();
            // Column names from the grid metadata give each cell's display name, in cell order.
            List<string> columns = Columns(found).Select(c => (string)c["name"]).ToList();

            // No field data is sent, so every value checked below must come from the chosen row.
            ValidationDataContainer reply = _service.PopulateDBSearchResult("B0001", doc.Id, "Invoice", new List<FieldData>(), "btnVendorSql", new List<int> { chosen });

            foreach (JToken mapping in Button(Project, "btnVendorSql")["Mappings"])
            {
                // The mapping names a database column; its display name locates the matching cell
                // in the chosen row. This assumes the first database in the project is the one
                // being searched.
                string display = (string)Project["Databases"][0]["Columns"].First(c => (string)c["Name"] == (string)mapping["Column"])["DisplayName"];
                string value = cells[columns.IndexOf(display)];
                Assert.Equal(value, reply.FieldDataList.First(f => f.Name == (string)mapping["Field"]).Value);
                // The value must be in the reply and also written to the document's XDoc.
                Assert.Equal(value, doc.XDoc.Fields.get_ItemByName((string)mapping["Field"]).Text);
            }
        }

        /// <summary>
        /// The button's script (a .NET handler here) sees the client's edit, and the reply shows what it changed; a folder
        /// button is one of the panel of the document's folder.
        /// </summary>
        [Theory]
        [InlineData("btnCheckTotal", false)]
        [InlineData("btnEnvelopeComplete", true)]
        public void HandleCustomButtonClick_RunsTheButtonScriptOnTheSyncedDocument(string button, bool isFolderButton)
        {
            Open("B0001");
            Document doc = Loaded(0);
            FieldData total = ServiceFixture.Wire<FieldData>(doc.FindField("Total"));
            // The client's edit is marked UserChanged; the button script must see this value.
            total.Value = "200.00";
            total.UserChanged = true;
            string seen = null;
            // Stands in for the project's button script: it records the button name and the Total
            // it sees, then changes VatId.
            Action<string> script = name =>
            {
                seen = name + ":" + doc.XDoc.Fields.get_ItemByName("Total").Text;
                doc.XDoc.Fields.get_ItemByName("VatId").Text = "DE000000000";
            };
            Form.ButtonClicked += (name, xdoc) => script(name);
            // Both the form's and the folder panel's events are wired to the script, so the same
            // check covers document and folder buttons.
            _batch.Project.GetFolderLayoutByLevel(doc.ParentFolder.Level).CscValidationPanel.ButtonClicked += (name, folder) => script(name);

            ValidationDataContainer reply = _service.HandleCustomButtonClick("B0001", doc.Id, "Invoice", new List<FieldData> { total }, button, isFolderButton);

            // The script saw 200.00, so the client's edit was written into the document before the
            // script ran.
            Assert.Equal(button + ":200.00", seen);
            // The script's change to VatId must come back in the reply.
            Assert.Equal("DE000000000", reply.FieldDataList.Single(f => f.Name == "VatId").Value);
        }

        [Theory]
        [InlineData("search")]
        [InlineData("populate")]
        [InlineData("document")]
        [InlineData("annotation")]
        public void AWrongButtonDocumentOrAnnotation_IsAnError(string wrong)
        {
            Open("B0001");
            string id = Docs[0].Id;
            Action call =
                wrong == "search" ? () => Search("btnNope", "acme")
                : wrong == "populate" ? () => _service.PopulateDBSearchResult("B0001", id, "Invoice", new List<FieldData>(), "btnNope", new List<int> { 0 })
                : wrong == "document" ? () => _service.GetDocumentFromBatch("B0001", "nope", true, false, false, false)
                : (Action)(() => _service.DeleteAnnotation("B0001", id, "nope"));

            // ThrowsAny accepts any exception type, because these four cases do not all fail the
            // same way.
            Assert.ThrowsAny<Exception>(call);
        }

        /// <summary>Each reply carries the stored annotation with its new ID, which the next call uses.</summary>
        [Theory]
        [InlineData("B0001", LoginModule.Validation)]
        [InlineData("B0002", LoginModule.Verification)]
        public void Annotations_CreatedSavedAndDeletedWithTheRepliedIDs_AreKeptWhenTheBatchIsSuspended(string batchId, LoginModule module)
        {
            Open(batchId, module);
            Document doc = Loaded(0);
            JArray before = (JArray)Json(doc.XDocInfo.FileName)["Annotations"];
            // Each note is a new page 0 annotation with a fixed author, time stamp and rectangle;
            // only its text differs.
            Func<string, Annotation> note = text => new Annotation(new Cascade.XDoc.CscXDocAnnotation { Author = "tester", TimeStamp = "2024-05-01 10:00:00", Text = text, PageIndex = 0, Left = 10, Top = 20, Width = 30, Height = 40 });

            Annotation first = _service.CreateAnnotation(batchId, doc.Id, note("first"));
            Annotation second = _service.CreateAnnotation(batchId, doc.Id, note("second"));
            Annotation edited = note("second, edited");
            // The edit is addressed by the ID the service returned when creating the second note.
            edited.ID = second.ID;
            Annotation saved = _service.SaveAnnotation(batchId, doc.Id, edited);
            _service.DeleteAnnotation(batchId, doc.Id, first.ID);

            // Saving hands out a new ID, and the old one no longer exists afterwards.
            Assert.NotEqual(second.ID, saved.ID);
            Assert.Throws<ApplicationException>(() => _service.DeleteAnnotation(batchId, doc.Id, second.ID));
            // The suspend is passed null in place of the modified folder and document lists.
            new BatchService().SuspendBatch(batchId, null, null, false);
            // After the suspend, the file holds the original annotations followed only by the
            // edited note; the first note was deleted.
            Assert.Equal(before.Select(a => (string)a["Text"]).Concat(new[] { "second, edited" }),
                Json(doc.XDocInfo.FileName)["Annotations"].Select(a => (string)a["Text"]));
        }

        [Fact]
        public void CreateAnnotation_InCorrection_IsAnError_AndStoresNothing()
        {
            Open("B0003", LoginModule.Correction);
            Document doc = Loaded(0);
            // A document without an Annotations array counts as holding none.
            int before = Json(doc.XDocInfo.FileName)["Annotations"]?.Count() ?? 0;

            Assert.Throws<ApplicationException>(() => _service.CreateAnnotation("B0003", doc.Id, new Annotation(new Cascade.XDoc.CscXDocAnnotation { Author = "tester", TimeStamp = "2024-05-01 10:00:00", Text = "note" })));

            // Suspending would write any annotation kept in memory, so the count below also shows
            // that nothing was added there.
            new BatchService().SuspendBatch("B0003", null, null, false);
            Assert.Equal(before, Json(doc.XDocInfo.FileName)["Annotations"]?.Count() ?? 0);
        }

        /// <summary>The rejection and its note go to the document's XValues, only while AllowRejection is on.</summary>
        [Theory]
        [InlineData(true, true, "1", "Pages missing")]
        [InlineData(true, false, null, null)]
        [InlineData(false, true, null, null)]
        public void UpdateRejectionState_IsStoredInTheXValues_AndComesBackWithTheBatch(bool allow, bool rejected, string flag, string note)
        {
            object allowed = Settings.Default["AllowRejection"];
            // The setting is shared by all tests, so its old value is kept and restored in
            // finally.
            Settings.Default["AllowRejection"] = allow;
            try
            {
                Open("B0002", LoginModule.Verification);
                string id = Docs[0].Id;

                // The note is sent URL-encoded and is expected back in the XValues decoded as
                // "Pages missing".
                _service.UpdateRejectionState("B0002", id, rejected, "Pages%20missing");

                new BatchService().SuspendBatch("B0002", null, null, false);
                // XValues of the first DocInfo may be absent, hence the null-conditional reads
                // that follow.
                JToken values = Json(Path.Combine(_fixture.BatchFolder("B0002"), "Folder.json")).SelectTokens("$..DocInfos[*]").First()["XValues"];
                // The flag "1" and the note are stored only when rejection is allowed and the
                // document is rejected; otherwise both keys are absent.
                Assert.Equal(flag, (string)values?["AC_REJECTED_DOCUMENT"]);
                Assert.Equal(note, (string)values?["AC_REJECTED_DOCUMENT_NOTE"]);
                // Reopening reuses the same fixture, so the rejection is read back from the
                // suspended store.
                Document reopened = Open("B0002", LoginModule.Verification).GlobalDocumentIndexTable.Values.Cast<Document>().First();
                Assert.Equal(flag != null, reopened.Rejected);
                // A document that is not rejected reports an empty note rather than null.
                Assert.Equal(note ?? "", reopened.RejectNote);
            }
            finally
            {
                Settings.Default["AllowRejection"] = allowed;
            }
        }

        /// <summary>
        /// The layout state the client reports is kept for the document: a project script (a .NET handler here) reads it
        /// at the next button click, and the reply's layout changes carry it.
        /// </summary>
        [Theory]
        [InlineData("tab")]
        [InlineData("group")]
        [InlineData("zoom")]
        [InlineData("page")]
        [InlineData("rows")]
        public void LayoutUpdates_AreKeptForTheScripts_AndReportedWithTheNextLayoutChanges(string update)
        {
            Open("B0001");
            string id = Docs[0].Id;
            // Loads the document first, so the service has a document to keep the layout updates
            // against.
            _service.GetDocumentFromBatch("B0001", id, true, false, false, false);
            object[] read = null;
            Form.ButtonClicked += (name, xdoc) =>
            {
                // The script passes an array to the form's Raise call; the test expects the last
                // slot to hold the current state when the call returns.
                read = update == "tab" ? new object[] { 0 } : update == "group" ? new object[] { "grpVendor", true } : update == "zoom" ? new object[] { 0.0 }
                    : update == "page" ? new object[] { 0 } : new object[] { "LineItems", 2, false };
                Form.Raise(update == "tab" ? "FormGetActiveTabIndex" : update == "group" ? "GroupGetExpanded" : update == "zoom" ? "DocViewerGetZoomValue"
                    : update == "page" ? "DocViewerGetActivePageIndex" : "TableRowGetSelected", read);
                // These two calls are the layout changes the script makes, which the reply must
                // report.
                Form.Raise("DocViewerZoomIn");
                Form.Raise("GroupExpand", "grpVendor");
            };

            switch (update)
            {
                case "tab": _service.UpdateActiveTabIndex("B0001", id, 1); break;
                case "group": _service.UpdateGroupState("B0001", id, "grpVendor", false, false); break;
                // This update takes no document id; the zoom of 1.5 sent here is read back by the
                // script as 150.0.
                case "zoom": _service.UpdateZoomSettings("B0001", 1.5, 2); break;
                case "page": _service.UpdatePageIndex("B0001", id, 1); break;
                case "rows": _service.UpdateSelectedRowIndexes("B0001", id, "LineItems", new[] { 0, 2 }); break;
            }
            // The button click is what runs the script, so the state it reads is whatever was kept
            // from the update above.
            ValidationDataContainer reply = _service.HandleCustomButtonClick("B0001", id, "Invoice", new List<FieldData>(), "btnCheckTotal", false);

            var viewer = reply.FormLayoutChanges.OfType<ScriptDocumentViewer>().Single();
            // Tab reads 1, zoom 150.0, page 1, and group false for a group reported collapsed.
            // Rows reads true because the script asks about row 2, which was sent as selected.
            Assert.Equal(update == "tab" ? 1 : update == "zoom" ? 150.0 : update == "page" ? 1 : update == "group" ? false : (object)true, read.Last());
            Assert.Equal(update == "tab" ? 1 : 0, viewer.TabIndex);
            Assert.Equal(update == "page" ? 1 : 0, viewer.PageIndex);
            Assert.Equal(update == "zoom" ? 1.5 : 1.0, viewer.ZoomValue);
            // The group appears expanded in the reply's changes only in the case where the client
            // had reported it collapsed.
            Assert.Equal(update == "group", reply.FormLayoutChanges.OfType<ScriptGroup>().Any(g => g.Name == "grpVendor" && g.IsExpanded));
        }
    }
}
