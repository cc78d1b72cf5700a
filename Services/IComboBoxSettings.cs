using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project.Runtime.Definitions.Components;
using Galtarix.Cascade.Project.Runtime.Definitions.Components.Common;
using Galtarix.Cascade.Project.Runtime.Definitions.Components.Panels;
using FieldComboBoxItem = Galtarix.GALNEREL.DataLayer.FieldComboBoxItem;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Describes how a combo box field is set up: its fill style, whether it is editable, the
    /// dictionary name and word list, and how keys and values are delimited, sorted and shown. Each
    /// DataMember gives a short lower-case member name.
    /// </summary>
    public interface IComboBoxSettings
    {
        [DataMember(Name="fillstyle")]
        FillStyleEnum FillStyle { get; set; }

        [DataMember(Name="editable")]
        Boolean Editable { get; set; }

        [DataMember(Name="dictname")]
        String DictionaryName { get; set; }

        [DataMember(Name="words")]
        List<FieldComboBoxItem> Words { get; set; }

        [DataMember(Name="usekeys")]
        bool UseKeys { get; set; }

        [DataMember(Name="sortkeys")]
        bool SortKeys { get; set; }

        [DataMember(Name="showvalues")]
        Boolean ShowValues { get; set; }

        /// <summary>
        /// Unlike the members around it, Delimiter carries no DataMember name. KeyDelimiter is a
        /// Char[], while ShowDelimiter is a String.
        /// </summary>
        Char[] Delimiter { get; set; }

        [DataMember(Name="keydel")]
        Char[] KeyDelimiter { get; set; }

        [DataMember(Name="showdel")]
        String ShowDelimiter { get; set; }
    }
}
