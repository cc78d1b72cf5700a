/*
 * The verification modes for a field definition; NotShown is the implicit zero, so an unset value
 * takes it.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum FieldDefVerificationMode
  {
    [EnumMember] NotShown,
    [EnumMember] Confirm,
    [EnumMember] ConfirmWithoutChange,
    [EnumMember] DoubleKeying,
    [EnumMember] DoubleKeyingBlind,
    [EnumMember] OnlyShown,
  }
}
