/*
 * Measurement units serialized by name, whose numbers follow declaration order starting with World
 * at zero.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum GraphicsUnit
  {
    [EnumMember] World,
    [EnumMember] Display,
    [EnumMember] Pixel,
    [EnumMember] Point,
    [EnumMember] Inch,
    [EnumMember] Document,
    [EnumMember] Millimeter,
  }
}
