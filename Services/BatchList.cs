/*
 * Turns batch rows into the grid payload the user interface reads. The base class takes the rows,
 * then the constructor builds column headings and matching row definitions in step: four fixed
 * ones, then one per extra data entry. Headings are serialized as "columns" and the row
 * definitions go into MetaData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{

    [DataContractAttribute]
    public class BatchList : GridDataSet<BatchToken>
    {


        /// <summary>
        /// This property is private but still serialized, because data contract serialization
        /// includes DataMember members whatever their access.
        /// </summary>
        [DataMember(Name = "columns")]
        GridColumn[] Columns { get; set; }

        /// <summary>
        /// The constructor for a batch list essentially converts the row data set into the form expected by the user interface.
        /// </summary>
        public BatchList(BatchToken[] batches, Dictionary<String, String> extraData) 
            : base(batches)
        {
            populateMetaData(extraData);
        }

        private void populateMetaData(Dictionary<String, String> extraData)
        {

            List<GridColumn> columns = new List<GridColumn>();
            List<GridRowDef> rows = new List<GridRowDef>();

            columns.Add(new GridColumn("name", Resources.Resource.ColumnHeading_Name, "name"));
            rows.Add(new GridRowDef("name", "name", GridColumnType.AUTO, GridColumnSortType.NONE));

            columns.Add(new GridColumn("batchType", Resources.Resource.ColumnHeading_BatchType, "batchType"));
            rows.Add(new GridRowDef("batchType", "batchType", GridColumnType.AUTO, GridColumnSortType.NONE));

            columns.Add(new GridColumn("status", Resources.Resource.ColumnHeading_Status, "status"));
            rows.Add(new GridRowDef("status", "status", GridColumnType.AUTO, GridColumnSortType.NONE));

            columns.Add(new GridColumn("ID", Resources.Resource.ColumnHeading_ID, "ID"));
            rows.Add(new GridRowDef("ID", "ID", GridColumnType.AUTO, GridColumnSortType.NONE));

            // When extraData is null, only the four fixed columns are built.
            if (extraData != null)
            {
                int argIndex = 0;
                foreach (String id in extraData.Keys)
                {
                    // For extraData {"owner": "Owner"}, this adds column "0" headed "Owner" and
                    // keyed "owner". Its row definition reads "extradata[0].Value", so the
                    // position, not the key, selects the value.
                    columns.Add(new GridColumn(argIndex.ToString(), extraData[id], id));
                    rows.Add(new GridRowDef(id, String.Format("extradata[{0}].Value", argIndex), GridColumnType.AUTO, GridColumnSortType.NONE));
                    argIndex++;
                }
            }

            MetaData = new GridMetaData(rows.ToArray());
            Columns = columns.ToArray();

        }

    }

}
