/*
 * Runs the database lookups behind a document class's layout buttons and applies the rows the user
 * picks back to the document. GetDbSearchResult resolves the button and loads the document. It
 * then dispatches on the button's search mode and data source type to an alternatives, fuzzy,
 * associative or SQL search. The resulting ResultTable is stored on the button and turned into at
 * most 1000 DbRowResult rows plus column metadata for the client grid. PopulateDbSearchResult
 * later reads that stored table, so a search on a button must come before a populate on it.
 */
using System;
using System.Collections.Generic;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.Services;
using Galtarix.Mailroom.Common.DbLookup;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;
using CscXDocField = Galtarix.Cascade.XDoc.CscXDocField;

namespace Galtarix.GALNEREL.DataLayer
{
    public class DbLookup
    {
        /// <summary>
        /// Upper bound on rows sent to the client; GenerateSearchResult truncates larger tables to
        /// this count and reports limitReached.
        /// </summary>
        const int MAX_NUMBER_OF_DB_SEARCH_RESULTS = 1000;

        /// <summary>
        /// Applies the rows the user picked from the last search on dbButtonName to the document.
        /// Indexes refer to rows of button.DbSearchResultTable as stored by
        /// GetDbLookupSearchResults, so they are only meaningful against the table of the most
        /// recent search on this button.
        /// </summary>
        public static ValidationDataContainer PopulateDbSearchResult(BackendLoginToken loginToken, Batch batch, string docId, string className, List<FieldData> changedFields, string dbButtonName, List<int> indexes)
        {
            var document = batch.FindDocument(docId);
            var docClass = batch.Project.GetClassByName(className);
            var folder = document.ParentFolder;

            // Client-side field edits are synchronized into the batch before the selected rows are
            // written. The xdoc update and the script below then work on current values, and the
            // modifications computed afterwards include all of them.
            batch.SynchronizeData(loginToken, folder, document, docClass, changedFields);
            batch.ScriptLayoutChangeTracker.TrackLayoutChanges(docId);

            Button button = docClass.Layout.FindButtonByname(dbButtonName);
            if (button == null)
            {
                throw new ApplicationException(string.Format(Properties.Resources.Error_Message_WrongButton, dbButtonName));
            }
            // Update Xdoc with new DB Plugin Values
            button.DbSearchResultTable.GetResultTableFromRowIndexes(indexes).UpdateXDocument(document.XDoc, button.DbLookupSettings); // Update xdoc only with selected rows

            // Run script
            docClass.ScriptFireButtonDialogClosed(document.XDoc as Galtarix.Cascade.Project.CscXDocument, dbButtonName);

            // What are the modifications?
            var modifications = batch.GetModifications(loginToken, folder, document, true);

            // The document and folder notifications get the same modifications object that is
            // returned to the caller.
            BackendNotifier.DocumentChanged(loginToken, batch, document, false, modifications);
            BackendNotifier.FolderChanged(loginToken, batch, folder, false, modifications);
            return modifications;
        }

        /// <summary>
        /// Runs the search for a button and returns the grid data for the client. queryItems is
        /// used in per-column mode and queryRequest in all-columns mode. isImmediateSearch makes
        /// the search take its values from the document instead of from either.
        /// </summary>
        public static GridDataSet<DbRowResult> GetDbSearchResult(BackendLoginToken loginToken, Batch batch, string docId, string className, string dbButtonName, List<DataMapItem> queryItems, string queryRequest, bool isImmediateSearch)
        {
            var button = batch.Project.GetClassByName(className).Layout.FindButtonByname(dbButtonName);
            if (button == null)
            {
                throw new DataException(439, String.Format(Properties.Resources.Error_Message_WrongButton, dbButtonName));
            }

            GridDataSet<DbRowResult> dataSet;
            try
            {
                Document doc = batch.FindAndLoadDocument(docId);
                dataSet = GetDbLookupSearchResults(batch.Project, className, button, doc.XDoc, queryItems, queryRequest, isImmediateSearch);
            }
            catch (Exception)
            {
                // On any failure the button is left holding an empty table rather than null or the
                // previous search's rows, so a later PopulateDbSearchResult cannot pick rows from
                // stale results. The original exception is then rethrown unchanged.
                button.DbSearchResultTable = new ResultTable();
                throw;
            }
            return dataSet;
        }

        /// <summary>
        /// Dispatches on search mode, then on data source type. In all-columns mode a DbLookupNone
        /// source, or any type not in the switch, yields an empty table. In per-column mode only
        /// the SQL source runs a query. If the mode is neither, the empty table created at the
        /// start is used.
        /// </summary>
        static GridDataSet<DbRowResult> GetDbLookupSearchResults(Project project, string className, Button button, CscXDocument xDocument,
                                                                                List<DataMapItem> queryItems, string queryRequest, bool isImmediateSearch)
        {
            var resultTable = new ResultTable();
            // Cleared before searching; it stays null until the new table is assigned after the
            // search, or GetDbSearchResult replaces it with an empty table if the search throws.
            button.DbSearchResultTable = null;
            string searchedInAllColumns = null;
            var searchedInAllColumnsRel = new Dictionary<string, string>();
            if (button.DbLookupSearchMode == DbLookupSearchMode.SearchAllColumns)
            {
                // Decode (I.e. remove the quotes + space) from get url.
                queryRequest = Utils.DecodeValue(queryRequest).Trim();

                switch (button.DataType)
                {
                    case DbLookupDataSourceType.DbLookupNone:
                        resultTable = new ResultTable();
                        break;
                    case DbLookupDataSourceType.DbLookupAlternatives:
                        // Alternatives come from the document's own locator, so they are only
                        // accepted when the document was extracted with the requested class.
                        if (!xDocument.ExtractionClass.Equals(className))
                        {
                            throw new ApplicationException(Properties.Resources.Error_Message_WrongDocClass);
                        }

                        resultTable = SearchAlternativesDb(xDocument, button);
                        break;
                    case DbLookupDataSourceType.DbLookupFuzzy:
                        resultTable = SearchFuzzyDb(project, button, queryRequest, xDocument, isImmediateSearch);
                        // Read from the settings after the search has run; for a manual search,
                        // SearchFuzzyDb stored queryRequest there.
                        searchedInAllColumns = ((SettingsFuzzy)button.DbLookupSettings).ImmediateSearchValueSearchedInAllColumns;
                        break;
                    case DbLookupDataSourceType.DbLookupSql:
                        resultTable = SearchOneValueInAllColumnsSqlDb(project, button, queryRequest, xDocument, isImmediateSearch);
                        searchedInAllColumns = ((SettingsDbLookup) button.DbLookupSettings).ImmediateSearchValueSearchedInAllColumns;
                        break;
                    case DbLookupDataSourceType.DbLookupAssociativeSearch:
                        resultTable = SearchAssociativeDb(project, button, queryRequest, xDocument, isImmediateSearch);
                        searchedInAllColumns = ((SettingsAssociativeSearch)button.DbLookupSettings).ImmediateSearchValueSearchedInAllColumns;
                        break;
                }
            }
            if (button.DbLookupSearchMode == DbLookupSearchMode.SearchPerColumn)
            {
                resultTable = button.DataType == DbLookupDataSourceType.DbLookupSql
                                  ? SearchPerColumnSqlDb(project, button, queryItems, xDocument, isImmediateSearch)
                                  : new ResultTable();
                // In per-column mode the settings' per-column value map is passed back to the
                // client as ImmediateSearchValues.
                searchedInAllColumnsRel = ((SettingsRelational)button.DbLookupSettings).ImmediateSearchValues;
            }

            button.DbSearchResultTable = resultTable;

            bool limitReached;
            // Both the truncation and the column-type refresh read the table just stored on the
            // button, so the assignment above must come first.
            var searchResult = GenerateSearchResult(button, out limitReached);
            UpdateRowDefinationWithDataType(button);
            // LimitedRecords tells the client the list was cut at MAX_NUMBER_OF_DB_SEARCH_RESULTS
            // rows.
            return new GridDataSet<DbRowResult>(searchResult.ToArray(), new GridMetaData(button.RowsDef.ToArray())) { LimitedRecords = limitReached, ImmediateSearchHit = resultTable.IsValidImmediateSearchHit, ImmediateSearchValueSearchedInAllColumns = searchedInAllColumns, ImmediateSearchValues = searchedInAllColumnsRel };
        }

        /// <summary>
        /// Here we have problem. Column definations are bases on database columns from Configuration Wizard. Client side plugin is based on what type of columns required for sorting
        /// We are applying static type map "GetColumnType". If someone add more column type. It will cause issue. Also we have added columns manually for Fuzzy and Associative plugin.
        /// </summary>
        /// <param name="button"></param>
        static void UpdateRowDefinationWithDataType(Button button)
        {
            int additionalColumns = 0; // Fuzzy, Associative and Alternates have one additional columns added to the start to handle the "confidence" value
            var resultTable = button.DbSearchResultTable;
            if (button.DataType == DbLookupDataSourceType.DbLookupFuzzy || button.DataType == DbLookupDataSourceType.DbLookupAssociativeSearch || button.DataType == DbLookupDataSourceType.DbLookupAlternatives)
                additionalColumns = 1;
            // RowsDef is indexed in step with ColumnsDef, and each ColumnsDef ID is parsed as a
            // column index into the result table. An ID at or beyond ColumnCount leaves that row
            // definition's type unchanged: with three result columns, an ID of "4" is skipped. For
            // the confidence types, index 0 is not touched.
            for (int i = additionalColumns; i < button.ColumnsDef.Count; i++)
            {
                int colID = int.Parse(button.ColumnsDef[i].ID);
                if (colID < resultTable.ColumnCount)
                {
                    string type, sortType;
                    GetColumnType(resultTable.GetColumn(colID).Type, out type, out sortType);
                    button.RowsDef[i].Type = type;
                    button.RowsDef[i].SortType = sortType;
                }
            }
        }

        /// <summary>
        /// Maps a result column type to a grid type and sort type. Number sorts as a float and
        /// Boolean as an uppercase string. Every other type falls back to a string with uppercase
        /// text sorting.
        /// </summary>
        static void GetColumnType(ColumnType columnType, out string type, out string sortType)
        {
            switch (columnType)
            {
                case ColumnType.Number:
                    type = GridColumnType.FLOAT;
                    sortType = GridColumnSortType.AS_FLOAT;
                    break;
                case ColumnType.Boolean:
                    type = GridColumnType.BOOLEAN;
                    sortType = GridColumnSortType.AS_UC_STRING;
                    break;
                default:
                    type = GridColumnType.STRING;
                    sortType = GridColumnSortType.AS_UC_TEXT;
                    break;
            }
        }

        /// <summary>
        /// Builds the table from the alternatives of the document's locator named by DataSource; no
        /// database is queried. Any failure looking up the locator is rethrown as the alternatives
        /// error, with the original as inner exception.
        /// </summary>
        static ResultTable SearchAlternativesDb(CscXDocument xDocument, Button button)
        {
            CscXDocField locator;
            try
            {
                locator = xDocument.Locators.ItemByName[button.DataSource];
            }
            catch (Exception ex)
            {
                throw new ApplicationException(Properties.Resources.Error_Message_DBAlternatives, ex);
            }

            ResultTable resultTable = new ResultTable();
            resultTable.InitFromLocatorAlternatives(locator);

            return resultTable;
        }

        /// <summary>
        /// Fuzzy search against the database named by the button's DataSource. It requires the
        /// database to resolve and at least one column definition. A null query result becomes an
        /// empty table instead of null.
        /// </summary>
        static ResultTable SearchFuzzyDb(Project project, Button button, string queryRequest, CscXDocument cscDocument, bool isImmediateSearch)
        {
            SettingsFuzzy settings;
            button.DbSearchResultTable = null;

            CscDatabase db = Button.GetDatabase(project.CscProject, button.DataSource);
            if (db == null)
            {
                throw new ApplicationException(Properties.Resources.Error_Message_DBFuzzyEmptyDB);
            }
            if (button.ColumnsDef.Count == 0)
            {
                throw new ApplicationException(Properties.Resources.Error_Message_DBFuzzyNofields);
            }

            settings = (SettingsFuzzy)button.DbLookupSettings;

            // Immediate searches take their search values from the document. Otherwise the user's
            // text is written onto the settings object held by the button, where it stays after
            // this call.
            if (isImmediateSearch)
            {
                settings.InitSearchValues(cscDocument);
            }
            else
            {
                settings.ImmediateSearchValueSearchedInAllColumns = queryRequest;
            }

            IQueryResults queryResults = new DbLookupFuzzy().ExecuteSingleQuery(db, settings);

            if (queryResults != null)
                return queryResults.GetResultTable(settings);
            else
                return new ResultTable();

        }

        /// <summary>
        /// Resolves a project database by name and checks it is usable by counting the fields of
        /// its SQL table. Any failure resolving the name gives the wrong-source error.
        /// SearchPerColumnSqlDb calls this, while the other searches call Button.GetDatabase.
        /// </summary>
        static CscDatabase GetDatabase(Project project, string databaseName)
        {
            CscSQLDataTable sqlTable;
            CscDatabase returnVal;
            try
            {
                sqlTable = project.CscProject.Databases.ItemByName[databaseName].SQLTable;
                returnVal = project.CscProject.Databases.ItemByName[databaseName];
            }
            catch (Exception)
            {
                throw new ApplicationException(Properties.Resources.Error_Message_DBSQLWrongSource);
            }

            // If FieldCount throws, fieldCount stays 0. An unreachable database and a table with no
            // fields both end in the no-connection error.
            int fieldCount = 0;
            try
            {
                fieldCount = sqlTable.FieldCount();
            }
            catch (Exception)
            {

            }

            if (fieldCount == 0)
            {
                throw new ApplicationException(Properties.Resources.Error_Message_DBNoConnection);
            }
            return returnVal;
        }

        /// <summary>
        /// All-columns SQL search. It follows the same flow as the fuzzy search but uses relational
        /// settings and ExecuteSearchSqlDb, without the null-database and empty-column checks.
        /// </summary>
        static ResultTable SearchOneValueInAllColumnsSqlDb(Project project, Button button, string queryRequest, CscXDocument cscDocument,bool isImmediateSearch)
        {
            button.DbSearchResultTable = null;

            CscDatabase cscDatabase = Button.GetDatabase(project.CscProject, button.DataSource);
            SettingsRelational settings = (SettingsRelational)button.DbLookupSettings;

            if (isImmediateSearch)
            {
                settings.InitSearchValues(cscDocument);
            }
            else
            {
                settings.ImmediateSearchValueSearchedInAllColumns = queryRequest;
            }

            return ExecuteSearchSqlDb(cscDatabase, settings);
        }

        /// <summary>
        /// Converts button.DbSearchResultTable into client rows. Example: a fuzzy table of 2500
        /// rows yields 1000 records with RecordId 0 to 999 and limitReached true. Each record first
        /// gets a confidence cell, so a Confidence of 0.875 becomes "87.50 %" with the current
        /// culture's decimal separator. One cell per remaining column definition follows.
        /// </summary>
        static List<DbRowResult> GenerateSearchResult(Button button, out bool limitReached)
        {
            limitReached = false;

            var resultTable = button.DbSearchResultTable;

            var searchResult = new List<DbRowResult>();
            var rowCount = resultTable.RowCount;

            if (rowCount > MAX_NUMBER_OF_DB_SEARCH_RESULTS) // taking only first 1000, in order to prevent sending big quantities of data over servlet to client
            {
                rowCount = MAX_NUMBER_OF_DB_SEARCH_RESULTS;
                limitReached = true;
            }

            for (int i = 0; i < rowCount; i++)
            {
                var result = new DbRowResult()
                {
                    RecordId = i
                };
                searchResult.Add(result);

                int firstIndex = 0;

                var row = resultTable.GetRow(i); // get the row
                if (button.DataType == DbLookupDataSourceType.DbLookupFuzzy || button.DataType == DbLookupDataSourceType.DbLookupAssociativeSearch || button.DataType == DbLookupDataSourceType.DbLookupAlternatives)
                {
                    result.Cells.Add(new DbResultCell() { CellText = (row.Confidence * 100).ToString("0.00") + " %" });
                    firstIndex = 1;
                }

                // Starting at 1 for the confidence types skips ColumnsDef[0], the confidence
                // column, whose ID is never parsed. Cell order follows ColumnsDef, not the table's
                // column order.
                for (int j = firstIndex; j < button.ColumnsDef.Count; j++)
                {
                    int colID = int.Parse(button.ColumnsDef[j].ID);
                    var cell = row.Cells[colID];
                    result.Cells.Add(new DbResultCell() { CellText = cell.Text, SearchHit = cell.SearchHit });
                }
            }
            return searchResult;
        }


        /// <summary>
        /// Associative search, with the same checks and settings handling as SearchFuzzyDb but
        /// DbLookupAssociativeSearch as the executor. A null query result becomes an empty table.
        /// </summary>
        static ResultTable SearchAssociativeDb(Project project, Button button, string queryRequest, CscXDocument cscDocument, bool isImmediateSearch)
        {
            SettingsAssociativeSearch settings;

            CscDatabase db = Button.GetDatabase(project.CscProject, button.DataSource);
            if (db == null)
            {
                throw new ApplicationException(Properties.Resources.Error_Message_DBFuzzyEmptyDB);
            }
            if (button.ColumnsDef.Count == 0)
            {
                throw new ApplicationException(Properties.Resources.Error_Message_DBFuzzyNofields);
            }

            settings = (SettingsAssociativeSearch)button.DbLookupSettings;

            if (isImmediateSearch)
            {
                settings.InitSearchValues(cscDocument);
            }
            else
            {
                settings.ImmediateSearchValueSearchedInAllColumns = queryRequest;
            }

            IQueryResults queryResults = new DbLookupAssociativeSearch().ExecuteSingleQuery(db, settings);

            if (queryResults != null)
                return queryResults.GetResultTable(settings);
            else
                return new ResultTable();
        }

        /// <summary>
        /// Per-column SQL search. For a manual search it builds a column-name-to-value map from the
        /// values the client sent, keeping only values that are non-blank after trimming. Example:
        /// items Name=" Smith " and City="" give {Name: "Smith"}, so only Name becomes a criterion.
        /// </summary>
        static ResultTable SearchPerColumnSqlDb(Project project, Button button, List<DataMapItem> queryItems, CscXDocument cscDocument,bool isImmediateSearch)
        {
            CscDatabase cscDatabase = GetDatabase(project, button.DataSource);
            SettingsRelational settings = (SettingsRelational)button.DbLookupSettings;
            if (isImmediateSearch)
            {
                settings.InitSearchValues(cscDocument);
            }
            else
            {
                var searchRequest = new Dictionary<string, string>();
                foreach (GridColumnDef column in button.ColumnsDef)
                {
                    var columnID = int.Parse(column.ID);
                    // The column ID indexes the database column names held in the settings; that
                    // name is the key matched against queryItems.
                    var columnName = settings.DbColumnInfo.Name[columnID];
                    string value = GetFieldValue(queryItems, columnName).Trim();
                    if (value.Length > 0)
                    {
                        // Dictionary.Add throws on a duplicate key, so two column definitions
                        // resolving to the same database column name, both with values, end in an
                        // exception here.
                        searchRequest.Add(columnName, value);
                    }
                    settings.ImmediateSearchValues = searchRequest;
                }
            }
            return ExecuteSearchSqlDb(cscDatabase, settings);
        }

        /// <summary>
        /// Runs a relational query. The QueryError handler throws, so an error reported through
        /// that event surfaces as an ApplicationException carrying the message. The caption is
        /// discarded.
        /// </summary>
        static ResultTable ExecuteSearchSqlDb(CscDatabase cscDatabase, SettingsRelational settings)
        {
            DbLookupRelational queryExecutor = new DbLookupRelational();

            queryExecutor.QueryError += (errormessage, caption) =>
            {
                throw new ApplicationException(errormessage);
            };
            return queryExecutor.ExecuteSingleQuery(cscDatabase, settings);

        }

        /// <summary>
        /// Returns the FieldValue of the first item whose ColumnName equals columnName exactly,
        /// using a case-sensitive ordinal comparison. If no item matches, it returns an empty
        /// string.
        /// </summary>
        static string GetFieldValue(List<DataMapItem> queryItems, string columnName)
        {
            string fieldValue = string.Empty;
            foreach (var mapItem in queryItems)
            {
                if (mapItem.ColumnName.Equals(columnName))
                {
                    fieldValue = mapItem.FieldValue;
                    break;
                }
            }
            return fieldValue;
        }
    }

    /// <summary>
    /// One grid cell, serialized as cellText and searchHit. SearchHit defaults to false for cells
    /// that never set it, such as the confidence cell.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class DbResultCell
    {
        [System.Runtime.Serialization.DataMember(Name = "cellText")]
        public string CellText { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "searchHit")]
        public bool SearchHit { get; set; }

        public DbResultCell()
        {
            SearchHit = false;
        }
    }

    /// <summary>
    /// One grid row, serialized as cells and recordID. RecordId is -1 until GenerateSearchResult
    /// sets it to the row's index in the button's result table.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class DbRowResult
    {
        [System.Runtime.Serialization.DataMember(Name = "cells")]
        public List<DbResultCell> Cells { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "recordID")]
        public int RecordId { get; set; }

        public DbRowResult()
        {
            // Cells starts as an empty list so GenerateSearchResult can add to it directly.
            Cells = new List<DbResultCell>();
            RecordId = -1;
        }
    }
}
