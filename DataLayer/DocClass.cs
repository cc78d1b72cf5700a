/*
 * Wraps one extraction class (`CscClass`) for a single login module and exposes it as a data
 * contract with an ID, name, layout, show flag, loaded-event flag and single-field validation
 * rules. The constructor picks the validation or verification form that matches the module and
 * builds the `Layout` from it. Later calls use `_loginModule` to decide which form receives script
 * events. Confirmation, validation and verification calls first update the document through
 * `_cscClass`, then notify the backend when the document reaches the matching state.
 * `SynchAndVerifyFields` depends on its order: it copies field values in, marks fields verified,
 * notifies the backend, then returns the refreshed field data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Galtarix.Cascade.Extensions;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;
using Galtarix.Mailroom.BatchEditing.Validation;
using Galtarix.GALNEREL.DataLayer.Properties;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Only members marked `DataMember` are serialized, so the login module, the `CscClass` and the
    /// forms stay on the server side.
    /// </summary>
    [DataContract]
    public class DocClass : IComparable<DocClass>
    {
        /// <summary>
        /// Set once in the constructor; every `FireScript` method checks it to pick a form or to do
        /// nothing.
        /// </summary>
        private readonly LoginModule _loginModule;
        private readonly CscClass _cscClass;

        [DataMember(Name = "ID")] public int Id { get; set; }
        [DataMember(Name = "name")] public string Name { get; set; }
        [DataMember(Name = "layout")] public Layout Layout { get; set; }
        [DataMember(Name = "show")] public bool Show { get; set; }
        [DataMember(Name = "runLoadedEventOnClick")] public bool RunLoadedEventOnClick { get; set; }
        /// <summary>
        /// Public serialized field, filled only by the constructor's rule filter below.
        /// </summary>
        [DataMember(Name = "validationRules")] public List<ValidationRule> ValidationRules;
        public CscClass CscClass => _cscClass;
        /// <summary>
        /// Assigned only when the module is Validation; it stays null for other modules, which is
        /// why every script call through it sits behind a Validation check.
        /// </summary>
        private CscValidationForm CscValidationForm { get; }
        /// <summary>
        /// True when this class has its own initialized local form or inherits one from a parent
        /// that was itself marked local; a child class reads this flag when it is constructed.
        /// </summary>
        private bool IsLocalValidationForm { get; }
        /// <summary>
        /// Assigned only when the module is Verification.
        /// </summary>
        private CscVerificationForm CscVerificationForm { get; } 

        public DocClass(LoginModule loginModule, int moduleStep, Project project, CscClass cscClass, DocClass parentDocClass)
        {
            ValidationRules = new List<ValidationRule>();
            // Step numbers are one-based and form indexes zero-based, so module step 1 selects
            // validation form 0.
            var validationFormID = (moduleStep - 1);
            _cscClass = cscClass;
            _loginModule = loginModule;

            Id = cscClass.ClassID;
            Name = cscClass.Name; ;
            Show = cscClass.ShowInKeyingModules;
            RunLoadedEventOnClick = project.CscProject.WebLoadedEventsOnClick;

            switch (loginModule)
            {
                case LoginModule.Validation:
                    
                    // Precedence: this class's own initialized local form first, then the parent's
                    // form if the parent was marked local, then the class's default form marked
                    // non-local. Because a parent that inherited a form is also marked local, a
                    // local form passes down through several levels when parents are built before
                    // children.
                    if (cscClass.get_LocalValidationForm(validationFormID).Initialized)
                    {
                        CscValidationForm = cscClass.get_ValidationForm(validationFormID);
                        IsLocalValidationForm = true;
                    }
                    else if (!ReferenceEquals(parentDocClass, null) && parentDocClass.IsLocalValidationForm)
                    {
                        CscValidationForm = parentDocClass.CscValidationForm;
                        IsLocalValidationForm = true;
                    }
                    else
                    {
                        CscValidationForm = cscClass.get_ValidationForm(validationFormID);
                        IsLocalValidationForm = false;
                    }
                    // Runs on every branch, so the class's active instance always matches the
                    // step, even when the form object came from the parent.
                    _cscClass.ActiveValidationFormInstance = validationFormID;

                    Layout = new Layout(project, this, CscValidationForm);
                    break;
                case LoginModule.Verification:
                    CscVerificationForm = cscClass.VerificationForm;
                    Layout = new Layout(loginModule, cscClass, CscVerificationForm);
                    break;
                // Modules other than Validation and Verification get a layout with no form; their
                // script calls do nothing.
                default:
                    Layout = new Layout(loginModule, cscClass, (CscVerificationForm) null);
                    break;
            }

            var nValidationRulesCount = cscClass.ValidationRules.Count;
            for (var iValidationRuleIdx = 0; iValidationRuleIdx < nValidationRulesCount; iValidationRuleIdx++)
            {
                var cscValidationRule = cscClass.ValidationRules[iValidationRuleIdx];
                // Only active, non-table, single-field rules with exactly one dependent field are
                // copied. For example, a rule with two dependent fields is skipped.
                if (cscValidationRule.Active && !cscValidationRule.IsTableRule && cscValidationRule.SingleFieldRule &&
                    cscValidationRule.DependentFieldsCount == 1)
                {
                    ValidationRules.Add(new ValidationRule(cscValidationRule));
                }
            }
        }

        /// <summary>
        /// Returns false and leaves the document unchanged if the reclassification fails. On
        /// success it updates the class name, reloads the fields against this class's layout and
        /// then tells the backend.
        /// </summary>
        public bool ChangeClass(IBackendDataLayer backend, BackendLoginToken loginToken, Batch batch, Document doc)
        {
            var cscXdocInfo = doc.XDocInfo;
            
            if (!new ChangeClass(batch.Project.CscProject).Execute(cscXdocInfo, _cscClass.Name))
            {
                return false;
            }

            // Takes the name from the document info after the change, not from `_cscClass.Name`.
            doc.DocClassName = cscXdocInfo.ExtractionClass;
            doc.ReloadFieldsFromXdoc(this);
            backend.NotifyDocumentIsReclassified(loginToken, batch.BackendBatchToken, batch.XFolder, doc.XDoc, cscXdocInfo.GlobalIndex);
            return true;
        }

        /// <summary>
        /// Marks every read-only column of the given table row as valid. The table field is located
        /// by a case-sensitive name match.
        /// </summary>
        public void ForceReadOnlyCellsValid(Document doc, FieldTable fieldTable, string fieldName, int rowIndex)
        {
            var index = 0;
            var cscDoc = (CscXDocument) doc.XDoc;
            var fieldCount = cscDoc.Fields.Count;

            for (var i = 0; i < fieldCount; i++)
            {
                // Stops at the first field whose name matches exactly.
                if (cscDoc.Fields.get_ItemByIndex(i).Name.Equals(fieldName))
                {
                    index = i;
                    break;
                }
            }

            foreach (GridColumnDef columnDef in fieldTable.ColumnDefs)
            {
                if (columnDef.ReadOnly)
                {
                    // Column definitions are numbered from one, so `Index` 3 forces column 2 of
                    // the row.
                    _cscClass.ForceTableCellToBeValid(cscDoc, index, rowIndex, columnDef.Index - 1);
                }
            }
        }


        /// <summary>
        /// Runs the document-loaded script of the current module's form; other modules ignore the
        /// call.
        /// </summary>
        public void FireScriptDocumentLoaded(Galtarix.Cascade.XDoc.CscXDocument xDoc)
        {
            switch (_loginModule)
            {
                case LoginModule.Validation:
                    CscValidationForm.ScriptFireDocumentLoaded((CscXDocument) xDoc);
                    break;
                case LoginModule.Verification:
                    CscVerificationForm.ScriptFireDocumentLoaded((CscXDocument) xDoc);
                    break;
            }
        }
        /// <summary>
        /// The script can set the filter through the ref argument; outside Validation the result is
        /// always an empty string.
        /// </summary>
        public string FireScriptInitializeComboBox(string comboFieldName)
        {
            var filter = string.Empty;
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireInitializeComboBox(comboFieldName, ref filter);
            }

            return filter;
        }

        public string FireScriptBeforeComboBoxDropDown(string comboFieldName, Galtarix.Cascade.XDoc.CscXDocument xDoc)
        {
            var filter = string.Empty;
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireBeforeComboBoxDropDown(comboFieldName, (CscXDocument) xDoc, ref filter);
            }

            return filter;
        }

        /// <summary>
        /// `columnIndex` arrives one-based and is made zero-based before the script call, so column
        /// 1 becomes 0.
        /// </summary>
        public string FireScriptInitializeTableComboBox(string tableFieldName, int columnIndex)
        {
            var filter = string.Empty;
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireInitializeTableComboBox(tableFieldName, columnIndex - 1, ref filter);
            }

            return filter;
        }

        /// <summary>
        /// Looks up the table field by name, then passes the row and a zero-based column to the
        /// script together with the caller's filter.
        /// </summary>
        public string FireScriptBeforeTableComboBoxDropDown(string tableFieldName, int rowIndex, int columnIndex, Galtarix.Cascade.XDoc.CscXDocument xDoc)
        {
            var filter = string.Empty;
            if (_loginModule == LoginModule.Validation)
            {
                var cscField = (CscXDocField) xDoc.Fields.get_ItemByName(tableFieldName);
                CscValidationForm.ScriptFireBeforeTableCellComboBoxDropDown((CscXDocument) xDoc, cscField, rowIndex,
                    (columnIndex - 1), ref filter);
            }
            return filter;
        }


        /// <summary>
        /// Validation only; other modules skip the row-added script.
        /// </summary>
        public void FireScriptAfterTableRowAdded(Galtarix.Cascade.XDoc.CscXDocument xDoc, Galtarix.Cascade.XDoc.CscXDocField xDocField, int rowIndex)
        {
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireAfterTableRowAdded((CscXDocument) xDoc, (CscXDocField) xDocField, rowIndex);
            }
        }

        /// <summary>
        /// Validation only; the script runs before the row is removed.
        /// </summary>
        public void FireScriptBeforeTableRowDeleted(Galtarix.Cascade.XDoc.CscXDocument xDoc, Galtarix.Cascade.XDoc.CscXDocField xDocField, int rowIndex)
        {
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireBeforeTableRowDeleted((CscXDocument) xDoc, (CscXDocField) xDocField, rowIndex);
            }
        }

        /// <summary>
        /// The column is passed unchanged; `_confirmTableField` calls this with a column already
        /// made zero-based in `ConfirmField`.
        /// </summary>
        public void FireScriptAfterTableCellConfirmed(CscXDocument xDoc, CscXDocField xDocField, int rowIndex, int columnIndex)
        {
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireAfterTableCellConfirmed(xDoc, xDocField, rowIndex, columnIndex);
            }
        }

        /// <summary>
        /// The only confirmation script sent to both the validation and the verification form.
        /// </summary>
        public void FireScriptAfterFieldConfirmed(CscXDocument xDoc, CscXDocField xDocField)
        {
            switch (_loginModule)
            {
                case LoginModule.Validation:
                    CscValidationForm.ScriptFireAfterFieldConfirmed(xDoc, xDocField);
                    break;
                case LoginModule.Verification:
                    CscVerificationForm.ScriptFireAfterFieldConfirmed(xDoc, xDocField);
                    break;
            }
        }

        /// <summary>
        /// Validation only; the button name goes first in the form's argument order.
        /// </summary>
        public void FireScriptButtonClicked(CscXDocument xDoc, string buttonName)
        {
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireButtonClicked(buttonName, xDoc);
            }
        }

        public void ScriptFireButtonDialogClosed(CscXDocument xDoc, string buttonName)
        {
            if (_loginModule == LoginModule.Validation)
            {
                CscValidationForm.ScriptFireButtonDialogClosed(buttonName, xDoc);
            }
        }

        /// <summary>
        /// For table fields, the row and column select a single cell; for other fields, the whole
        /// field is confirmed. After a plain field is confirmed, the document is flagged for
        /// specific online learning when the layout asks for automatic training and the field needs
        /// it.
        /// </summary>
        public void ConfirmField(Document doc, string fieldNameToConfirm, bool forceToValid, int tableRow, int tableColumn)
        {
            var cscDoc = (CscXDocument)doc.XDoc;
            var cscField = (CscXDocField)cscDoc.Fields.get_ItemByName(fieldNameToConfirm);

            if (cscField.FieldType == CscExtractionFieldType.CscFieldTypeTable)
            {
                // A negative column stays as it is to signal "no cell", while positive ones become
                // zero-based. For example, -1 stays -1 and 3 becomes 2.
                tableColumn = tableColumn < 0 ? tableColumn : tableColumn - 1;
                _confirmTableField(cscDoc, cscField, forceToValid, tableRow, tableColumn);
            }
            else
            {
                _confirmField(cscDoc, cscField, forceToValid);
                if (Layout.FindFieldDefByname(fieldNameToConfirm).ExecuteAutomaticTraining)
                {
                    if (((Galtarix.Cascade.XDoc.CscXDocField) cscField).IsExtractionTrainingNeeded())
                    {
                        doc.SpecificOnlineEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// A forced confirmation stores the resource text as its description; a normal one just
        /// confirms the field.
        /// </summary>
        private void _confirmField(CscXDocument xdoc, CscXDocField cscField, bool forceToValid)
        {
            var nFieldIndex = cscField.Index;
            if (forceToValid)
            {
                var sDescription = Resources.ForcedValidField_Message;
                _cscClass.ForceFieldToBeValidWithDescription(xdoc, nFieldIndex, sDescription);
            }
            else
            {
                _cscClass.FieldConfirmed(xdoc, nFieldIndex);
            }

            // A table field reaches this point only through the whole-table fallback, so
            // confirming a whole table fires no after-field script.
            if (cscField.FieldType != CscExtractionFieldType.CscFieldTypeTable)
            {
                FireScriptAfterFieldConfirmed(xdoc, cscField);
            }
        }

        private void _confirmTableField(CscXDocument xdoc, CscXDocField cscField, bool forceToValid, int tableRow, int tableColumn)
        {
            // The cell path needs both row and column; if either is -1, the whole table field is
            // confirmed instead.
            if (tableColumn != -1 && tableRow != -1)
            {
                var nFieldIndex = cscField.Index;
                if (forceToValid)
                {
                    var sDescription = Resources.ForcedValidCell_Message;
                    _cscClass.ForceTableCellToBeValidWithDescription(xdoc, nFieldIndex, tableRow, tableColumn, sDescription);
                }
                else
                {
                    _cscClass.TableCellConfirmed(xdoc, nFieldIndex, tableRow, tableColumn);
                }
                FireScriptAfterTableCellConfirmed(xdoc, cscField, tableRow, tableColumn);
            }
            else
            {
                _confirmField(xdoc, cscField, forceToValid);
            }
        }

        /// <summary>
        /// `ValidateRequired` is cleared whether or not validation passed; the backend hears only
        /// of success.
        /// </summary>
        public void ValidateFields(IBackendDataLayer backend, BackendLoginToken loginToken, Batch batch, Document doc)
        {
            var cscDoc = (CscXDocument) doc.XDoc;
            var validated = _cscClass.Validate(cscDoc);
            doc.ChangeTracker.ValidateRequired = false;
            if (!validated)
            {
                return;
            }

            backend.NotifyDocumentIsValid(loginToken, batch.BackendBatchToken, batch.XFolder, doc.XDoc, doc.XDocInfo.GlobalIndex);
        }

        /// <summary>
        /// First copies the client values into the document, then marks the fields verified, and
        /// notifies the backend only once the document as a whole counts as verified.
        /// </summary>
        public List<FieldData> SynchAndVerifyFields(IBackendDataLayer backend, BackendLoginToken loginToken, Batch batch, Document doc, List<FieldData> changedFields, bool fireScriptEvents)
        {
            SynchronizeVerificationFields(doc, changedFields);
            VerifyFields(doc, changedFields, fireScriptEvents);
            if (doc.XDoc.Verified)
            {
                backend.NotifyDocumentIsVerified(loginToken, batch.BackendBatchToken, batch.XFolder, doc.XDoc, doc.XDocInfo.GlobalIndex);
            }
            return doc.UpdateFields();
        }

        /// <summary>
        /// Change events are suspended while values are copied, and the `finally` block resumes
        /// them even if an update throws.
        /// </summary>
        private void SynchronizeVerificationFields(Document doc, IEnumerable<FieldData> changedFields)
        {
            try
            {
                doc.ChangeTracker.SuspendEvents();
                foreach (var fd in changedFields)
                {
                    if (!fd.IsFolder)
                    {
                        var field = doc.FindField(fd.Name);
                        // The `as` cast yields null if the definition is not a verification
                        // definition, and that null is passed on as is.
                        var fieldDef = Layout.FindFieldDefByname(fd.Name) as FieldDefVerification;
                        field.UpdateVerificationField(fd, fieldDef, doc, null);
                    }
                }
            }
            finally
            {
                doc.ChangeTracker.ResumeEvents();
            }
        }

        /// <summary>
        /// A field is marked verified only when `NeedToVerify` agrees and its document field is a
        /// `CscXDocField`. Scripts run only when the caller asks for them.
        /// </summary>
        private void VerifyFields(Document doc, IEnumerable<FieldData> changedFields, bool fireScriptEvents)
        {
            var cscDoc = doc.XDoc as CscXDocument;

            foreach (var fd in changedFields)
            {
                if (!fd.IsFolder)
                {
                    var field = doc.FindField(fd.Name);
                    var fieldDef = Layout.FindFieldDefByname(fd.Name) as FieldDefVerification;
                    var cscField = field.XDocField as CscXDocField;

                    if (field.NeedToVerify(fd, fieldDef) && cscField != null)
                    {
                        CscClass.FieldVerified(cscDoc, cscField.Index);
                        if (fireScriptEvents)
                        {
                            FireScriptAfterFieldConfirmed(cscDoc, cscField);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ordinal comparison, so "Zeta" sorts before "alpha" because capital letters have lower
        /// code values.
        /// </summary>
        public int CompareTo(DocClass class1) => string.Compare(Name, class1.Name, StringComparison.Ordinal);
    }
}
