using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// No EnumMember attributes, unlike the other enums here.
    /// </summary>
    [DataContract]
    public enum ComboBoxFillStyleEnum
    {
        List, Dictionary, Script
    }
}
