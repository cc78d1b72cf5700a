/*
 * Builds the cached form of one table row: a selector cell at position 0 followed by one cell per
 * XDoc cell, each styled from the table definition. The dirty flag tells
 * FieldTableData.LoadTableData which rows to revisit.
 */
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Services;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class FieldTableDataRow {

        public List<FieldTableDataCell> Cells { get; }

        public bool Dirty { get; private set; }

        public FieldTableDataRow(CscXDocTableRow cscRow, int rowIndex, Document doc, FieldTable tableDef)
        {
            Cells = new List<FieldTableDataCell>();
            ResetDirty();         
            LoadRowData(cscRow, rowIndex, doc, tableDef);
        }

        public void SetDirty()
        {
            Dirty = true;
        }

        public void ResetDirty()
        {
            Dirty = false;
        }

        private void LoadRowData(CscXDocTableRow cscRow, int rowIndex, Document doc, FieldTable tableDef)
        {
            Cells.Clear();

            //First cell on row is the selector cell
            var tableRowCellData = new FieldTableDataCell();
            // The selector cell gets its row, column and style set here but loads no data.
            tableRowCellData.Row = rowIndex;
            tableRowCellData.Col = 0;
            tableRowCellData.FieldStyle = GridColumnStyle.Selector;
            Cells.Add(tableRowCellData);

            for (int i = 0, n = cscRow.Cells.Count; i < n; ++i)
            {
                // XDoc cell i takes the style of ColumnDefs[i + 1], so the definition needs at
                // least one more column than the row has cells.
                Cells.Add(new FieldTableDataCell(cscRow.Cells[i], doc, tableDef.ColumnDefs[i + 1].ColumnStyle));
            }
        }
    }
}
