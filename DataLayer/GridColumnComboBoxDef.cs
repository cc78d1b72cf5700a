namespace Galtarix.GALNEREL.DataLayer
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Cascade.Project;
    using Mailroom.Common;

    /// <summary>
    /// Combobox formclass of grid column
    /// </summary>
    [DataContract]
    public class GridColumnComboBoxDef : GridColumnDef, IComboBoxSettings
    {
        /// <summary>
        /// Gets or sets the ComboBoxFillStyle property.
        /// </summary>
        [DataMember(Name ="fillstyle")]
        public ComboBoxFillStyleEnum ComboBoxFillStyle { get; set; }

        /// <summary>
        /// Gets or sets the Editable property.
        /// </summary>
        [DataMember(Name = "editable")]
        public bool Editable { get; set; }

        /// <summary>
        /// Gets or sets the DictionaryName property.
        /// </summary>
        [DataMember(Name ="dictname")]
        public string DictionaryName { get; set; }

        /// <summary>
        /// Gets or sets the Words property.
        /// </summary>
        [DataMember(Name = "words")]
        public List<FieldComboBoxItem> Words { get; set; }

        /// <summary>
        /// Gets or sets the UseKeys property.
        /// </summary>
        [DataMember(Name = "usekeys")]
        public bool UseKeys { get; set; }

        /// <summary>
        /// Gets or sets the SortKeys property.
        /// </summary>
        [DataMember(Name = "sortkeys")]
        public bool SortKeys { get; set; }

        /// <summary>
        /// Gets or sets the ShowValues property.
        /// </summary>
        [DataMember(Name = "showvalues")]
        public bool ShowValues { get; set; }

        /// <summary>
        /// Gets or sets the Delimiter property.
        /// </summary>
        public char[] Delimiter { get; set; }

        /// <summary>
        /// Gets or sets the KeyDelimiter property.
        /// </summary>
        [DataMember(Name = "keydel")]
        public char[] KeyDelimiter { get; set; }

        /// <summary>
        /// Gets or sets the ShowDelimiter property.
        /// </summary>
        [DataMember(Name = "showdel")]
        public string ShowDelimiter { get; set; }

        /// <summary>
        /// Initializes a new instance of the GridColumnComboBoxDef class.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="comboSettings">The combo box settings to be applied to the combo box.</param>
        /// <param name="index">The order index (not the global data index).</param>
        /// <param name="id">The format class id</param>
        /// <param name="header">The header name.</param>
        /// <param name="databaseFieldName">the database field name.</param>
        /// <param name="dataIndex">The data index.</param>
        /// <param name="sortable">Reports, whether the column should be "sortable"</param>
        /// <param name="colStyle">The grid column style.</param>
        /// <param name="readOnly">The read only flag.</param>
        /// <param name="hidden">The hidden flag.</param>
        /// <param name="defaultData">The default data value.</param>
        /// <param name="width">The column width.</param>
        public GridColumnComboBoxDef(Project project, CscValidationComboSettings comboSettings, int index, string id, string header, string databaseFieldName, string dataIndex, bool sortable, GridColumnStyle colStyle, bool readOnly, bool hidden, 
            string defaultData, int width) : base(index, id, databaseFieldName, header, dataIndex, sortable, colStyle, readOnly, hidden, defaultData, width)
        {
            // Combo settings are applied after the base constructor has set the column properties.
            ComboBoxSettings.InitComboBoxDef(this, project, comboSettings);
        }
    }
}
