using System.Runtime.Serialization;
using Galtarix.Cascade.XDoc;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// An OCR word of a page; Id is its index in the document's word list.
    /// </summary>
    [DataContract]
    public class Word
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "left")]
        public int Left { get; set; }

        [DataMember(Name = "top")]
        public int Top { get; set; }

        [DataMember(Name = "width")]
        public int Width { get; set; }

        [DataMember(Name = "height")]
        public int Height { get; set; }

        /// <summary>
        /// Takes the word in XDoc pixel coordinates.
        /// </summary>
        public Word(CscXDocWord word)
        {
            Id = word.IndexOnDocument;
            Text = word.Text;
            Left = word.Left;
            Top = word.Top;
            Width = word.Width;
            Height = word.Height;
        }
    }
}
