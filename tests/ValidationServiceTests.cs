/*
 * Drives ValidationService through a ServiceFixture in each test, each fixture on a fresh copy of
 * the sample data with a login token for one module. The tests then check both the returned
 * ValidationDataContainer and the documents, folders and batch held in the session. Documents are
 * picked by their global index in the batch. Edited field values reach the service the way the
 * client sends them, as copies made by a JSON round trip. The shared collection keeps these tests
 * from running at the same time as others that use the static session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.DataLayer.Properties;
using Galtarix.GALNEREL.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using P = Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.Tests
{
    /// <summary>
    /// The validation service as the example host creates it, on a temp copy of the sample data. B0001 holds, in order,
    /// INV-0042 (valid, one line item), INV-0043 (Total "1O5.20" invalid, three line items), a Letter and INV-0051
    /// (invalid); B0002 (Verification) a verified Letter and one still to verify.
    /// </summary>
    [Collection("BatchService.Session")]
    public class ValidationServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// service object.
        /// </summary>
        private readonly ValidationService _service = new ValidationService();

        /// <summary>A field as the client sends it back: a copy off the wire, with the operator's value.</summary>
        private static FieldData Sent(FieldData field, string value, bool valid = true)
        {
            // Deserializing creates a new object, so the edits below leave the stored field
            // untouched until the service applies them.
            FieldData sent = ServiceFixture.Wire<FieldData>(field);
            sent.Value = value;
            sent.Valid = valid;
            sent.UserChanged = true;
            return sent;
        }

        /// <summary>
        /// A new empty list on each use, for calls that send no edited fields.
        /// </summary>
        private static List<FieldData> None => new List<FieldData>();

        /// <summary>
        /// One text array per row, in row order, so whole tables can be compared at once.
        /// </summary>
        private static List<string[]> Rows(Document doc) =>
            doc.XDoc.Fields["LineItems"].Table.Rows.Select(r => r.Cells.Select(c => c.Text).ToArray()).ToList();

        /// <summary>
        /// Each call fetches the batch from the session again, so the count reflects changes made
        /// since the document was loaded.
        /// </summary>
        private static int Invalid(string batchId) => BatchService.GetBatchFromSession(batchId).XFolder.GetInvalidDocumentCount(0);

        [Fact]
        public void InsertTableRow_AddsRowsWithTheColumnDefaults_AtTheIndexAndAtTheEnd()
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                // Index 0 is INV-0042, valid with a single line item.
                Document doc = app.Load("B0001", 0);
                // The only stored row, expected to end up between the two inserted ones.
                string[] stored = Rows(doc)[0];
                int invalid = Invalid("B0001");
                // The expected cells of an inserted row; the first and last columns get no default
                // value.
                var defaults = new[] { "", "1", "pcs", "" };

                // Index 0 inserts before the first row, and -1 in the next call appends after the
                // last, giving defaults, stored, defaults.
                _service.InsertTableRow("B0001", doc.Id, "Invoice", None, "LineItems", 0);
                ValidationDataContainer result = _service.InsertTableRow("B0001", doc.Id, "Invoice", None, "LineItems", -1);

                Assert.Equal(new[] { defaults, stored, defaults }, Rows(doc));
                Assert.False(result.DocValid);
                Assert.Equal("The field must not be empty.", result.FieldDataList.Single(f => f.Name == "LineItems").ErrorDescription);
                // INV-0042 was valid before, so it now adds one to the batch's count of invalid
                // documents.
                Assert.Equal(invalid + 1, result.NumInvalidDocs);
                // An unknown table name is expected to throw an ApplicationException whose message
                // contains that name.
                Assert.Contains("Nope", Assert.Throws<ApplicationException>(() => _service.InsertTableRow("B0001", doc.Id, "Invoice", None, "Nope", 0)).Message);
            }
        }

        [Fact]
        public void DeleteTableRow_RemovesSeveralRowsAtOnce_GivenInAnyOrder()
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                // Index 1 is INV-0043, the invoice with three line items.
                Document doc = app.Load("B0001", 1);
                // The middle row, the only one expected to remain.
                string[] middle = Rows(doc)[1];

                // Rows 0 and 2 are removed in a single call, leaving only the former row 1.
                ValidationDataContainer result = _service.DeleteTableRow("B0001", doc.Id, "Invoice", None, "LineItems", new List<int> { 0, 2 });

                Assert.Equal(new[] { middle }, Rows(doc));
                // The surviving row has moved to index 0, and it is the only row reported with
                // changed cells.
                Assert.Equal(new[] { 0 }, result.FieldDataList.Single(f => f.Name == "LineItems").Table.ChangedCells.Select(c => c.Row).Distinct());
            }
        }

        [Fact]
        public void Interpolate_AddsTheLinesBelowTheSelectedRow_CutByItsColumns_AndMarksThem()
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                // INV-0042, whose single row is the one the new lines are taken from.
                Document doc = app.Load("B0001", 0);

                ValidationDataContainer result = _service.Interpolate("B0001", doc.Id, "Invoice", None, "LineItems", 0);

                // Three new rows follow the selected row, and their first cells hold the item
                // texts.
                Assert.Equal(new[] { "Toner black", "Stapler", "Envelopes C4" }, Rows(doc).Skip(1).Select(r => r[0]));
                // The remaining cells of the first added row, one per column.
                Assert.Equal(new[] { "2", "pcs", "120.50" }, Rows(doc)[1].Skip(1));
                // Every cell of each added row must carry all three flags.
                Assert.All(doc.XDoc.Fields["LineItems"].Table.Rows.Skip(1).SelectMany(r => r.Cells), c => Assert.True(c.Modified && c.ExtractionConfident && c.UserChanged));
                Assert.Equal(16, result.FieldDataList.Single(f => f.Name == "LineItems").Table.ChangedCells.Count(c => c.Col > 0));
                // Unlike the blank rows from InsertTableRow, the interpolated rows leave the
                // document valid.
                Assert.True(result.DocValid);
            }
        }

        /// <summary>The sample's combos are filled from their definition or a dictionary and reach the client with the layout; here the
        /// copy's project fills three of them by script, and a handler plays the script, as the engine raises script events to .NET.</summary>
        [Theory]
        [InlineData("PaymentTerms", false, -1, -1, "PaymentTerms")]
        [InlineData("LineItems", false, 0, 3, "LineItems[0,2]")]
        [InlineData("CustomerNumber", true, -1, -1, "CustomerNumber")]
        public void GetComboContentAndValidate_ParsesTheScriptsItems_IntoKeysAndNumberedDuplicates(string combo, bool isFolder, int row, int column, string askedFor)
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                // The project file is edited before Load, so the edit is already in place when the
                // batch is first opened.
                string projectFile = Path.Combine(app.Store, "project", "Project.json");
                JObject project = JObject.Parse(File.ReadAllText(projectFile));
                // Each query picks one holder: the PaymentTerms field, the table column with
                // ColumnID 3, or the CustomerNumber field.
                foreach (string path in new[] { "$..ValidationFields[?(@.FieldName=='PaymentTerms')]", "$..ValidationTableColumns[?(@.ColumnID==3)]", "$..ValidationFields[?(@.FieldName=='CustomerNumber')]" })
                {
                    var holder = (JObject)project.SelectToken(path);
                    if (holder["ColumnStyle"] == null)
                    {
                        holder["FieldStyle"] = "CscValidationFieldStyleComboBox";
                    }
                    // The item delimiter "|" and the value delimiter ";" match the strings the
                    // handlers below return, with the key before ";" and the description after it.
                    holder["ComboSettings"] = new JObject { ["FillStyle"] = "cscbcfsFromScript", ["ItemDelimiter"] = "|", ["UseDescriptions"] = true, ["ValueDelimiter"] = ";" };
                }
                File.WriteAllText(projectFile, project.ToString());
                Document doc = app.Load("B0001", 0);
                Batch batch = BatchService.GetBatchFromSession("B0001");
                P.CscValidationForm form = batch.Project.GetClassByName("Invoice").CscClass.get_ValidationForm(0);
                // Each handler returns three items, two of them sharing a description that names
                // what was asked for. A final "|" follows the last item.
                form.BeforeComboBoxDropDown += (string name, P.CscXDocument d, ref string items) => items = $"A;{name}|B;{name}|C;x|";
                form.BeforeTableCellComboBoxDropDown += (P.CscXDocument d, P.CscXDocField f, int r, int c, ref string items) => items = $"A;{f.Name}[{r},{c}]|B;{f.Name}[{r},{c}]|C;x|";
                // Folder combos are raised on the validation panel of the level-1 folder, not on
                // the document's validation form.
                batch.Project.CscProject.get_FolderByLevel(1).FolderValidationPanel.BeforeComboBoxDropDown += (string name, P.CscXFolder f, ref string items) => items = $"A;{name}|B;{name}|C;x|";

                // In the table case the service is given column 3 and the handler is expected to
                // see column 2, one lower. The Total field is sent as "1x" with the request, and
                // the document is then expected to be invalid.
                ValidationDataContainer result = _service.GetComboContentAndValidate("B0001", doc.Id, "Invoice", new List<FieldData> { Sent(doc.FindField("Total"), "1x") }, combo, isFolder, row, column);

                // Worked example for PaymentTerms: "A;PaymentTerms|B;PaymentTerms|C;x|" is
                // expected to give keys A, B and C. The repeated description is numbered 0 and 1,
                // and the unique one gets 0. The empty piece after the final "|" adds no item.
                Assert.Equal(new[] { "A " + askedFor + " 0", "B " + askedFor + " 1", "C x 0" }, result.ComboItems.Select(i => $"{i.Key} {i.Value} {i.Tag}"));
                Assert.False(result.DocValid);
            }
        }

        [Fact]
        public void ChangeDocClassAndValidate_GivesTheDocumentTheNewClassesFields_Validated()
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                // Index 3 is INV-0051, an invalid Invoice.
                Document doc = app.Load("B0001", 3);

                ValidationDataContainer result = _service.ChangeDocClassAndValidate("B0001", doc.Id, "Invoice", "Letter", None);

                Assert.True(result.DocReclassified);
                Assert.Equal("Letter", doc.XDocInfo.ExtractionClass);
                Assert.Equal(new[] { "Sender", "LetterDate", "Subject", "Department" }, result.FieldDataList.Select(f => f.Name));
                // After the change, Sender is the only field of the Letter class expected to fail
                // validation.
                Assert.Equal(new[] { false, true, true, true }, result.FieldDataList.Select(f => f.Valid));
                // The document is now a Letter, so a request naming Letter as its class and Memo
                // as the new one is expected to fail with code 441.
                Assert.Equal(441, Assert.Throws<DataException>(() => _service.ChangeDocClassAndValidate("B0001", doc.Id, "Letter", "Memo", None)).Code);
            }
        }

        [Fact]
        public void ConfirmFieldAndValidate_ChecksTheCorrectedValue_AndTheDocumentAndFolderFollow()
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                Document doc = app.Load("B0001", 1);
                int invalid = Invalid("B0001");

                // Replacing the letter O with a zero makes the Total valid. The invalid count then
                // drops by one, and the parent folder is reported valid.
                ValidationDataContainer result = _service.ConfirmFieldAndValidate("B0001", doc.Id, "Invoice", new List<FieldData> { Sent(doc.FindField("Total"), "105.20") }, "Total", false, false, -1, -1);

                Assert.True(doc.FindField("Total").Valid);
                Assert.True(result.DocValid);
                Assert.Equal(invalid - 1, result.NumInvalidDocs);
                Assert.True(result.FoldersModified.Single(f => f.Id == doc.ParentFolder.Id).Valid);
            }
        }

        /// <summary>The field's validation method and the class's single-field rule (Vendor: CompanyName), on INV-0042.</summary>
        [Theory]
        [InlineData("InvoiceNumber", "inv- 0042", "")]
        [InlineData("InvoiceNumber", "INV-42", "The invoice number looks like INV-1234.")]
        [InlineData("Vendor", "AB", "The field needs at least 3 characters.")]
        public void ConfirmFieldAndValidate_AppliesTheFieldsValidationMethod(string field, string value, string error)
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                Document doc = app.Load("B0001", 0);

                // "inv- 0042", in lower case and with a space, is expected to pass. "INV-42" is
                // expected to fail the number format, and "AB" the three-character minimum.
                ValidationDataContainer result = _service.ConfirmFieldAndValidate("B0001", doc.Id, "Invoice", new List<FieldData> { Sent(doc.FindField(field), value) }, field, false, false, -1, -1);

                // An empty ErrorDescription goes with a valid field, which is why Valid and
                // DocValid both follow error.Length.
                Assert.Equal(error, doc.FindField(field).ErrorDescription);
                Assert.Equal(error.Length == 0, doc.FindField(field).Valid);
                Assert.Equal(error.Length == 0, result.DocValid);
            }
        }

        /// <summary>Forcing: a document field (INV-0043 Total), a table cell (INV-0051 quantity "l") and a folder field (envelope 2's customer number).</summary>
        [Theory]
        [InlineData(1, "Total", false, -1, -1)]
        [InlineData(3, "LineItems", false, 0, 2)]
        [InlineData(3, "CustomerNumber", true, -1, -1)]
        public void ConfirmFieldAndValidate_ForcesAnInvalidValueValid_WithTheForcedValidText(int index, string field, bool isFolder, int row, int column)
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                Document doc = app.Load("B0001", index);

                // Nothing is sent; the true after isFolder asks to force the named field or cell.
                _service.ConfirmFieldAndValidate("B0001", doc.Id, "Invoice", None, field, isFolder, true, row, column);

                // A folder field is read from the document's parent folder. A cell is read at
                // column - 1, so column 2 in the call is Cells[1].
                CscXValue forced = isFolder ? (CscXValue)doc.ParentFolder.XFolder.Fields[field]
                    : row < 0 ? doc.XDoc.Fields[field] : (CscXValue)doc.XDoc.Fields[field].Table.Rows[row].Cells[column - 1];
                Assert.True(forced.Valid && forced.ForcedValid);
                // A table cell gets the cell message, and a document or folder field gets the
                // field message.
                Assert.Equal(row < 0 ? Resources.ForcedValidField_Message : Resources.ForcedValidCell_Message, forced.ForcedValidDescription);
            }
        }

        [Fact]
        public void ConfirmFieldAndValidate_ChecksAForcedValueAgain_OnceItIsChanged()
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                Document doc = app.Load("B0001", 1);
                // First forces the invalid Total "1O5.20" valid.
                _service.ConfirmFieldAndValidate("B0001", doc.Id, "Invoice", None, "Total", false, true, -1, -1);

                // A changed value that still has a letter O is expected to drop the forced flag
                // and fail the check again.
                _service.ConfirmFieldAndValidate("B0001", doc.Id, "Invoice", new List<FieldData> { Sent(doc.FindField("Total"), "1O6.20") }, "Total", false, false, -1, -1);

                Assert.False(doc.FindField("Total").Valid);
                Assert.False(doc.FindField("Total").ForcedValid);
            }
        }

        [Fact]
        public void VerifyFields_VerifiesConfirmedAndMatchingDoubleKeyedFields_AndTheDocumentAndFolderFollow()
        {
            using (var app = new ServiceFixture(LoginModule.Verification))
            {
                // Index 1 of B0002 is the Letter still to verify.
                Document doc = app.Load("B0002", 1);
                // Each value is sent back unchanged, so every double-keyed entry matches what is
                // stored.
                var sent = new List<FieldData>
                {
                    Sent(doc.FindField("Sender"), doc.FindField("Sender").Value),
                    Sent(doc.FindField("LetterDate"), doc.FindField("LetterDate").Value),
                    Sent(doc.ParentFolder.FindField("CustomerNumber"), doc.ParentFolder.FindField("CustomerNumber").Value)
                };

                ValidationDataContainer result = _service.VerifyFields("B0002", doc.Id, sent);

                Assert.True(doc.XDoc.Verified);
                // With this document verified, no document in B0002 is counted as invalid.
                Assert.Equal(0, result.NumInvalidDocs);
                Assert.True(doc.ParentFolder.XFolder.Verified);
                Assert.True(result.FoldersModified.Single(f => f.Id == doc.ParentFolder.Id).Valid);
            }
        }

        [Fact]
        public void VerifyFields_LeavesADoubleKeyedValueThatDiffersUnverified_AndUnverifiesItsDocumentAndFolder()
        {
            using (var app = new ServiceFixture(LoginModule.Verification))
            {
                // Index 0 of B0002 is the Letter that is already verified.
                Document doc = app.Load("B0002", 0);
                string stored = doc.FindField("LetterDate").Value;
                Assert.True(doc.XDoc.Verified);

                // A different date is sent with Valid false. The stored text must stay, while the
                // field, the document and the folder become unverified.
                ValidationDataContainer result = _service.VerifyFields("B0002", doc.Id, new List<FieldData> { Sent(doc.FindField("LetterDate"), "02.03.2024", false) });

                Assert.False(doc.XDoc.Fields["LetterDate"].Verified);
                Assert.Equal(stored, doc.XDoc.Fields["LetterDate"].Text);
                Assert.False(doc.XDoc.Verified);
                Assert.False(result.DocValid);
                // Both documents of B0002 now count: this one because it is unverified, the other
                // because it has not yet been verified.
                Assert.Equal(2, result.NumInvalidDocs);
                Assert.False(doc.ParentFolder.XFolder.Verified);
            }
        }

        [Fact]
        public void VerifyFields_OutsideTheVerificationModule_IsADataException()
        {
            using (var app = new ServiceFixture(LoginModule.Validation))
            {
                Document doc = app.Load("B0001", 0);

                // Under a Validation login, VerifyFields is expected to throw with code 431.
                Assert.Equal(431, Assert.Throws<DataException>(() => _service.VerifyFields("B0001", doc.Id, None)).Code);
            }
        }
    }
}
