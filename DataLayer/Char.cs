namespace Galtarix.GALNEREL.DataLayer
{
    using System.Runtime.Serialization;
    using Galtarix.Cascade.XDoc;
    using Galtarix.Mailroom.Common.DataLayer;

    /// <summary>
    /// OCR character object.
    /// </summary>
    [DataContract]
    public class Char
    {
        /// <summary>
        /// If character is rejected.
        /// </summary>
        [DataMember(Name = "r")]
        public bool IsRejected;

        /// <summary>
        /// Character height.
        /// </summary>
        [DataMember(Name = "h")]
        public int Height;

        /// <summary>
        /// Character width.
        /// </summary>
        [DataMember(Name = "w")]
        public int Width;

        /// <summary>
        /// Character left position
        /// </summary>
        [DataMember(Name = "l")]
        public int Left;

        /// <summary>
        /// Character top position
        /// </summary>
        [DataMember(Name = "t")]
        public int Top;

        /// <summary>
        /// Character text.
        /// </summary>
        [DataMember(Name = "s")]
        public string Text;

        /// <summary>
        /// Character confidence.
        /// </summary>
        [DataMember(Name = "c")]
        public double Confidence;

        /// <summary>
        /// Initializes a new instance of the <see cref="Char"/> class.
        /// </summary>
        /// <param name="cscXdocChar">Csc character object</param>
        /// <param name="page">The page</param>
        public Char(CscXDocChar cscXdocChar, Page page)
        {
            this.IsRejected = cscXdocChar.IsRejected;
            this.Confidence = cscXdocChar.Conf;
            this.Text = cscXdocChar.Text;

            // Coordinates are converted from XDoc space to the page's coordinate system before
            // they are sent, so the client works in page units.
            var rect = ResolutionConversionUtils.ConvertFromXDocCoordinates(page, cscXdocChar);
            this.Left = rect.Left;
            this.Top = rect.Top;
            this.Height = rect.Height;
            this.Width = rect.Width;
        }
    }
}
