// Stand-in for the capture engine's database lookup settings (Galtarix.Mailroom.Common.DbLookup): columns of the project's database entry and the search values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galtarix.Cascade.Project;
using Galtarix.Mailroom.Common.DataLayer;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;
using CscXDocField = Galtarix.Cascade.XDoc.CscXDocField;

namespace Galtarix.Mailroom.Common.DbLookup
{
    /// <summary>One column of the lookup table, in the order of the project's database entry.</summary>
    public class DbColumn
    {
        public string FieldName { get; set; }
        public string DisplayName { get; set; }
        public CscSQLFieldType FieldType { get; set; }
        public bool Hidden { get; set; }
    }

    public class DbColumns
    {
        internal readonly List<DbColumn> Columns = new List<DbColumn>();

        public int Count
        {
            get { return Columns.Count; }
        }

        public string[] Name
        {
            get { return Columns.Select(c => c.FieldName).ToArray(); }
        }

        public DbColumn GetColumnInfo(int index)
        {
            return Columns[index];
        }
    }

    public class SettingsDbLookup : SettingsBase
    {
        public int MaxResults { get; private set; }

        public DbColumns DbColumnInfo { get; } = new DbColumns();

        public List<DbColumn> VisibleColumns
        {
            get { return DbColumnInfo.Columns.Where(c => !c.Hidden).ToList(); }
        }

        /// <summary>The one value searched in all columns (typed by the user or taken from the document).</summary>
        public string ImmediateSearchValueSearchedInAllColumns { get; set; }

        /// <summary>Column name to value, for the search per column.</summary>
        public Dictionary<string, string> ImmediateSearchValues { get; set; } = new Dictionary<string, string>();

        /// <summary>Culture of the project's active language, used to compare texts.</summary>
        internal CultureInfo Culture = CultureInfo.InvariantCulture;

        string initialColumnForSearchAllColumns;

        public override void Init(CscValidationButton button, bool readMappings)
        {
            base.Init(button, readMappings);
            MaxResults = button.MaxResults;
            initialColumnForSearchAllColumns = button.InitialColumnForSearchAllColumns;
        }

        public void Init(CscValidationButton button, CscDatabase database, string language, bool readMappings)
        {
            Init(button, readMappings);
            Culture = string.IsNullOrEmpty(language) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(language);
            foreach (var column in database.Columns)
            {
                DbColumnInfo.Columns.Add(new DbColumn { FieldName = column.Name, DisplayName = column.DisplayName, FieldType = column.FieldType, Hidden = column.Hidden });
            }
        }

        /// <summary>
        /// Takes the search values from the document fields of the mappings marked as initial value:
        /// per column, and for the search in all columns the value of the button's initial column (else
        /// the first one).
        /// </summary>
        public virtual void InitSearchValues(CscXDocument document)
        {
            var values = new Dictionary<string, string>();
            foreach (var mapping in Mappings.Where(m => m.InitValue))
            {
                var field = FindField(document, mapping.Field);
                if (field != null && !string.IsNullOrEmpty(field.Text))
                {
                    values[mapping.Column] = field.Text;
                }
            }
            ImmediateSearchValues = values;
            string value;
            ImmediateSearchValueSearchedInAllColumns = values.TryGetValue(initialColumnForSearchAllColumns ?? string.Empty, out value)
                ? value : values.Values.FirstOrDefault() ?? string.Empty;
        }

        /// <summary>The document field of that name (case-insensitive, as the engine's collections), null when none.</summary>
        internal static CscXDocField FindField(CscXDocument document, string name)
        {
            return document.Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SettingsFuzzy : SettingsDbLookup
    {
    }

    public class SettingsAssociativeSearch : SettingsDbLookup
    {
        /// <summary>An associative search takes all initial field values together as its search words.</summary>
        public override void InitSearchValues(CscXDocument document)
        {
            base.InitSearchValues(document);
            ImmediateSearchValueSearchedInAllColumns = string.Join(" ", ImmediateSearchValues.Values);
        }
    }

    public class SettingsRelational : SettingsDbLookup
    {
        /// <summary>Index of the first column that gets a value from the document, -1 when none.</summary>
        public int InitialColumnIndex
        {
            get
            {
                var first = Mappings.FirstOrDefault(m => m.InitValue);
                return first == null ? -1 : Array.IndexOf(DbColumnInfo.Name, first.Column);
            }
        }
    }
}
