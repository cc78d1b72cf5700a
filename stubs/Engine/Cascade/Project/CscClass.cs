// Stand-in for the capture engine's document class (Galtarix.Cascade.Project.CscClass): field definitions, forms, locators and rules from the project file, and the field validation, confirmation and verification it performs on documents.
using System;
using System.Linq;
using Newtonsoft.Json;
using X = Galtarix.Cascade.XDoc;

namespace Galtarix.Cascade.Project
{
    public partial class CscClass : ICscNamed
    {
        [JsonIgnore] internal CscProject Project { get; private set; }
        [JsonIgnore] public CscClass ParentClass { get; private set; }
        public int ClassID { get; set; }
        public string Name { get; set; }
        public bool ShowInKeyingModules { get; set; }
        public CscFieldDefs Fields { get; set; } = new CscFieldDefs();
        public CscLocatorDefs Locators { get; set; } = new CscLocatorDefs();
        public CscValidationRules ValidationRules { get; set; } = new CscValidationRules();
        public CscClasses SubClasses { get; set; } = new CscClasses();
        /// <summary>The validation form instance (zero-based module step) that validation results are recorded for.</summary>
        [JsonIgnore] public int ActiveValidationFormInstance { get; set; }
        /// <summary>The class's own validation forms by instance (null where it inherits).</summary>
        [JsonProperty("ValidationForms")] internal CscValidationForm[] ValidationForms { get; set; } = new CscValidationForm[0];
        [JsonProperty("VerificationForm")] internal CscVerificationForm OwnVerificationForm { get; set; }

        /// <summary>The class's own verification form, else its parent's.</summary>
        [JsonIgnore] public CscVerificationForm VerificationForm => OwnVerificationForm ?? ParentClass?.VerificationForm;

        internal void Link(CscProject project, CscClass parent)
        {
            Project = project;
            ParentClass = parent;
            foreach (var form in ValidationForms.Where(f => f != null))
            {
                form.Initialized = true;
                form.OwnerClassId = ClassID;
            }
            SubClasses.ForEach(c => c.Link(project, this));
        }

        /// <summary>The form this class defines for the instance; an uninitialized form when it defines none.</summary>
        public CscValidationForm get_LocalValidationForm(int instance) => ValidationForms.ElementAtOrDefault(instance) ?? new CscValidationForm();

        /// <summary>The class's own form for the instance, else the one it inherits.</summary>
        public CscValidationForm get_ValidationForm(int instance) => ValidationForms.ElementAtOrDefault(instance) ?? ParentClass?.get_ValidationForm(instance);

        /// <summary>Validates every field of the document; returns and records the document's validity.</summary>
        public bool Validate(CscXDocument document)
        {
            var doc = (X.CscXDocument)document;
            foreach (var field in doc.Fields)
            {
                Check(field);
            }
            return UpdateValidity(doc);
        }

        public bool ValidateField(X.CscXDocument doc, int fieldIndex)
        {
            var valid = Check(doc.Fields[fieldIndex]);
            UpdateValidity(doc);
            return valid;
        }

        public void FieldConfirmed(CscXDocument document, int fieldIndex) => ValidateField((X.CscXDocument)document, fieldIndex);

        public void ForceFieldToBeValidWithDescription(CscXDocument document, int fieldIndex, string description)
        {
            var doc = (X.CscXDocument)document;
            doc.Fields[fieldIndex].ForceValid(description);
            UpdateValidity(doc);
        }

        public void TableCellConfirmed(CscXDocument document, int fieldIndex, int row, int column)
        {
            var doc = (X.CscXDocument)document;
            var field = doc.Fields[fieldIndex];
            Project.Check(field.Table.Rows[row].Cells[column], ColumnMethod(field.Name, column));
            field.TakeCellValidity();
            UpdateValidity(doc);
        }

        public void ForceTableCellToBeValid(CscXDocument document, int fieldIndex, int row, int column) =>
            ForceTableCellToBeValidWithDescription(document, fieldIndex, row, column, string.Empty);

        public void ForceTableCellToBeValidWithDescription(CscXDocument document, int fieldIndex, int row, int column, string description)
        {
            var doc = (X.CscXDocument)document;
            var field = doc.Fields[fieldIndex];
            field.Table.Rows[row].Cells[column].ForceValid(description);
            field.TakeCellValidity();
            UpdateValidity(doc);
        }

        /// <summary>Marks the field verified; the document is verified once every field the verification form asks for is.</summary>
        public void FieldVerified(CscXDocument document, int fieldIndex)
        {
            var doc = (X.CscXDocument)document;
            doc.Fields[fieldIndex].Verified = true;
            var needed = VerificationForm?.Fields.Where(f => f.VerificationMode != CscVerificationMode.cscVFYOnlyShown).Select(f => f.FieldName).ToList();
            doc.Verified = doc.Fields.Where(f => needed == null || needed.Contains(f.Name)).All(f => f.Verified);
        }

        /// <summary>Records the document's validity (all fields valid) for the active validation form instance.</summary>
        internal bool UpdateValidity(X.CscXDocument doc)
        {
            doc.Valid = doc.Fields.All(f => f.Valid);
            doc.Info.SetValidForInstance(ActiveValidationFormInstance, doc.Valid);
            return doc.Valid;
        }

        /// <summary>A field against its method and the active single-field rules; table cells against their column methods.</summary>
        private bool Check(X.CscXDocField field)
        {
            if (field.Table != null)
            {
                foreach (var row in field.Table.Rows)
                {
                    for (var column = 0; column < row.Cells.Count; column++)
                    {
                        Project.Check(row.Cells[column], ColumnMethod(field.Name, column));
                    }
                }
                field.TakeCellValidity();
            }
            else
            {
                Project.Check(field, FieldDef(field.Name)?.ValidationMethod);
                var error = field.ForcedValid ? null : ValidationRules
                    .Where(r => r.Active && r.SingleFieldRule && !r.IsTableRule && r.DependentFieldsCount == 1 && Same(r.DependentFields[0], field.Name))
                    .Select(r => Project.CheckText(r.ValidationMethod, field.Text)).FirstOrDefault(e => e != null);
                if (field.Valid && error != null)
                {
                    field.SetValidity(false, error);
                }
            }
            if (field.Valid)
            {
                field.ValidatedText = field.Text;
            }
            return field.Valid;
        }

        private CscFieldDef FieldDef(string name) => Fields.FirstOrDefault(d => Same(d.Name, name));

        private string ColumnMethod(string tableFieldName, int column)
        {
            var modelName = FieldDef(tableFieldName)?.TableModelName;
            var model = Project.TableModels.FirstOrDefault(m => Same(m.Name, modelName));
            return model?.ModelColumns.ElementAtOrDefault(column)?.ValidationMethod;
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
