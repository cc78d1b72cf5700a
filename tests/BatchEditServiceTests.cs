/*
 * Runs each batch edit operation of the service against batch B0001 and checks the reply by
 * reducing the batch tree to a layout string of page image names. Tests sit in the same xUnit
 * collection, so they never run in parallel with each other. Every test reopens the batch in the
 * constructor. The layout helper on a reply also asserts that the reply carries the open batch's
 * own root, that its counts match the underlying folder, and that the global folder, document and
 * page index tables follow the tree. Each test then checks what the layout cannot show: turned
 * images and words, moved page objects, field values and positions, what survives a suspend, and
 * the error codes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services;
using Galtarix.GALNEREL.Services.BatchEdit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The batch edit service on batch B0001 as a Validation operator opens it. A layout lists each folder's documents
    /// by their page images: the batch starts as <see cref="Original"/>.
    /// </summary>
    [Collection("BatchService.Session")]
    public class BatchEditServiceTests : ServiceFixture
    {
        /// <summary>
        /// Layout notation: parentheses enclose a folder, spaces separate documents, '+' joins the
        /// pages of one document, and each page is named by its source file without extension;
        /// Original is a root with two folders, the first holding a two-page and a one-page
        /// document.
        /// </summary>
        private const string Id = "B0001", Original = "((Doc0001_1+Doc0001_2 Doc0002_1) (Doc0003_1 Doc0004_1))";
        private readonly BatchEditService _service = new BatchEditService();
        private Batch _batch;

        public BatchEditServiceTests()
        {
            // Opening the batch here makes it the one later service calls act on by id;
            // Layout(result) asserts that the reply carries this same root object.
            _batch = new BatchService().GetBatch(Id, null);
        }

        /// <summary>
        /// Depth-first order, a folder's own documents before those of its subfolders; for
        /// Original, Doc(0) is Doc0001, Doc(1) Doc0002, Doc(2) Doc0003 and Doc(3) Doc0004.
        /// </summary>
        private Document Doc(int n) => Docs(_batch.RootFolder).ElementAt(n);

        /// <summary>
        /// Id of the n-th direct subfolder of the root, counted from 0.
        /// </summary>
        private string FolderId(int n) => _batch.RootFolder.Folders[n].Id;

        private static IEnumerable<Document> Docs(Folder folder) => folder.Documents.Concat(folder.Folders.SelectMany(Docs));

        /// <summary>
        /// Pre-order, the folder itself first; this is the order the folder index table's keys must
        /// follow.
        /// </summary>
        private static IEnumerable<Folder> Folders(Folder folder) => new[] { folder }.Concat(folder.Folders.SelectMany(Folders));

        /// <summary>
        /// Documents come before subfolders inside each pair of parentheses, so a root without
        /// documents of its own shows as "((...) (...))".
        /// </summary>
        private static string Layout(Folder folder) =>
            "(" + string.Join(" ", folder.Documents.Select(d => string.Join("+", d.Pages.Select(p => Path.GetFileNameWithoutExtension(p.SourceFilename))))
                .Concat(folder.Folders.Select(Layout))) + ")";

        /// <summary>
        /// The reply's layout, once it is checked to be the batch's tree with the batch's counts, and the index tables
        /// to hold exactly the tree's folders, documents and pages, each page at its position.
        /// </summary>
        private string Layout(BatchEditResults result)
        {
            Folder root = _batch.RootFolder;
            Assert.Same(root, result.RootFolder);
            // The reply's counts must equal what the underlying folder computes after the edit, so
            // a stale count in the reply fails here.
            Assert.Equal((_batch.XFolder.GetTotalDocumentCount(), _batch.XFolder.GetInvalidDocumentCount(0)), (result.NumDocs, result.NumInvalidDocs));
            // Assert.Equal compares sequences in order, so the table must list the ids in tree
            // pre-order, not merely hold the same set.
            Assert.Equal(Folders(root).Select(f => f.Id), _batch.GlobalFolderIndexTable.Keys.Cast<string>());
            Assert.Equal(Docs(root).Select(d => d.Id), _batch.GlobalDocumentIndexTable.Keys.Cast<string>());
            // Only the total is compared here; the loop below checks where each page points.
            Assert.Equal(Docs(root).Sum(d => d.Pages.Count), _batch.GlobalPageIndexTable.Count);
            foreach (Document doc in Docs(root))
            {
                for (int i = 0; i < doc.Pages.Count; i++)
                {
                    PageToken token = _batch.FindPage(doc.Pages[i].Guid);
                    // Each page's guid must resolve to its current document and index, so an edit
                    // that moves pages without reindexing fails here.
                    Assert.Equal((doc.Id, i), (token.DocId, token.PageIndex));
                }
            }
            return Layout(root);
        }

        private Size PageImage(Page page)
        {
            // Fetches the low-resolution image through the document service; only its pixel size
            // is used, to detect a quarter turn.
            using (Stream png = new DocumentService().GetPageImage(Id, page.Guid, Services.ImageResolution.LowRes, 1))
            using (Image image = Image.FromStream(png))
            {
                return image.Size;
            }
        }

        /// <summary>
        /// Texts of the page's words as the Validation module sees them, with the page given by its
        /// index in the document.
        /// </summary>
        private List<string> Words(Document doc, int page) => _batch.GetPageFromDocument(LoginModule.Validation, doc.Id, page).Words.Select(w => w.Text).ToList();

        [Fact]
        public void RotateDocumentImages_TurnsThePageImageAndItsWords()
        {
            Document doc = Doc(0);
            Page page = doc.Pages[1];
            Size size = PageImage(page);
            Word word = _batch.GetPageFromDocument(LoginModule.Validation, doc.Id, 1).Words[0];

            // A rotation changes no layout; only the image and the word geometry change.
            Assert.Equal(Original, Layout(_service.RotateDocumentImages(Id, doc.Id, "Invoice", null, new[] { 1 }, ImageRotation.RotateRight90)));

            // A quarter turn swaps width and height, e.g. 800x1100 becomes 1100x800.
            Assert.Equal(new Size(size.Height, size.Width), PageImage(page));
            Word turned = _batch.GetPageFromDocument(LoginModule.Validation, doc.Id, 1).Words[0];
            // After a right turn, the word's old Left becomes its Top, and width and height swap;
            // a word at Left 120 must now have Top 120.
            Assert.Equal((word.Text, word.Left, word.Width, word.Height), (turned.Text, turned.Top, turned.Height, turned.Width));
        }

        [Fact]
        public void MovePages_MovesAPageWithItsIdAndWords_IntoAnotherDocument()
        {
            Document from = Doc(0), to = Doc(1);
            Page page = from.Pages[1];
            List<string> words = Words(from, 1);

            // Page 1 of Doc0001 goes to index 0 of Doc0002, so "Doc0001_1+Doc0001_2 Doc0002_1"
            // becomes "Doc0001_1 Doc0001_2+Doc0002_1".
            Assert.Equal("((Doc0001_1 Doc0001_2+Doc0002_1) (Doc0003_1 Doc0004_1))", Layout(_service.MovePages(Id, from.Id, to.Id, "Invoice", null, new[] { 1 }, 0)));

            // Assert.Same: the very Page object moves, keeping its guid, rather than a copy.
            Assert.Same(page, to.Pages[0]);
            Assert.Equal(words, Words(to, 0));
        }

        [Fact]
        public void MovePages_WithinADocument_PutsThePagesInTheNewOrder()
        {
            Document doc = Doc(0);
            List<string> words = Words(doc, 1);

            // With the same source and destination, moving page 1 to index 0 swaps the two pages.
            Assert.Equal("((Doc0001_2+Doc0001_1 Doc0002_1) (Doc0003_1 Doc0004_1))", Layout(_service.MovePages(Id, doc.Id, doc.Id, "Invoice", null, new[] { 1 }, 0)));

            Assert.Equal(words, Words(doc, 0));
        }

        [Fact]
        public void SplitDocument_AppliesTheChangedFields_AndANewDocumentOfTheClassTakesTheLaterPages()
        {
            Document doc = _batch.FindAndLoadDocument(Doc(0).Id);
            // The changed field travels with the split, so the split has to apply it to the
            // document it keeps.
            FieldData changed = Wire<FieldData>(doc.FindField("InvoiceNumber"));
            changed.Value = "INV-0099";

            // Splitting at page 1 leaves Doc0001_1 in the document and puts Doc0001_2 into a new
            // document right after it in the same folder.
            Assert.Equal("((Doc0001_1 Doc0001_2 Doc0002_1) (Doc0003_1 Doc0004_1))", Layout(_service.SplitDocument(Id, doc.Id, "Invoice", new List<FieldData> { changed }, 1)));

            Assert.Equal("INV-0099", doc.FindField("InvoiceNumber").Value);
            Assert.Equal("Invoice  from ", Doc(1).DisplayName); // the class's template over the new document's empty fields
            Document part = _batch.FindAndLoadDocument(Doc(1).Id);
            Assert.Equal(doc.DocClassName, part.DocClassName);
            // The new document has the same class and the same field names, in the same order.
            Assert.Equal(doc.Fields.Select(f => f.Name), part.Fields.Select(f => f.Name));
            Assert.All(part.Fields, f => Assert.Equal("", f.Value.Split('\n')[0])); // combo values carry "\n<tag>"
        }

        [Fact]
        public void DeletePages_RemovesThePage_AndItsFieldsLoseTheirPosition()
        {
            Document doc = _batch.FindAndLoadDocument(Doc(0).Id);
            // Before the delete, the field's position lies on page 0.
            Assert.Equal(0, doc.FindField("InvoiceNumber").PageIndex);

            Assert.Equal("((Doc0001_2 Doc0002_1) (Doc0003_1 Doc0004_1))", Layout(_service.DeletePages(Id, doc.Id, "Invoice", null, new[] { 0 })));

            // The field's page is gone, so its page index becomes -1.
            Assert.Equal(-1, doc.FindField("InvoiceNumber").PageIndex);
        }

        [Fact]
        public void MoveDocument_PutsTheDocumentIntoAnotherFolderAtTheIndex()
        {
            Document doc = Doc(0);

            // Inserted at index 1 of the second folder, Doc0001 lands between Doc0003 and Doc0004,
            // and the first folder keeps only Doc0002.
            Assert.Equal("((Doc0002_1) (Doc0003_1 Doc0001_1+Doc0001_2 Doc0004_1))", Layout(_service.MoveDocument(Id, doc.Id, "Invoice", null, FolderId(1), 1)));

            Assert.Same(doc, Doc(2));
            // The document's parent link follows the move as well as the folder lists.
            Assert.Same(_batch.RootFolder.Folders[1], doc.ParentFolder);
        }

        [Fact]
        public void MergeDocument_AppendsThePages_AndTheMergedDocumentLeaves()
        {
            // The first id is the document merged away and the second the one receiving its pages
            // at the end.
            Assert.Equal("((Doc0001_1+Doc0001_2+Doc0002_1) (Doc0003_1 Doc0004_1))", Layout(_service.MergeDocument(Id, Doc(1).Id, Doc(0).Id, "Invoice", null)));
        }

        [Fact]
        public void DeleteDocument_RemovesItAndCountsAgain()
        {
            // Read before the delete; the later assertion holds only if Doc0004 counts as invalid
            // in the stored batch.
            int invalid = _batch.NumInvalidDocs;

            BatchEditResults result = _service.DeleteDocument(Id, Doc(3).Id, "Invoice", null);

            Assert.Equal("((Doc0001_1+Doc0001_2 Doc0002_1) (Doc0003_1))", Layout(result));
            Assert.Equal(invalid - 1, result.NumInvalidDocs);
        }

        [Fact]
        public void CreateFolder_AddsAnEmptyFolderOfTheLevelBelow()
        {
            // "-1" as parent id creates the folder under the root, appended after the existing
            // two.
            Assert.Equal("((Doc0001_1+Doc0001_2 Doc0002_1) (Doc0003_1 Doc0004_1) ())", Layout(_service.CreateFolder(Id, "-1", null)));

            Folder created = _batch.RootFolder.Folders[2];
            Assert.Equal(1, created.Level);
            // The new folder gets the field names of an existing level-1 folder, all with empty
            // values.
            Assert.Equal(_batch.RootFolder.Folders[0].Fields.Select(f => f.Name), created.Fields.Select(f => f.Name));
            Assert.All(created.Fields, f => Assert.Equal("", f.Value));
        }

        [Fact]
        public void MoveFolder_AppliesTheDestinationsChangedFields_AndMovesTheFolder()
        {
            // The changed root field is sent with the move and must be applied to the destination,
            // the root "-1".
            FieldData changed = Wire<FieldData>(_batch.RootFolder.FindField("BatchReference"));
            changed.Value = "REF-0999";

            // The second folder moves to index 0 under the root, swapping the two folders.
            BatchEditResults result = _service.MoveFolder(Id, FolderId(1), null, "-1", new List<FieldData> { changed }, 0);

            Assert.Equal("((Doc0003_1 Doc0004_1) (Doc0001_1+Doc0001_2 Doc0002_1))", Layout(result));
            Assert.Equal("REF-0999", _batch.RootFolder.FindField("BatchReference").Value);
        }

        [Fact]
        public void DeleteFolder_RemovesTheFolderWithItsDocuments()
        {
            // The folder's documents go with it, so only the second folder's documents remain.
            Assert.Equal("((Doc0003_1 Doc0004_1))", Layout(_service.DeleteFolder(Id, FolderId(0), null)));
        }

        [Fact]
        public void MergeFolders_MovesTheDocumentsToTheDestination_AndRemovesTheFolder()
        {
            // The first folder id is the one removed; its documents are appended after those of
            // the destination.
            Assert.Equal("((Doc0001_1+Doc0001_2 Doc0002_1 Doc0003_1 Doc0004_1))", Layout(_service.MergeFolders(Id, FolderId(1), null, FolderId(0), null)));
        }

        [Fact]
        public void SplitFolder_ANewFolderAfterItTakesTheDocumentsFromTheIndex()
        {
            // The split at document index 1 moves Doc0002 into a new folder placed right after the
            // original.
            Assert.Equal("((Doc0001_1+Doc0001_2) (Doc0002_1) (Doc0003_1 Doc0004_1))", Layout(_service.SplitFolder(Id, FolderId(0), null, 1)));
        }

        [Fact]
        public void TheEdits_AreKeptWhenTheBatchIsSuspended()
        {
            _service.SplitDocument(Id, Doc(0).Id, "Invoice", null, 1);
            _service.RotateDocumentImages(Id, Doc(1).Id, "Invoice", null, new[] { 0 }, ImageRotation.RotateLeft90);
            string layout = Layout(_service.CreateFolder(Id, "-1", null));
            Size size = PageImage(Doc(1).Pages[0]);

            new BatchService().SuspendBatch(Id, null, null, false);
            // Suspending ends the session, so the batch is reopened from the store to prove the
            // edits were written.
            _batch = new BatchService().GetBatch(Id, null);

            Assert.Equal(layout, Layout(_batch.RootFolder));
            Assert.Equal(size, PageImage(Doc(1).Pages[0]));
            // The document created by the split must be written to the store under this file name,
            // not only kept in memory.
            Assert.True(File.Exists(Path.Combine(BatchFolder(Id), "Doc0001_2.json")));
        }

        [Fact]
        public void InVerification_ADocumentOfAClassTheProjectLacks_StaysOutAfterAnEdit()
        {
            // A second fixture logged into Verification, used for B0002 only in this scope.
            using (var app = new ServiceFixture(LoginModule.Verification))
            {
                string file = Path.Combine(app.BatchFolder("B0002"), "Folder.json");
                JObject stored = JObject.Parse(File.ReadAllText(file));
                // The first stored document is given the class "Memo" before the batch is opened;
                // the project lacks that class.
                stored.SelectTokens("$..DocInfos[*]").First()["ExtractionClass"] = "Memo";
                File.WriteAllText(file, stored.ToString());
                List<string> shown = Docs(new BatchService().GetBatch("B0002", null).RootFolder).Select(d => d.Id).ToList();

                BatchEditResults result = _service.CreateFolder("B0002", "-1", null);

                // Only one document shows, so the rewritten one is left out when the batch opens.
                Assert.Single(shown);
                // After an edit, the reply still lists exactly the same documents, so the edit
                // does not bring the hidden one back.
                Assert.Equal(shown, Docs(result.RootFolder).Select(d => d.Id));
            }
        }

        [Fact]
        public void ABrokenRule_IsDataException450_AndChangesNothing()
        {
            // Doc0001 has only pages 0 and 1, so deleting page 2 breaks a rule and must throw code
            // 450.
            Assert.Equal(450, Assert.Throws<DataException>(() => _service.DeletePages(Id, Doc(0).Id, "Invoice", null, new[] { 2 })).Code);

            // The failed edit must leave the tree as it was.
            Assert.Equal(Original, Layout(_batch.RootFolder));
        }

        [Fact]
        public void ADocumentWithReadOnlyPages_KeepsThem_451()
        {
            _batch = new BatchService().GetBatch("B0004", null);
            // Single also asserts that B0004 holds exactly one read-only document.
            Document readOnly = Docs(_batch.RootFolder).Single(d => d.ReadOnly);

            // Merging a writable document into the read-only one must fail with code 451.
            Assert.Equal(451, Assert.Throws<DataException>(() => _service.MergeDocument("B0004", Docs(_batch.RootFolder).First(d => !d.ReadOnly).Id, readOnly.Id, null, null)).Code);
        }
    }
}
