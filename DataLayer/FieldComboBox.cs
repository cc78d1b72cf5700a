/*
 * Builds a combo box field. The FieldDef base first records the field with the Combobox style,
 * then ComboBoxSettings.InitComboBoxDef fills the combo properties through the IComboBoxSettings
 * interface this class implements, using the project and the field's combo settings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// A field shown as a combo box, with its items set up from the field's combo settings.
    /// </summary>
    [DataContract]
    public class FieldComboBox : FieldDef, IComboBoxSettings
    {
        [DataMember(Name = "fillstyle")]
        public ComboBoxFillStyleEnum ComboBoxFillStyle { get; set; }

        [DataMember(Name = "editable")]
        public bool Editable { get; set; }

        [DataMember(Name = "dictname")]
        public string DictionaryName { get; set; }

        /// <summary>
        /// This class creates no list itself; Words holds only what InitComboBoxDef assigns, if it
        /// assigns anything.
        /// </summary>
        [DataMember(Name = "words")]
        public List<FieldComboBoxItem> Words { get; set; }

        [DataMember(Name = "usekeys")]
        public bool UseKeys { get; set; }

        [DataMember(Name = "sortkeys")]
        public bool SortKeys { get; set; }

        [DataMember(Name = "showvalues")]
        public bool ShowValues { get; set; }

        /// <summary>
        /// Delimiter has no DataMember, so unlike KeyDelimiter and ShowDelimiter it is never sent
        /// to the client.
        /// </summary>
        public char[] Delimiter { get; set; }

        [DataMember(Name = "keydel")]
        public char[] KeyDelimiter { get; set; }

        [DataMember(Name = "showdel")]
        public string ShowDelimiter { get; set; }

        /// <summary>
        /// The body runs after the base constructor, so the combo properties keep their default
        /// values until InitComboBoxDef assigns them.
        /// </summary>
        public FieldComboBox(Project project, CscValidationField validationField, CscFieldDefWrappper cscFieldDefWrappper)
            : base(validationField, cscFieldDefWrappper, FieldDefStyle.Combobox)
        {
            ComboBoxSettings.InitComboBoxDef(this, project, validationField.ComboSettings);
        }
    }
}
