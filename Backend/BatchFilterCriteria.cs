/*
 * Describes one batch filter condition (name, field, operator and value), checks that its operator
 * is allowed for its name, and writes it as XML. Validate looks the name up in a table that maps
 * each filter name to its permitted operator list. WriteXml uses the same table to recognise date
 * filters, and a second table to decide whether Value holds a separated list. ParseValue is the
 * shared step that turns Value into one or more strings. Equality and hashing are value-based, and
 * ToString supplies the text for Validate's trace warnings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// The DataMember names give the lowercase keys used when a data contract serializer reads or
    /// writes the criterion.
    /// </summary>
    [DataContract]
    public class BatchFilterCriteria
    {
        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "field")]
        public string Field { get; set; }

        [DataMember(Name = "op")]
        public string Op { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }

        // ReSharper disable ConvertToConstant.Local
        static readonly List<string> BatchNameOperators = new List<string>
        {
            "Contains",
            "Equal to",
            "Not equal to",
            "Greater than",
            "Less than",
            "Starts with"
        };
        /// <summary>
        /// A list can be shared by several filter names in the table below, so editing one list
        /// changes every name mapped to it. WriteXml also recognises date filters by reference to
        /// BatchDateOperators.
        /// </summary>
        static readonly List<string> BatchEqualOperators = new List<string>
        {
            "Equal to"
        };
        static readonly List<string> BatchPriorityOperators = new List<string>
        {
            "Equal to",
            "Not equal to",
            "Greater than",
            "Less than"
        };
        static readonly List<string> BatchDateOperators = new List<string>
        {
            "Greater than",
            "Less than",
            "Same date as"
        };
        static readonly List<string> BatchReserved01Operators = new List<string>
        {
            "Bit and"
        };
        // ReSharper restore ConvertToConstant.Local
        static readonly Dictionary<string, List<string>> NameOperatorMapping = new Dictionary<string, List<string>>
        {
            { "Batch name", BatchNameOperators },
            { "Batch class", BatchEqualOperators },
            { "Station ID", BatchNameOperators },
            { "Batch field", BatchNameOperators },
            { "Status", BatchEqualOperators },
            { "Priority", BatchPriorityOperators },
            { "Has error", BatchEqualOperators },
            { "Batch creation date/time", BatchDateOperators },
            { "Reserved01", BatchReserved01Operators },
            { "Scan user", BatchNameOperators },
            { "Scan station ID", BatchNameOperators }
        };
        /// <summary>
        /// Names listed here have Value split on the given separator and written as a ValueList; at
        /// present only "Batch class" is split, on commas.
        /// </summary>
        static readonly Dictionary<string, string> ValueSeparatorMapping = new Dictionary<string, string>
        {
            { "Batch class", "," }
        };
        /// <summary>
        /// The constructor always enables the criterion, and Enabled can be cleared afterwards so
        /// that WriteXml skips it.
        /// </summary>
        public BatchFilterCriteria(string name, string field, string op, string value)
        {
            Enabled = true;
            Name = name;
            Field = field;
            Op = op;
            Value = value;
        }

        /// <summary>
        /// For a name with a separator, Value is split with empty parts kept, so "A,,B" gives "A",
        /// "", "B". Any other name, including null, yields a one-element list holding Value
        /// unchanged.
        /// </summary>
        public List<string> ParseValue()
        {
            if (Name != null && ValueSeparatorMapping.ContainsKey(Name))
                return new List<string>(Value.Split(new[] {ValueSeparatorMapping[Name] }, StringSplitOptions.None));
            return new List<string> {Value};
        }
        /// <summary>
        /// Writes an enabled criterion as a FilterCriteria element holding
        /// Name, BatchField and Operator, followed either by a single Value
        /// (dates as "yyyy-MM-dd HH:mm:00") or, for names with a value
        /// separator such as "Batch class", by a ValueList of Value elements.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            if (!Enabled)
                return;

            var values = ParseValue();
            writer.WriteStartElement("FilterCriteria");
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("BatchField", Field);
            writer.WriteElementString("Operator", Op);
            if (Name == null || !ValueSeparatorMapping.ContainsKey(Name))
            {
                // This test matches only names mapped to the BatchDateOperators list itself, which
                // here is just "Batch creation date/time".
                if (Name != null && NameOperatorMapping.TryGetValue(Name, out var operatorsList) && operatorsList == BatchDateOperators)
                {
                    // Parsing uses en-US rules whatever the thread culture, so the month comes
                    // before the day. The seconds are then replaced, so 14:05:47 is written as
                    // 14:05:00.
                    var date = DateTime.Parse(values[0], new CultureInfo("en-US"));
                    // Use the appropriate DateTime format for WriteElementString. It should be "yyyy-MM-dd HH:mm:00".
                    var formattedDate = date.ToString("yyyy-MM-dd HH:mm:00");
                    writer.WriteElementString("Value", formattedDate);
                }
                else
                    writer.WriteElementString("Value", values[0]);
            }
            else
            {
                // Each part from ParseValue becomes its own Value element, empty parts included.
                writer.WriteStartElement("ValueList");
                for (var i = 0; i < values.Count; i++)
                    writer.WriteElementString("Value", values[i]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns true only when Name is a key of the operator table and Op is in that name's
        /// list. Both lookups are case-sensitive, so "equal to" fails. Otherwise a warning with the
        /// ToString text is traced and false is returned.
        /// </summary>
        public bool Validate()
        {
            List<string> operators = null;
            var correctNameOperatorPair = Name != null && NameOperatorMapping.TryGetValue(Name, out operators);
            if (!correctNameOperatorPair)
                Trace.TraceWarning("Invalid BatchFilterCriteria name. {0}", this);
            else
            {
                correctNameOperatorPair = operators.Contains(Op);
                if (!correctNameOperatorPair)
                    Trace.TraceWarning("Invalid BatchFilterCriteria operator for name. {0}", this);
            }

            return correctNameOperatorPair;
        }

        #region Equals and Hash Code
        /// <summary>
        /// All five properties are compared, so criteria that differ only in Enabled or Field are
        /// unequal.
        /// </summary>
        public bool Equals(BatchFilterCriteria other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.Enabled, Enabled) && Equals(other.Name, Name) && Equals(other.Field, Field) && Equals(other.Op, Op) && Equals(other.Value, Value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means an instance of a derived class never equals one of this
            // class.
            if (obj.GetType() != typeof(BatchFilterCriteria))
            {
                return false;
            }
            return Equals((BatchFilterCriteria)obj);
        }

        /// <summary>
        /// The hash leaves out Enabled and Field. Equal objects still hash alike, because Equals
        /// compares those properties as well as the three hashed here.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = (Name != null ? Name.GetHashCode() : 0);
                result = (result*397) ^ (Op != null ? Op.GetHashCode() : 0);
                result = (result*397) ^ (Value != null ? Value.GetHashCode() : 0);
                return result;
            }
        }
        #endregion

        /// <summary>
        /// This text appears in Validate's trace warnings, with Field printed last.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}] [{1}] [{2}] [{3}] Field:[{4}]", Enabled, Name, Op, Value, Field);
        }
    }
}
