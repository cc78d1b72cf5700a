/*
 * Extends the field wrapper for the correction step with per-character data, keystroke and timing
 * figures, and a single-key decision. The constructor loads the field as the Correction module and
 * keeps the document's XDoc info and class. LoadCharData then builds the character list from the
 * XDoc characters and decides on single-key mode. UpdateField writes a corrected copy back, which
 * replaces the XDoc characters, records statistics and revalidates the field.
 * FieldDataCorrectionComparer orders these fields either by field, class and document or by
 * document alone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;
using Galtarix.Cascade.Extensions;
using CscXDocField = Galtarix.Cascade.XDoc.CscXDocField;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Represents extraction field in correction document.
    /// </summary>
    [DataContract]
    public class FieldDataCorrection : FieldData
    {
        #region Private members

        /// <summary>
        /// Both fields are set only by the public constructor and are used when UpdateXdocField
        /// revalidates. The parameterless constructor leaves them null.
        /// </summary>
        private readonly CscXDocInfo _xDocInfo;
        private readonly DocClass _docClass;

        /// <summary>
        /// The sort key FieldDataCorrectionComparer uses to order documents.
        /// </summary>
        protected internal int DocGlobalIndex;

        #endregion

        #region Properties

        public string DocClassName { get; protected internal set; }

        [DataMember(Name = "docID")]
        public string DocId { get; protected internal set; }

        [DataMember(Name = "frcdInCor")]
        public bool ForcedInCorrection { get; private set; }

        #endregion

        [DataMember(Name = "chars")]
        public List<Char> Chars { get; private set;}

        [DataMember(Name = "keyStrokes")]
        public int KeyStrokes { get; protected internal set; }

        [DataMember(Name = "start")]
        public long StartTime { get; protected internal set; }

        [DataMember(Name = "time")]
        public int Time { get; protected internal set; }

        [DataMember(Name = "sngl")]
        public bool SinglekeyMode { get; private set; }

        [DataMember(Name = "numRej")]
        public int NumberOfRejectedChars { get; private set; }

        protected internal FieldDataCorrection() 
        {
        }

        /// <summary>
        /// Always loads with the Correction module and the Standard style, so Valid, the error text
        /// and the forced-valid state come from the XDoc field.
        /// </summary>
        public FieldDataCorrection(Document doc, CscXDocField cscXDocField, DocClass docClass) : base(LoginModule.Correction, doc, cscXDocField, FieldDefStyle.Standard)
        {
            this.DocId = doc.Id;
            _xDocInfo = doc.XDocInfo;
            this.DocGlobalIndex = doc.XDocInfo.GlobalIndex;
            _docClass = docClass;
            DocClassName = docClass.Name;
            this.ForcedInCorrection = cscXDocField.ForcedInCorrection;
        }

        /// <summary>
        /// Characters are built when the XDoc field has a character collection that is non-empty,
        /// or has empty text, in which case the list is empty. In every other case Chars is null
        /// and single-key mode is off.
        /// </summary>
        public void LoadCharData(Batch batch)
        {
            if (XDocField.Chars != null && (XDocField.Chars.Count != 0 || XDocField.Text.Length <= 0))
            {
                int rejCount = 0;
                int charCount = XDocField.Chars.Count;
                Chars = new List<Char>(charCount);

                // DocId must name a document in the batch. The page is null when PageIndex is
                // negative.
                Document doc = batch.FindDocument(DocId);
                Page page = PageIndex < 0 ? null : doc.Pages[PageIndex];

                for (int i = 0; i < charCount; i++)
                {
                    CscXDocChar cscXChar = XDocField.Chars[i];
                    Chars.Add(new Char(cscXChar, page));
                    if (cscXChar.IsRejected) rejCount++;
                }

                NumberOfRejectedChars = rejCount;

                CscFieldDef classField = _docClass.CscClass.Fields[XDocField.Name];
                int fieldRejLimit = classField.CorrectionLimit;
                // The rejected count and the class field's correction limit and mode decide the
                // mode; see IsSingleKeyMode for worked numbers.
                SinglekeyMode = IsSingleKeyMode(charCount, rejCount, fieldRejLimit, classField.CorrectionMode);
            }
            else
            {
                Chars = null;
                NumberOfRejectedChars = 0;
                SinglekeyMode = false;
            }
        }

        public void UpdateField(Document doc, FieldDataCorrection field)
        {
            this.Value = field.Value;
            this.EncodedValue = Utils.EncodeValue(field.Value);
            UpdateXdocField(doc, field);
            // Read back after UpdateXdocField has revalidated the XDoc field.
            Valid = XDocField.Valid;
        }

        /// <summary>
        /// ByAvrRej uses integer division. With 20 characters, 4 rejected and a limit of 6, 20/4 is
        /// 5, which is below 6, so the result is true. With no rejected characters it is false. The
        /// default case compares the rejected count with the limit, so 2 rejected against a limit
        /// of 3 gives true.
        /// </summary>
        public static bool IsSingleKeyMode(int charCount, int rejectedCharCount, int limit, CscCorrectionMode mode)
        {
            switch (mode)
            {
                case CscCorrectionMode.cscCorrectionModeSingleKey:
                    return true;
                case CscCorrectionMode.cscCorrectionModeByAvrRej:
                    return rejectedCharCount > 0 && charCount / rejectedCharCount < limit;
                case CscCorrectionMode.cscCorrectionModeAllCharacters:
                    return false;
                default:
                    return rejectedCharCount < limit;
            }
        }

        private void UpdateXdocField(Document doc, FieldDataCorrection field)
        {
            CscFieldStatistics fs = doc.XDocInfo.ActiveSessionStatistics.FieldStatistics;
            if (field.UserChanged)
            {
                fs.SetUserChanged(field.Name, true);
            }
            
            // Only a positive time is recorded in the field statistics.
            if (field.Time > 0) 
            {
                fs.SetTimeSpan(field.Name, field.Time);
            }

            //Remove corrected characters and generate new characters
            if (XDocField.Chars != null && XDocField.Chars.Count > 0)
            {
                // Clears the existing characters from the last index down to 0.
                for (int i = XDocField.Chars.Count; i != 0; )
                {
                    XDocField.Chars.Remove(--i);
                }
            }

            // With no incoming characters, or with an empty list while the value is non-empty, the
            // text is written directly and marked confident. Otherwise the characters are rebuilt,
            // and the text is not set here.
            if (field.Chars == null || (field.Chars.Count == 0 && field.Value.Length > 0))
            {
                XDocField.Text = field.Value;
                XDocField.ExtractionConfident = true;
            }
            else if (XDocField.Chars != null)
            {
                //Chars XDoc coordinates are System.Drawing.Bitmap coordinates, measured in pixels
                Page page = PageIndex < 0 ? null : doc.Pages[PageIndex];

                for (int i = 0; i < field.Chars.Count; ++i)
                {
                    CscXDocChar cscXChar = new CscXDocCharClass();

                    cscXChar.Text = field.Chars[i].Text;
                    cscXChar.IsRejected = field.Chars[i].IsRejected;
                    cscXChar.Conf = field.Chars[i].Confidence;

                    Rectangle zoomBounds = ResolutionConversionUtils.ConvertToXDocCoordinates(page, field.Chars[i]);
                    cscXChar.Left = zoomBounds.Left;
                    cscXChar.Top = zoomBounds.Top;
                    cscXChar.Width = zoomBounds.Width;
                    cscXChar.Height = zoomBounds.Height;

                    XDocField.Chars.Append(cscXChar);
                }

                // Confident only when none of the new characters is rejected.
                XDocField.ExtractionConfident = !XDocField.Chars.HasRejected;
            }

            XDocField.ForcedInCorrection = field.ForcedInCorrection;
            // Revalidates through the document class against the stored XDocument at this field's
            // index.
            XDocField.Valid = _docClass.CscClass.ValidateField(_xDocInfo.XDocument, XDocField.Index);
        }

    }

    /// <summary>
    /// Comparer used to sort correction fields to get specific loading order.
    /// </summary>
    internal class FieldDataCorrectionComparer : IComparer<FieldDataCorrection>
    {
        private readonly CorrectionLoadingOrder _loadingOrder;

        internal FieldDataCorrectionComparer(CorrectionLoadingOrder loadingOrder)
        {
            _loadingOrder = loadingOrder;
        }

        /// <summary>
        /// In Field order, fields sort by Name, then DocClassName, then DocGlobalIndex, all
        /// ordinal. So ("Total", "Invoice", 3) comes before ("Total", "Invoice", 5), which comes
        /// before ("Total", "Order", 1). Document order uses the global index alone, and any other
        /// order treats all fields as equal.
        /// </summary>
        public int Compare(FieldDataCorrection x, FieldDataCorrection y)
        {
            if (_loadingOrder == CorrectionLoadingOrder.Field)
            {
                if (x.Name.Equals(y.Name) && x.DocClassName.Equals(y.DocClassName))
                {
                    return x.DocGlobalIndex.CompareTo(y.DocGlobalIndex);
                }
                
                if (x.Name.Equals(y.Name))
                {
                    return string.Compare(x.DocClassName, y.DocClassName, StringComparison.Ordinal);
                }
                
                return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
            }

            if (_loadingOrder == CorrectionLoadingOrder.Document)
            {
                return x.DocGlobalIndex.CompareTo(y.DocGlobalIndex);
            }

            return 0;
        }
    }
}
