/*
 * Holds the loaded value and validation state of one table cell, copied from an XDoc table cell.
 * It also keeps the cell's grid position and a dirty flag that FieldTableData uses to decide which
 * cells to reload. Column positions sit one to the right of the XDoc column because of the
 * selector column.
 */
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Services;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class FieldTableDataCell : FieldDataBase, IComparable<FieldTableDataCell>
    {
        #region Properties

        [DataMember(Name = "row")]
        public int Row { get; set; }

        [DataMember(Name = "col")]
        public int Col { get; set; }

        public GridColumnStyle FieldStyle { get; set; }

        public bool Dirty { get; private set; }

        #endregion

        #region Implementation

        /// <summary>
        /// Row, Col and page index start at -1 until data is loaded; the selector cell never loads
        /// data, so it keeps this page index.
        /// </summary>
        public FieldTableDataCell()
        {
            _pageIndex = -1;
            Row = -1;
            Col = -1;
            ResetDirty();
        }

        public FieldTableDataCell(CscXDocTableCell cscCell, Document doc, GridColumnStyle colStyle)
            : this()
        {
            FieldStyle = colStyle;
            LoadCellData(cscCell, doc);
        }

        public FieldTableDataCell(CscXDocTableCell cscCell, Document doc)
            : this(cscCell, doc, GridColumnStyle.Standard)
        {
        }

        public void SetDirty()
        {
            Dirty = true;
        }

        public void ResetDirty()
        {
            Dirty = false;
        }

        internal void LoadCellData(CscXDocTableCell cscCell, Document doc)
        {
            var textBuilder = new StringBuilder(cscCell.Text);
            // Combo box cells get the combo separator and "0" appended, and both Value and
            // EncodedValue are built from that extended text.
            if (FieldStyle == GridColumnStyle.Combobox)
            {
                textBuilder.Append(ComboBoxSettings.COMBOBOX_VALUE_SEP).Append("0");
            }
            Value = textBuilder.ToString();
            EncodedValue = Utils.EncodeValue(textBuilder.ToString());
            Valid = cscCell.Valid;
            ErrorDescription = cscCell.ErrorDescription;
            EncodedErrorDescription = Utils.EncodeValue(ErrorDescription);
            ForcedValid = cscCell.ForcedValid;
            ForcedValidDescription = cscCell.ForcedValidDescription;
            PageIndex = cscCell.PageIndex;
            // Row comes from the XDoc cell itself, not from the row index the caller holds.
            Row = cscCell.RowIndex;
            Col = cscCell.ColumnIndex + 1; //Note: the offset is needed due to the selector column
            ResolutionConversionUtils.LoadFromXDocTableCell(doc, this, cscCell);
        }

        /// <summary>
        /// Orders by row, then by column: (2,1) comes before (2,3), which comes before (3,0).
        /// </summary>
        public int CompareTo(FieldTableDataCell other)
        {
            if (other.Row == Row)
            {
                return Col.CompareTo(other.Col);
            }
            return Row.CompareTo(other.Row);
        }

        #endregion
    }
}
