/*
 * Holds the working state of one table field for a document and keeps it in step with an XDoc
 * table. InsertRow, DeleteRow and Interpolate act directly on the XDoc table given to a
 * constructor. LoadTableData then copies a table into cached FieldTableDataRow objects and
 * collects the cells to send in ChangedCells, either by rebuilding everything or by reloading only
 * the rows and cells flagged dirty. Cached rows are one column wider than the XDoc table because
 * of the selector column, so XDoc column j becomes cell j + 1.
 */
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Services;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class FieldTableData
    {
        /// <summary>
        /// Set only by the constructors that take a table; after the parameterless constructor it
        /// stays null, and InsertRow, DeleteRow and Interpolate all need it.
        /// </summary>
        private readonly CscXDocTable _cscXdocTable;
        
        /// <summary>
        /// Has no DataMember, so the full row cache is not serialized; only ChangedCells and
        /// DeleteTable are.
        /// </summary>
        public List<FieldTableDataRow> Rows { get; private set; }

        [DataMember(Name = "changedCells")]
        public List<FieldTableDataCell> ChangedCells { get; private set; }

        [DataMember(Name = "deleteTable")]
        public bool DeleteTable {get; set; }

        public bool Dirty { get; private set; }

        /// <summary>
        /// Set only by the three-argument constructor; LoadTableData hands it to each new row,
        /// which reads its ColumnDefs.
        /// </summary>
        public FieldTable FieldDef { get; private set; }    

        public FieldTableData()
        {
            Rows = new List<FieldTableDataRow>();
            ChangedCells = new List<FieldTableDataCell>();
            ResetDirty();
        }

        public FieldTableData(CscXDocTable cscTable)
            : this()
        {
            _cscXdocTable = cscTable;
        }

        public FieldTableData(CscXDocTable cscTable, FieldTable fieldDef)
            : this(cscTable)
        {
            FieldDef = fieldDef;
        }

        public void SetDirty()
        {
            Dirty = true;
        }

        public void ResetDirty()
        {
            Dirty = false;
        }

        public int InsertRow(FieldTable fieldTable, int rowIndex)
        {
            // -1 means append, so the new row becomes the last one; with four rows the returned
            // index is 4.
            if (rowIndex == -1)
            {
                _cscXdocTable.Rows.Append();
                rowIndex = _cscXdocTable.Rows.Count - 1;
            }
            else
            {
                _cscXdocTable.Rows.Insert(rowIndex);
            }
            // New cells get each column's default text and are flagged as user changed.
            SetRowCellDefaults(fieldTable, rowIndex);
            SetRowUserChanged(fieldTable, rowIndex);
            return rowIndex;
        }

        public void DeleteRow(int rowIndex)
        {
            _cscXdocTable.Rows.Remove(rowIndex);
        }

        public List<int> Interpolate(FieldTable fieldTable, int selectedIndex)
        {
            // Rows are tagged before interpolation: every row gets 1, the selected row gets a
            // different value, and the table tag holds the selected index.
            var rows = _cscXdocTable.Rows;
            int rowCount = rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                rows[i].Tag = 1;
            }
            _cscXdocTable.Tag = selectedIndex;
            rows[selectedIndex].Tag = 42;
            _cscXdocTable.InterpolateFromFirstLine();
            var interpolatedRowIndices = new List<int>();
            // Rows and their count are read again so that every row present after the
            // interpolation call is visited.
            rows = _cscXdocTable.Rows;
            rowCount = rows.Count;
            for (int r = 0; r < rowCount; r++)
            {
                var cscRow = rows[r];
                var cells = cscRow.Cells;
                var cellCount = cells.Count;
                // No row had a Tag of 0 going in, so a 0 here marks a row the interpolation
                // produced or retagged; only those rows get their cells flagged as user changed
                // and their indices returned.
                var interpolated = cscRow.Tag == 0;
                for (int c = 0; c < cellCount; c++)
                {
                    var cell = cells[c];
                    cell.ExtractionConfident = true;
                    cell.Modified = true;
                    if (interpolated)
                    {
                        cell.UserChanged = true;
                    }

                    // Empty cells are filled: checkbox columns get "0" and other columns get their
                    // default text; c + 1 skips the selector column.
                    if (cell.Text.Length == 0)
                    {
                        cell.Text = IsCheckBox(fieldTable, c + 1) ? "0" : GetDefaultText(fieldTable, c + 1);
                    }
                }
                if (interpolated)
                {
                    interpolatedRowIndices.Add(r);
                }
            }
            return interpolatedRowIndices;
        }

        public void LoadTableData(CscXDocTable cscTable, Document doc)
        {
            DeleteTable = false;
            CscXDocTableRows cscRows = cscTable.Rows;
            int rowCount = cscRows.Count;
            // Rebuilds from scratch when the cached row count differs from the table (for example
            // 5 cached rows against 6 in the table) or when the whole table is dirty. It then sets
            // DeleteTable and lists every cell, selector cells included, in ChangedCells.
            if (Rows.Count != rowCount || Dirty)
            {
                ChangedCells.Clear();
                ResetDirty();
                Rows.Clear();
                DeleteTable = true;
                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    //Cell data is also loaded inside the FieldTableDataRow constructor.
                    FieldTableDataRow row = new FieldTableDataRow(cscRows[rowIndex], rowIndex, doc, FieldDef);
                    Rows.Add(row);

                    foreach (FieldTableDataCell cell in row.Cells)
                    {
                        ChangedCells.Add(cell);
                    }
                }
            }
            else
            {
                // Otherwise only dirty rows and dirty cells are reloaded. ChangedCells is not
                // cleared on this path, so cells accumulate across calls, each added once, and
                // their dirty flags are cleared after loading.
                for (var i = 0; i < rowCount; i++)
                {
                    if (Rows[i].Dirty)
                    {
                        Rows[i].ResetDirty();
                        var cells = cscTable.Rows[i].Cells;
                        var cellCount = cells.Count;
                        for (int j = 0; j < cellCount; j++)
                        {
                            //rowCellData array includes the selector cell, so need to increment column by 1
                            FieldTableDataCell fieldTableRowCellData = Rows[i].Cells[j + 1];
                            if (fieldTableRowCellData.Dirty)
                            {
                                var cell = cells[j];
                                fieldTableRowCellData.LoadCellData(cell, doc);
                                fieldTableRowCellData.Row = i;
                                fieldTableRowCellData.Col = j + 1;
                                if (!ChangedCells.Contains(fieldTableRowCellData))
                                {
                                    ChangedCells.Add(fieldTableRowCellData);
                                }
                                fieldTableRowCellData.ResetDirty();
                            }
                        }
                    }
                }
            }
        }

        #region helper functions

        /// <summary>
        /// Linear search by column index; a column with no matching definition gives an empty
        /// string.
        /// </summary>
        private static string GetDefaultText(FieldTable fieldTable, int colIndex)
        {
            foreach (var colDef in fieldTable.ColumnDefs)
            {
                if (colDef.Index == colIndex)
                {
                    return colDef.DefaultData;
                }
            }
            return string.Empty;
        }

        private void SetRowCellDefaults(FieldTable fieldTable, int rowIndex)
        {
            for (int i = 0, n = _cscXdocTable.Rows[rowIndex].Cells.Count; i < n; i++)
            {
                _cscXdocTable.Rows[rowIndex].Cells[i].Text = GetDefaultText(fieldTable, i + 1);
            }
        }

        private void SetRowUserChanged(FieldTable fieldTable, int rowIndex)
        {
            for (int i = 0, n = _cscXdocTable.Rows[rowIndex].Cells.Count; i < n; i++)
            {
                _cscXdocTable.Rows[rowIndex].Cells[i].UserChanged = true;
            }
        }

        private static bool IsCheckBox(FieldTable fieldTable, int colIndex)
        {
            foreach (var colDef in fieldTable.ColumnDefs)
            {
                if (colDef.Index == colIndex && colDef.ColumnStyle == GridColumnStyle.Checkbox)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
