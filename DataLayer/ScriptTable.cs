/*
 * Table entry keyed by its field name that holds the selected row indexes in memory;
 * SelectedRowIndexes has no DataMember, so it is not serialized, and SetToDefault empties it.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class ScriptTable : ScriptBaseComponent
    {
        public int[] SelectedRowIndexes { get; set; }

        public ScriptTable(CscValidationTable cscTable)
            : base(cscTable.FieldName, cscTable.FieldName)
        {
            SetToDefault();
        }

        public void SetToDefault()
        {
            SelectedRowIndexes = new int[0];
        }

        public bool IsRowSelected(int rowIndex)
        {
            // Linear scan: with a selection of {2, 5}, row 5 returns true and row 3 returns false.
            for (var i = 0; i < SelectedRowIndexes.Length; i++)
            {
                if (SelectedRowIndexes[i] == rowIndex)
                    return true;
            }
            return false;
        }
    }
}
