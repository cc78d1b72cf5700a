using System.Runtime.Serialization;
using Galtarix.Cascade.XDoc;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// A page annotation. The ID is taken from the content that identifies an annotation (author,
    /// time stamp, text, page and position), so it stays the same while the annotation is unchanged.
    /// </summary>
    [DataContract]
    public class Annotation
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }

        [DataMember(Name = "author")]
        public string Author { get; set; }

        [DataMember(Name = "timeStamp")]
        public string TimeStamp { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "pageIndex")]
        public int PageIndex { get; set; }

        [DataMember(Name = "left")]
        public int Left { get; set; }

        [DataMember(Name = "top")]
        public int Top { get; set; }

        [DataMember(Name = "width")]
        public int Width { get; set; }

        [DataMember(Name = "height")]
        public int Height { get; set; }

        /// <summary>
        /// An XDoc annotation with this annotation's content.
        /// </summary>
        public CscXDocAnnotation cscAnnotation => new CscXDocAnnotation
        {
            Author = Author,
            TimeStamp = TimeStamp,
            Text = Text,
            PageIndex = PageIndex,
            Left = Left,
            Top = Top,
            Width = Width,
            Height = Height
        };

        public Annotation(CscXDocAnnotation annotation)
        {
            Author = annotation.Author;
            TimeStamp = annotation.TimeStamp;
            Text = annotation.Text;
            PageIndex = annotation.PageIndex;
            Left = annotation.Left;
            Top = annotation.Top;
            Width = annotation.Width;
            Height = annotation.Height;
            ID = string.Join("|", Author, TimeStamp, Text, PageIndex, Left, Top).GetHashCode().ToString("x8");
        }
    }
}
