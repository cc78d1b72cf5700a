/*
 * Describes a table field and builds its column list from the project. The table model named by
 * the validation table gives the column order, visibility and default values. The validation table
 * gives each column's style, read-only flag and width. Column 0 is always an added selector
 * column, so model column i becomes entry i + 1; with three model columns, ColumnDefs holds four
 * entries indexed 0 to 3.
 */
using Galtarix.Cascade.Project;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class FieldTable : FieldDef
    {
        /// <summary>
        /// Kept only for PopulateMetaData; it has no DataMember, so it is not serialized.
        /// </summary>
        private readonly CscValidationTable _cscTable;

        [DataMember(Name = "columns")]
        public List<GridColumnDef> ColumnDefs { get; private set; }

        [DataMember(Name = "autofit")]
        public bool AutoFitColumns { get; private set; }
        
        public FieldTable(Project project, CscValidationTable cscTable, CscFieldDef cscFieldDef) 
            : base(cscTable, cscFieldDef)
        {
            _cscTable = cscTable;
            AutoFitColumns = cscTable.AutoFittingColumns;
            PopulateMetaData(project);
        }

        private void PopulateMetaData(Project project)
        {
            ColumnDefs = new List<GridColumnDef>();
            CscTableModel tableModel = project.GetTableModelByName(_cscTable.TableModelName);

            // Selector column with index 0, selector style and width -1; FieldTableData and
            // FieldTableDataRow rely on this offset when they add 1 to cell positions.
            ColumnDefs.Add(new GridColumnDef(0, "0", "numberer", "0", "0", false, GridColumnStyle.Selector, false, false, string.Empty, -1));
              
            for (int i = 0, n = tableModel.ModelColumns.Count; i < n; ++i)
            {
                // Each model column is matched to its validation column and to its global display
                // name through the same global column ID.
                int globalColumnID = (int)tableModel.ModelColumns[i].GlobalColumnID;

                CscValidationTableColumn cscCol = _cscTable.ValidationTableColumns.get_ItemByID(globalColumnID);

                bool hiddenColumn = false;
                string defaultText = tableModel.ModelColumns[i].DefaultValue;
                if (!tableModel.ModelColumns[i].Visible) // Need to set to hidden column, if the column is not visible in model columns
                {
                    hiddenColumn = true;
                }
                
                string columnName = project.CscProject.GlobalColumns.get_ItemByID(globalColumnID).DisplayName;
                // With auto-fitting on, the stored width is replaced by -1 for every column.
                int columnWidth = _cscTable.AutoFittingColumns ? -1 : cscCol.ColumnWidth;
                ColumnDefs.Add(CreateGridColumnDef(project, i, cscCol, columnName, hiddenColumn, defaultText, columnWidth));
            }

        }

        /// <summary>
        /// The column ID string is passed in two argument positions. Standard and checkbox columns
        /// get a plain GridColumnDef, and combo box columns get a GridColumnComboBoxDef built with
        /// the column's combo settings. Any other style returns null, which PopulateMetaData adds
        /// to ColumnDefs as it is.
        /// </summary>
        private static GridColumnDef CreateGridColumnDef(Project project, int colIndex, CscValidationTableColumn cscCol, string columnName, bool hiddenColumn, string defaultText, int columnWidth)
        {
            GridColumnStyle columnStyle = GridColumnDef.ConvertFromCscColStyle(cscCol.ColumnStyle);

            switch (columnStyle)
            {
                case GridColumnStyle.Combobox:
                case GridColumnStyle.Standard:
                case GridColumnStyle.Checkbox:
                    {
                        switch (columnStyle)
                        {
                            case GridColumnStyle.Standard:
                            case GridColumnStyle.Checkbox:
                                return new GridColumnDef(colIndex + 1, cscCol.ColumnID.ToString(CultureInfo.InvariantCulture), columnName, columnName, cscCol.ColumnID.ToString(CultureInfo.InvariantCulture), false, columnStyle, cscCol.ReadOnly, hiddenColumn, defaultText, columnWidth);
                            case GridColumnStyle.Combobox:
                                return new GridColumnComboBoxDef(project, cscCol.ComboSettings, colIndex + 1, cscCol.ColumnID.ToString(CultureInfo.InvariantCulture), columnName, columnName, cscCol.ColumnID.ToString(CultureInfo.InvariantCulture), false, columnStyle, cscCol.ReadOnly, hiddenColumn, defaultText, columnWidth);
                        }
                        break;
                    }
            }
            return null;
        }
    }
}
