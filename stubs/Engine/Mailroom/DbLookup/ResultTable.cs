// Stand-in for the capture engine's lookup result table (Galtarix.Mailroom.Common.DbLookup): rows found by a lookup and their transfer into the document.
using System;
using System.Collections.Generic;
using System.Linq;
using Galtarix.Cascade.Project;
using Galtarix.Mailroom.Common.DataLayer;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;
using CscXDocField = Galtarix.Cascade.XDoc.CscXDocField;

namespace Galtarix.Mailroom.Common.DbLookup
{
    public enum ColumnType
    {
        Text,
        Number,
        Boolean
    }

    public class ResultColumn
    {
        public string Name { get; set; }
        public ColumnType Type { get; set; }
    }

    public class ResultCell
    {
        public string Text { get; set; }
        public bool SearchHit { get; set; }
    }

    public class ResultRow
    {
        /// <summary>How well the row matches the search, 0..1 (1 for rows that meet every SQL criterion).</summary>
        public double Confidence { get; set; }
        public List<ResultCell> Cells { get; } = new List<ResultCell>();
    }

    public interface IQueryResults
    {
        ResultTable GetResultTable(SettingsDbLookup settings);
    }

    public class ResultTable
    {
        readonly List<ResultColumn> columns = new List<ResultColumn>();
        readonly List<ResultRow> rows = new List<ResultRow>();

        public int ColumnCount
        {
            get { return columns.Count; }
        }

        public int RowCount
        {
            get { return rows.Count; }
        }

        /// <summary>Exactly one row matches fully (for SQL: exactly one row found).</summary>
        public bool IsValidImmediateSearchHit
        {
            get { return rows.Count(r => r.Confidence >= 1.0) == 1; }
        }

        public ResultColumn GetColumn(int index)
        {
            return columns[index];
        }

        public ResultRow GetRow(int index)
        {
            return rows[index];
        }

        internal static ResultTable ForColumns(DbColumns dbColumns)
        {
            var table = new ResultTable();
            foreach (var column in dbColumns.Columns)
            {
                var type = column.FieldType == CscSQLFieldType.cscsqlNumber ? ColumnType.Number
                    : column.FieldType == CscSQLFieldType.cscsqlBoolean ? ColumnType.Boolean : ColumnType.Text;
                table.columns.Add(new ResultColumn { Name = column.FieldName, Type = type });
            }
            return table;
        }

        internal void AddRow(ResultRow row)
        {
            rows.Add(row);
        }

        public ResultTable GetResultTableFromRowIndexes(List<int> indexes)
        {
            var table = new ResultTable();
            table.columns.AddRange(columns);
            table.rows.AddRange(indexes.Select(i => rows[i]));
            return table;
        }

        /// <summary>
        /// Writes the first row's cells into the document fields that the button's mapping names for their
        /// columns.
        /// </summary>
        public void UpdateXDocument(CscXDocument document, SettingsBase settings)
        {
            if (rows.Count == 0)
            {
                return;
            }
            foreach (var mapping in settings.Mappings)
            {
                int column = columns.FindIndex(c => string.Equals(c.Name, mapping.Column, StringComparison.OrdinalIgnoreCase));
                CscXDocField field = SettingsDbLookup.FindField(document, mapping.Field);
                if (column >= 0 && field != null)
                {
                    field.Text = rows[0].Cells[column].Text;
                }
            }
        }

        /// <summary>
        /// One row per alternative of the locator field: the sub field texts (columns named after the sub
        /// fields of the first alternative), or the alternative's text in one column "Text" when it has
        /// no sub fields; the row's confidence is the alternative's.
        /// </summary>
        public void InitFromLocatorAlternatives(CscXDocField locator)
        {
            columns.Clear();
            rows.Clear();
            var alternatives = locator.Alternatives;
            int subFields = alternatives.Count > 0 ? alternatives[0].SubFields.Count : 0;
            for (int i = 0; i < Math.Max(subFields, 1); i++)
            {
                columns.Add(new ResultColumn { Name = subFields == 0 ? "Text" : alternatives[0].SubFields[i].Name, Type = ColumnType.Text });
            }
            for (int a = 0; a < alternatives.Count; a++)
            {
                var alternative = alternatives[a];
                var row = new ResultRow { Confidence = alternative.Confidence };
                for (int i = 0; i < columns.Count; i++)
                {
                    string text = subFields == 0 ? alternative.Text : i < alternative.SubFields.Count ? alternative.SubFields[i].Text : string.Empty;
                    row.Cells.Add(new ResultCell { Text = text });
                }
                rows.Add(row);
            }
        }
    }
}
