namespace Galtarix.GALNEREL.DataLayer
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Galtarix.Cascade.Project;
    using Galtarix.GALNEREL.DataLayer.Properties;
    using Galtarix.Mailroom.Common.DataLayer;
    using Galtarix.Mailroom.Common.DbLookup;

    /// <summary>
    /// DbLookup button - An extra validation button that allows searching and retrieving values from databases
    /// </summary>
    [DataContract]
    public class Button : IComponent, IComparable<Button>
    {
        /// <summary>
        /// The default settings of the dbLookup button
        /// </summary>
        protected internal SettingsBase DbLookupSettings;

        /// <summary>
        /// Gets or sets the name of the button
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the text for the button
        /// </summary>
        [DataMember(Name = "text")]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the left position of the button
        /// </summary>
        [DataMember(Name = "left")]
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the top position of the button
        /// </summary>
        [DataMember(Name = "top")]
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the height of the button
        /// </summary>
        [DataMember(Name = "height")]
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the width of the button
        /// </summary>
        [DataMember(Name = "width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets the anchoring applied to the button
        /// </summary>
        [DataMember(Name = "anchor")]
        public AnchorStyles Anchor { get; private set; }

        /// <summary>
        /// Gets or sets the tab index of the button
        /// </summary>
        [DataMember(Name = "tab")]
        public int TabIndex { get; set; }

        /// <summary>
        /// Gets or sets the data type which is used in the button. The available types are:
        /// <list type="bullet">
        /// <item><description><b>DB_LOOKUP_ALTERNATIVES</b> - Performs a locator lookup using alternatives functions</description></item>
        ///  <item><description><b>DB_LOOKUP_RELATIONAL</b> - Performs a lookup using a database</description></item>
        ///  <item><description><b>DB_LOOKUP_RELATIONAL_FUZZY</b> - Performs a fuzzy lookup using a database</description></item>
        ///  <item><description><b>DB_LOOKUP_ASSOCIATIVE_SEARCH</b> - Performs a lookup through an associative search database</description></item>
        /// </list>
        /// </summary>
        [DataMember(Name = "datatype")]
        public DbLookupDataSourceType DataType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dataType is folder
        /// </summary>
        [DataMember(Name = "isFolder")]
        public bool IsFolder { get; set; }

        /// <summary>
        /// Gets or sets the title of the dialog
        /// </summary>
        [DataMember(Name = "dlgtitle")]
        public string DialogTitle { get; set; }

        /// <summary>
        /// Gets or sets the title of the lookup results
        /// </summary>
        [DataMember(Name = "restitle")]
        public string ResultTitle { get; set; }

        /// <summary>
        /// Gets the maximum number of return values allowed in this search
        /// </summary>
        public int ResultMax
        {
            // Settings are matched by exact runtime type, so a subclass of
            // SettingsLocatorAlternatives or SettingsBase falls through to the cast below; every
            // other settings object must be a SettingsDbLookup or the cast throws.
            get
            {
                if (this.DbLookupSettings.GetType() == typeof(SettingsLocatorAlternatives))
                {
                    return -1; // no max results for locator alternatives
                }

                if (this.DbLookupSettings.GetType() == typeof(SettingsBase))
                {
                    return -1; // no max results for base settings
                }

                // Reached for fuzzy, associative, relational and the plain SettingsDbLookup used
                // when the database could not be resolved.
                return ((SettingsDbLookup)this.DbLookupSettings).MaxResults;
            }
        }

        /// <summary>
        /// Gets or sets the button search mode
        /// </summary>
        [DataMember(Name = "dbsrchmode")]
        public DbLookupSearchMode DbLookupSearchMode
        {
            // Any mode other than use-all-columns, including per-column string length, is reported
            // as per-column search.
            get
            {
                if (this.DbLookupSettings.SearchMode != CscValidationButtonSearchMode.bsmUseAllColumns)
                {
                    return DbLookupSearchMode.SearchPerColumn;
                }

                return DbLookupSearchMode.SearchAllColumns;
            }

            set
            {
                // The setter tolerates missing settings, but the getter above reads
                // DbLookupSettings without a null check.
                if (this.DbLookupSettings == null)
                {
                    return;
                }

                // Only two modes round-trip, so a project mode other than use-all-columns or
                // per-column string length is replaced when this setter runs.
                this.DbLookupSettings.SearchMode = value == DbLookupSearchMode.SearchAllColumns ? CscValidationButtonSearchMode.bsmUseAllColumns : CscValidationButtonSearchMode.bsmUsePerColumnStringLen;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow search while the user is typing or after the user clicks the search button
        /// </summary>
        [DataMember(Name = "immsearch")]
        public bool ImmediateSearch { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the minimum length of the characters needed in the search query to allow search.
        /// This value is relevant only when ImmediateSearch == true.
        /// Valid value between 0 (search allowed always) and 2.
        /// </summary>
        [DataMember(Name = "minsearch")]
        public int MinQuerySizeToAllowSearch { get; set; }

        /// <summary>
        /// Gets or sets the zero-based index of the column on which to start searching. 
        /// Relevant only if DbLookupSearchMode property is SearchPerColumn.
        /// -1 for no initial column search found.
        /// </summary>
        [DataMember(Name = "initcolumn")]
        public int InitColumnIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the data source that defines which database or locator is associated with this button
        /// </summary>
        [DataMember(Name = "datasource")]
        public string DataSource { get; set; }

        /// <summary>
        /// Gets or sets the data map items to map for each column value in databse the corresponding field value 
        /// Examples: colName = "CustomerID", "mapToField = "CustomerNum", initValue = "123456"
        /// </summary>
        [DataMember(Name = "datamap")]
        public List<DataMapItem> DataMap { get; set; }

        /// <summary>
        /// Gets or sets the columns definition of the button
        /// </summary>
        [DataMember(Name = "columns")]
        public List<GridColumnDef> ColumnsDef { get; set; }

        /// <summary>
        /// Gets or sets the rows definition of the button
        /// </summary>
        public List<GridRowDef> RowsDef { get; set; }

        /// <summary>
        /// Gets or sets the last overall dbLookup search results
        /// </summary>
        public ResultTable DbSearchResultTable { get; set; }

        /// <summary>
        /// Gets or sets the name of the column on which the initial search in all columns is done.
        /// Relevant only if the DbLookupSearchMode property is SearchAllColumns
        /// </summary>
        [DataMember(Name = "initcolallsrch")]
        public string InitialColumnForAllSearchCoulmn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow multiple selection
        /// </summary>
        [DataMember(Name = "multiselect")]
        public bool AllowMultiSelect { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class
        /// </summary>
        /// <param name="cscProject">The CScProject from the configuration file</param>
        /// <param name="cscClass">The CscClass from the configuration file</param>
        /// <param name="cscButton">The DbLookup button definition of the configuration file</param>
        public Button(CscProject cscProject, CscClass cscClass, CscValidationButton cscButton)
        {
            // Order matters: DataType and DataSource must be set before UpdateTitles, and the base
            // settings are created before the early return so that ResultMax and
            // DbLookupSearchMode always have settings to read.
            this.Name = cscButton.Name;
            this.Text = Utils.DecodeText(cscButton.Text);
            this.Left = cscButton.Left;
            this.Top = cscButton.Top;
            this.Height = cscButton.Height;
            this.Width = cscButton.Width;
            this.Anchor = (AnchorStyles)cscButton.Anchoring;
            this.TabIndex = cscButton.TabIndex;
            this.DataType = this.mapCscDBLookupConnectionTypeToDataSourceType(cscButton.ConnType);
            this.DialogTitle = cscButton.DialogCaption;
            this.ResultTitle = cscButton.ListCaption;
            this.ImmediateSearch = cscButton.ImmediateSearch;
            this.MinQuerySizeToAllowSearch = cscButton.MinQuerySizeToAllowSearch;
            // -1 means no initial column; only the relational branch overwrites it.
            this.InitColumnIndex = -1;
            this.AllowMultiSelect = cscButton.AllowMultiselect;
            this.ColumnsDef = new List<GridColumnDef>();
            this.RowsDef = new List<GridRowDef>();
            this.DataMap = new List<DataMapItem>();
            this.DbSearchResultTable = new ResultTable();
            // A button without a class belongs to the folder level.
            this.IsFolder = cscClass == null;
            this.DataSource = cscButton.DataSource;
            this.UpdateTitles(this.DataType, this.DataSource);
            SettingsBase settings = new SettingsBase();
            settings.Init(cscButton, true);
            this.DbLookupSettings = settings;

            // Unmapped connection types stop here with base settings and no columns, rows or data
            // map.
            if (this.DataType == DbLookupDataSourceType.DbLookupNone)
            {
                return;
            }

            // the column definition:
            // if the data type is alternatives, the columns are the subfields of the locator attribute definition
            // otherwise the columns are the fields of the database
            // (the columns are ordered by their id number, the id is the subfield number (alternatives) or the field index (database))
            if (this.DataType == DbLookupDataSourceType.DbLookupAlternatives)
            {
                // init locators alternative
                var settingsLocatorAlternatives = new SettingsLocatorAlternatives();
                settingsLocatorAlternatives.Init(cscButton, true);
                this.DbLookupSettings = settingsLocatorAlternatives;
                this.LoadAlternativesColumns(cscClass);
            }
            else
            {
                // GetDatabase returns null both for an unknown name and for a database with no
                // columns, so both cases end with plain SettingsDbLookup and no columns.
                var database = GetDatabase(cscProject, this.DataSource);
                if (database == null)
                {
                    var settingsBase = new SettingsDbLookup();
                    settingsBase.Init(cscButton, true);
                    this.DbLookupSettings = settingsBase;
                }
                else
                {
                    // At most one of these branches runs. Each replaces the settings that are
                    // later cast to SettingsDbLookup in InitColumns.
                    if (this.DataType == DbLookupDataSourceType.DbLookupFuzzy)
                    {
                        var settingsFuzzy = new SettingsFuzzy();
                        settingsFuzzy.Init(cscButton, database, cscProject.ActiveLanguage, true);
                        this.DbLookupSettings = settingsFuzzy;
                    }

                    if (this.DataType == DbLookupDataSourceType.DbLookupAssociativeSearch)
                    {
                        var settingsAse = new SettingsAssociativeSearch();
                        settingsAse.Init(cscButton, database, cscProject.ActiveLanguage, true);
                        this.DbLookupSettings = settingsAse;
                    }

                    if (this.DataType == DbLookupDataSourceType.DbLookupSql)
                    {
                        var settingsRelational = new SettingsRelational();
                        settingsRelational.Init(cscButton, database, cscProject.ActiveLanguage, true);
                        this.InitColumnIndex = settingsRelational.InitialColumnIndex;
                        this.DbLookupSettings = settingsRelational;
                    }

                    // For a type not covered above, this still holds a SettingsBase from the
                    // constructor start, and the cast throws.
                    this.InitColumns((SettingsDbLookup)this.DbLookupSettings);
                }
            }

            foreach (var colDef in this.ColumnsDef)
            {
                // One row binding per column, pointing at the cell whose index matches the
                // column's Index. With a confidence column first, data column i is bound to
                // cells[i + 1].
                this.RowsDef.Add(new GridRowDef(colDef.DataIndex, string.Format("cells[{0}].cellText", colDef.Index), GridColumnType.AUTO, GridColumnSortType.NONE));
            }

            var mappingCount = cscButton.MappingCount();

            for (int i = 0; i < mappingCount; ++i)
            {
                var item = new DataMapItem();
                // FieldValue starts empty; GetMapping fills only the column, field and initial
                // value through the out fields.
                item.FieldValue = string.Empty;
                cscButton.GetMapping(i, out item.ColumnName, out item.FieldName, out item.Initvalue);

                this.DataMap.Add(item);
            }

            this.InitialColumnForAllSearchCoulmn = cscButton.InitialColumnForSearchAllColumns;
        }

        /// <summary>
        /// init the gird column definitions for the DataLookup buttons
        /// </summary>
        /// <param name="buttonSettings">The button settings</param>
        private void InitColumns(SettingsDbLookup buttonSettings)
        {
            // When no columns are visible, ColumnsDef stays empty and the confidence column is not
            // added either.
            if (buttonSettings.VisibleColumns.Count == 0)
            {
                return;
            }

            int colIndex = 0;

            // add confidence column for all button basic type exclude relational
            if (buttonSettings.GetType() != typeof(SettingsRelational))
            {
                var name = Galtarix.GALNEREL.DataLayer.Properties.Resources.DBLookup_ColName_Confidence;
                // The data index "-1" marks the confidence column as not being a database column.
                this.ColumnsDef.Add(new GridColumnDef(colIndex, "-1", name, name, name, true, true, false, string.Empty, 0, GridColumnType.AUTO));
                colIndex = 1;
            }

            // Hidden columns are skipped without using up a grid index. Grid Index stays
            // consecutive, while the string id keeps the database position i. Example: columns 0
            // and 2 visible with 1 hidden give indexes 1 and 2 and ids "0" and "2".
            for (int i = 0; i < buttonSettings.DbColumnInfo.Count; ++i)
            {
                var column = buttonSettings.DbColumnInfo.GetColumnInfo(i);
                if (column.Hidden)
                {
                    continue;
                }

                var type = GetFieldType(column.FieldType);
                var dataIndex = column.FieldName;
                var header = column.DisplayName;
                var hidden = false;

                this.ColumnsDef.Add(new GridColumnDef(colIndex, i.ToString(), dataIndex, header, header, true, false, hidden, string.Empty, 0, type));
                colIndex++;
            }
        }

        /// <summary>
        /// gets the field type
        /// </summary>
        /// <param name="cscSqlFieldType">Csc sql field type</param>
        /// <returns>Returns the grid column type</returns>
        private static string GetFieldType(CscSQLFieldType cscSqlFieldType)
        {
            // Unlisted SQL types fall back to "auto", so the grid infers the type.
            switch (cscSqlFieldType)
            {
                case CscSQLFieldType.cscsqlDateTime:
                    return GridColumnType.DATE;

                case CscSQLFieldType.cscsqlText:
                    return GridColumnType.STRING;

                case CscSQLFieldType.cscsqlBoolean:
                    return GridColumnType.BOOLEAN;

                case CscSQLFieldType.cscsqlNumber:
                    return GridColumnType.FLOAT;

                default:
                    return GridColumnType.AUTO;
            }
        }

        /// <summary>
        /// update the titles of the dbLookup button if required
        /// </summary>
        /// <param name="dataType">the dataType of the button</param>
        /// <param name="dataSource">the dataSource of the button</param>
        private void UpdateTitles(DbLookupDataSourceType dataType, string dataSource)
        {
            // Only empty titles are replaced. Titles from the project always win. Except for
            // alternatives, the result default is formatted with the data source name. A null
            // title would throw here.
            switch (dataType)
            {
                case DbLookupDataSourceType.DbLookupAlternatives:
                    if (this.DialogTitle.Length == 0)
                    {
                        this.DialogTitle = Resources.DBLookup_Alternatives_DialogDefaultTitle;
                    }

                    if (this.ResultTitle.Length == 0)
                    {
                        this.ResultTitle = Resources.DBLookup_Alternatives_ResultDefaultTitle;
                    }

                    break;

                case DbLookupDataSourceType.DbLookupFuzzy:
                    if (this.DialogTitle.Length == 0)
                    {
                        this.DialogTitle = Resources.DBLookup_Fuzzy_DialogDefaultTitle;
                    }

                    if (this.ResultTitle.Length == 0)
                    {
                        this.ResultTitle = string.Format(Resources.DBLookup_Fuzzy_ResultDefaultTitle, dataSource);
                    }

                    break;

                case DbLookupDataSourceType.DbLookupSql:
                    if (this.DialogTitle.Length == 0)
                    {
                        this.DialogTitle = Resources.DBLookup_SQL_DialogDefaultTitle;
                    }

                    if (this.ResultTitle.Length == 0)
                    {
                        this.ResultTitle = string.Format(Resources.DBLookup_SQL_ResultDefaultTitle, dataSource);
                    }

                    break;

                case DbLookupDataSourceType.DbLookupAssociativeSearch:
                    if (this.DialogTitle.Length == 0)
                    {
                        this.DialogTitle = Resources.DBLookup_ASE_DialogDefaultTitle;
                    }

                    if (this.ResultTitle.Length == 0)
                    {
                        this.ResultTitle = string.Format(Resources.DBLookup_ASE_ResultDefaultTitle, dataSource);
                    }

                    break;
            }
        }

        /// <summary>
        /// Gets the Csc database object
        /// </summary>
        /// <param name="cscProject"> the project object</param>
        /// <param name="databaseName">the name of the database</param>
        /// <returns>The found Csc database object with the given dataSource name</returns>
        public static CscDatabase GetDatabase(ICscProject cscProject, string databaseName)
        {
            // Returns null when the name is empty, the lookup throws, or the type yields no
            // columns, so callers cannot distinguish these cases.
            if (string.IsNullOrEmpty(databaseName))
            {
                return null;
            }

            var columnsCount = 0;

            CscDatabase database = null;

            try
            {
                database = cscProject.Databases.get_ItemByName(databaseName);

                // Database types other than these four leave the count at 0 and are therefore
                // treated as not found.
                if (database.DatabaseType == CscDatabaseType.cscdtAssociativeSearch)
                {
                    columnsCount = database.AssociativeSearch.ColumnCount;
                }

                if (database.DatabaseType == CscDatabaseType.cscdtODBC ||
                    database.DatabaseType == CscDatabaseType.cscdtMailroomDB)
                {
                    columnsCount = database.FieldCount;
                }

                if (database.DatabaseType == CscDatabaseType.cscdtSQL)
                {
                    columnsCount = database.SQLTable.FieldCount();
                }
            }
            catch (Exception)
            {
            }

            return columnsCount <= 0 ? null : database;
        }
        
        /// <summary>
        /// Compares buttons by their tab indexes
        /// </summary>
        /// <param name="obj">Button object to compare with</param>
        /// <returns>The result of the tab index comparison</returns>
        public int CompareTo(Button obj)
        {
            // Used to sort buttons into tab order. A null argument throws.
            return this.TabIndex.CompareTo(obj.TabIndex);
        }

        /// <summary>
        /// Load alternatives columns definition for locator alternatives
        /// </summary>
        /// <param name="cscClass">Dataclass of the project</param>
        private void LoadAlternativesColumns(CscClass cscClass)
        {
            int alternsCount;
            CscLocatorDef locatorDef;

            // A missing class or locator, for example a folder button where cscClass is null,
            // leaves the columns empty instead of failing the constructor.
            try
            {
                // the DataSource is the locator attribute name in the dataClass
                locatorDef = cscClass.Locators.get_ItemByName(this.DataSource);
                alternsCount = locatorDef.SubFieldCount;
            }
            catch (Exception)
            {
                return;
            }

            // always add confidence column for locator alternatives
            {
                var name = Galtarix.GALNEREL.DataLayer.Properties.Resources.DBLookup_ColName_Confidence;
                this.ColumnsDef.Add(new GridColumnDef(0, "-1", name, name, name, true, true, false, string.Empty, 0, GridColumnType.AUTO));
            }

            // if no alternatives definition, use the text subfield name
            if (alternsCount == 0)
            {
                string name = Galtarix.GALNEREL.DataLayer.Properties.Resources.DBLookup_ColName_Text;
                this.ColumnsDef.Add(new GridColumnDef(1, "0", name, name, name, true, true, false, string.Empty, 0, GridColumnType.AUTO));
                return;
            }

            // Subfield i sits at grid index i + 1 because column 0 is the confidence column.
            for (int i = 0; i < alternsCount; ++i)
            {
                string name = locatorDef.get_SubFieldName(i);
                this.ColumnsDef.Add(new GridColumnDef(i + 1, i.ToString(), name, name, name, true, true, false, string.Empty, 0, GridColumnType.AUTO));
            }
        }

        /// <summary>
        /// Maps csc type to the data source type
        /// </summary>
        /// <param name="cscConnectionType">csc database connection type</param>
        /// <returns>Returns the data source type <see cref="DbLookupDataSourceType"/></returns>
        private DbLookupDataSourceType mapCscDBLookupConnectionTypeToDataSourceType(CscDBLookupConnectionType cscConnectionType)
        {
            switch (cscConnectionType)
            {
                case CscDBLookupConnectionType.cscdbctAlternatives:
                    return DbLookupDataSourceType.DbLookupAlternatives;

                case CscDBLookupConnectionType.cscdbctFuzzy:
                    return DbLookupDataSourceType.DbLookupFuzzy;

                case CscDBLookupConnectionType.cscdbctLocal:
                    return DbLookupDataSourceType.DbLookupSql;

                case CscDBLookupConnectionType.cscdbctFuzzySearch:
                    return DbLookupDataSourceType.DbLookupAssociativeSearch;
            }

            // Any other connection type disables the lookup.
            return DbLookupDataSourceType.DbLookupNone;
        }
    }
}
