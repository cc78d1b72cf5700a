using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// One combo box entry; Tag numbers repeated values (0 for the first occurrence).
    /// </summary>
    [DataContract]
    public class FieldComboBoxItem
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }

        [DataMember(Name = "tag")]
        public int Tag { get; set; }
    }
}
