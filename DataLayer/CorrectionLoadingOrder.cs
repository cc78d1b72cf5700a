/*
 * Serialized by member name, with explicit numbers that keep Unordered as the zero default.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum CorrectionLoadingOrder
  {
    [EnumMember] Unordered = 0,
    [EnumMember] Field = 1,
    [EnumMember] Document = 2,
  }
}
