/*
 * Checks the batch filter criterion: which operators its validation accepts for each criterion
 * name, how it writes itself as an XML fragment, and when its value is split into a list.
 */
using System.IO;
using System.Xml;
using Galtarix.GALNEREL.Backend;
using Xunit;

namespace Galtarix.GALNEREL.Tests
{
    public class BatchFilterCriteriaTests
    {
        private static string Xml(BatchFilterCriteria criteria)
        {
            // Written as a fragment without an XML declaration, so the output can be compared as a
            // plain string.
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                criteria.WriteXml(writer);
            }
            return text.ToString();
        }

        [Theory]
        [InlineData("Batch name", "Starts with", true)]
        [InlineData("Batch class", "Contains", false)]
        [InlineData("Batch name", "starts with", false)]
        [InlineData("Unknown", "Equal to", false)]
        [InlineData(null, "Equal to", false)]
        public void Validate_AcceptsOnlyTheOperatorsOfItsName(string name, string op, bool valid)
        {
            // Operators match case-sensitively and only for their own name: "starts with" fails
            // where "Starts with" passes, and an unknown or null name is never valid.
            Assert.Equal(valid, new BatchFilterCriteria(name, "", op, "x").Validate());
        }

        [Fact]
        public void WriteXml_WritesOneValue()
        {
            Assert.Equal("<FilterCriteria><Name>Batch name</Name><BatchField>f</BatchField><Operator>Contains</Operator><Value>Inv</Value></FilterCriteria>",
                Xml(new BatchFilterCriteria("Batch name", "f", "Contains", "Inv")));
        }

        [Fact]
        public void WriteXml_WritesDatesInTheBackendFormat()
        {
            // A date given in 12-hour form is written as "yyyy-MM-dd HH:mm:ss" with the seconds
            // dropped: 2:30:45 PM becomes 14:30:00.
            Assert.Contains("<Value>2024-03-05 14:30:00</Value>", Xml(new BatchFilterCriteria("Batch creation date/time", "", "Greater than", "3/5/2024 2:30:45 PM")));
        }

        [Fact]
        public void WriteXml_WritesAValueListForSeparatedNames()
        {
            // "A,,B" yields three values, the empty middle one written as an empty element.
            Assert.EndsWith("<ValueList><Value>A</Value><Value /><Value>B</Value></ValueList></FilterCriteria>",
                Xml(new BatchFilterCriteria("Batch class", "", "Equal to", "A,,B")));
        }

        [Fact]
        public void WriteXml_WritesNothingWhenDisabled()
        {
            // A disabled criterion writes nothing at all, not even an empty element.
            Assert.Equal("", Xml(new BatchFilterCriteria("Batch name", "", "Contains", "Inv") { Enabled = false }));
        }

        [Fact]
        public void ParseValue_SplitsOnlyNamesWithASeparator()
        {
            // Batch class values split on the comma; batch name values keep it as part of one
            // value.
            Assert.Equal(new[] { "A", "B" }, new BatchFilterCriteria("Batch class", "", "Equal to", "A,B").ParseValue());
            Assert.Equal(new[] { "A,B" }, new BatchFilterCriteria("Batch name", "", "Equal to", "A,B").ParseValue());
        }
    }
}
