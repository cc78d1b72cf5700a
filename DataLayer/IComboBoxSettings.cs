/*
 * A combo box settings contract whose properties carry short serialized names, covering the fill
 * style, whether text is editable, a dictionary name or inline word list, key use and sorting, and
 * the delimiters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  public interface IComboBoxSettings
  {
    [DataMember(Name = "fillstyle")]
    ComboBoxFillStyleEnum ComboBoxFillStyle { get; set; }

    [DataMember(Name = "editable")]
    bool Editable { get; set; }

    [DataMember(Name = "dictname")]
    string DictionaryName { get; set; }

    [DataMember(Name = "words")]
    List<FieldComboBoxItem> Words { get; set; }

    [DataMember(Name = "usekeys")]
    bool UseKeys { get; set; }

    [DataMember(Name = "sortkeys")]
    bool SortKeys { get; set; }

    [DataMember(Name = "showvalues")]
    bool ShowValues { get; set; }

    /// <summary>
    /// Unlike the other members, Delimiter has no DataMember name attached.
    /// </summary>
    char[] Delimiter { get; set; }

    [DataMember(Name = "keydel")]
    char[] KeyDelimiter { get; set; }

    [DataMember(Name = "showdel")]
    string ShowDelimiter { get; set; }
  }
}
