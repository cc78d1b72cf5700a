/*
 * The display style of a field definition, serialized by name, with Standard as the zero default.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum FieldDefStyle
  {
    [EnumMember] Standard,
    [EnumMember] Checkbox,
    [EnumMember] Combobox,
    [EnumMember] Table,
  }
}
