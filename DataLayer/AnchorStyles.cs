/*
 * Flags enum with four edge bits, each a distinct power of two, so combinations add up: Top | Left
 * is 0x5.
 */
using System;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    [Flags]
    public enum AnchorStyles
    {
        [EnumMember]
        None = 0x0,
        [EnumMember]
        Top = 0x1,
        [EnumMember]
        Bottom = 0x2,
        [EnumMember]
        Left = 0x4,
        [EnumMember]
        Right = 0x8
    }

}
