/*
 * Holds the serialized state of one field or table cell that is exchanged with the client: the
 * plain and encoded value and error, the validity flags, the bounding box, the page index and the
 * source words. Only members marked DataMember go over the wire. ValidatedValue and
 * ErrorDescription stay on the server.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// State shared by fields and table cells: value, validity and position in page coordinates.
    /// Values from the client arrive encoded (see Utils.DecodeChangedFields).
    /// </summary>
    [DataContract]
    public class FieldDataBase
    {
        /// <summary>
        /// The backing field is protected, so subclasses can set the page index without going
        /// through the property.
        /// </summary>
        protected int _pageIndex;

        [DataMember(Name = "value")]
        public string Value { get; set; }

        [DataMember(Name = "enValue")]
        public string EncodedValue { get; set; }

        public string ValidatedValue { get; set; }

        public string ErrorDescription { get; set; }

        [DataMember(Name = "enError")]
        public string EncodedErrorDescription { get; set; }

        [DataMember(Name = "valid")]
        public bool Valid { get; set; }

        [DataMember(Name = "forcedValid")]
        public bool ForcedValid { get; set; }

        [DataMember(Name = "forcedValidDesc")]
        public string ForcedValidDescription { get; set; }

        [DataMember(Name = "userChanged")]
        public bool UserChanged { get; set; }

        /// <summary>
        /// Page coordinates run at Page.DisplayResolution of 96 dpi, so a field with Left 96 starts
        /// one inch from the page's left edge.
        /// </summary>
        [DataMember(Name = "left")]
        public int Left { get; set; }

        [DataMember(Name = "top")]
        public int Top { get; set; }

        [DataMember(Name = "width")]
        public int Width { get; set; }

        [DataMember(Name = "height")]
        public int Height { get; set; }

        [DataMember(Name = "pageIndex")]
        public int PageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; }
        }

        [DataMember(Name = "sourceWords")]
        public List<Word> SourceWords { get; set; }

        /// <summary>
        /// SourceWords starts as an empty list so that code can add words to it without checking
        /// for null.
        /// </summary>
        public FieldDataBase()
        {
            SourceWords = new List<Word>();
        }
    }
}
