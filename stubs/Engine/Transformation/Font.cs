// Stand-in for the capture engine's serialisable font (Galtarix.Transformation.Shared.Drawing.Font): the font of a form element as sent to the client.
using System.Runtime.Serialization;

namespace Galtarix.Transformation.Shared.Drawing
{
    [DataContract]
    public class Font
    {
        public Font(System.Drawing.Font font)
        {
            Name = font.Name;
            Size = font.SizeInPoints;
            Bold = font.Bold;
            Italic = font.Italic;
        }

        [DataMember(Name = "name")]
        public string Name { get; private set; }

        /// <summary>Size in points.</summary>
        [DataMember(Name = "size")]
        public float Size { get; private set; }

        [DataMember(Name = "bold")]
        public bool Bold { get; private set; }

        [DataMember(Name = "italic")]
        public bool Italic { get; private set; }
    }
}
