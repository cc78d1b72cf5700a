/*
 * Whether validation is standard or by regular expression, serialized by member name.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum ValidationMethodType
  {
    [EnumMember] Standard,
    [EnumMember] RegularExpression,
  }
}
