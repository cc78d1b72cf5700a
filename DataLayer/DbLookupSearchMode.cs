/*
 * Whether a lookup search covers all columns at once or each column separately.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum DbLookupSearchMode
  {
    [EnumMember] SearchAllColumns,
    [EnumMember] SearchPerColumn,
  }
}
