/*
 * The column styles for a grid, serialized by name, with Selector as the zero default.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum GridColumnStyle
  {
    [EnumMember] Selector,
    [EnumMember] Standard,
    [EnumMember] Checkbox,
    [EnumMember] Combobox,
  }
}
