/*
 * Serializable correction modes; the explicit values skip 3, so SingleKey is 4 rather than the
 * next number.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public enum CorrectionFieldMode
    {
        [EnumMember]
        Character = 0,
        [EnumMember]
        FullKey = 1,
        [EnumMember]
        Proportion = 2,
        [EnumMember]
        SingleKey = 4
    }
}
