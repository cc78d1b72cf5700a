/*
 * Checks that JsonWriter.ToFile replaces the whole content of an existing file with the object's
 * data-contract JSON, using the member name given in the DataMember attribute.
 */
using System.IO;
using System.Runtime.Serialization;
using Galtarix.GALNEREL.DataLayer;
using Xunit;

namespace Galtarix.GALNEREL.Tests
{
    public class JsonWriterTests
    {
        [DataContract]
        public class Item
        {
            [DataMember(Name = "name")] public string Name { get; set; }
        }

        [Fact]
        public void ToFile_ReplacesAnExistingFile()
        {
            string file = Path.GetTempFileName();
            // The old text is longer than the expected JSON, so any of its bytes left behind after
            // the new content would make the equality check fail.
            File.WriteAllText(file, "a much longer text that must not survive");
            JsonWriter.ToFile(file, new Item { Name = "é" });
            Assert.Equal("{\"name\":\"é\"}", File.ReadAllText(file));
            File.Delete(file);
        }
    }
}
