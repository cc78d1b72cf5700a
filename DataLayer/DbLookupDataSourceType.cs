/*
 * The kinds of source a database lookup can draw on, serialized by member name, with DbLookupNone
 * as the implicit zero default.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public enum DbLookupDataSourceType
  {
    [EnumMember] DbLookupNone,
    [EnumMember] DbLookupAlternatives,
    [EnumMember] DbLookupFuzzy,
    [EnumMember] DbLookupSql,
    [EnumMember] DbLookupAssociativeSearch,
  }
}
