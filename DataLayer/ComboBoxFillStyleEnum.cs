using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Where a combo box takes its items from.
    /// </summary>
    [DataContract]
    public enum ComboBoxFillStyleEnum
    {
        [EnumMember] List, [EnumMember] Dictionary, [EnumMember] Script
    }
}
