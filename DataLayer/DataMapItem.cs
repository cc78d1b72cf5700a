/*
 * A serializable record that pairs a column with a field and its value under short lowercase keys,
 * plus an Initvalue flag.
 */
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
  [DataContract]
  public struct DataMapItem
  {
    [DataMember(Name = "column")]
    public string ColumnName;

    [DataMember(Name = "field")]
    public string FieldName;

    [DataMember(Name = "value")]
    public string FieldValue;

    [DataMember(Name = "initvalue")]
    public bool Initvalue;
  }
}
