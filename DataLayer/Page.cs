/*
 * Describes a page to the client in page coordinates at 96 dpi. A Page is created with a fresh id
 * and a file name. InitPage then binds it to a CDoc page, takes the page's resolution and converts
 * its size; the two-argument form also keeps the page's XDoc words. LoadData rebuilds Words from
 * those words, skipping masked ones and converting the rest with ResolutionConversionUtils. Clear
 * drops both the words and the bindings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// A document page as the client sees it: size and words in page coordinates (the image at
    /// DisplayResolution dpi), and its rejection state.
    /// </summary>
    [DataContract]
    public class Page
    {
        /// <summary>
        /// Resolution (dpi) of the page coordinate system.
        /// </summary>
        public const float DisplayResolution = 96f;

        /// <summary>
        /// Only the two-argument InitPage sets this; while it is null, LoadData leaves Words empty.
        /// </summary>
        private CscXDocWords _xdocWords;

        [DataMember(Name = "id")]
        public string Guid { get; private set; }

        [DataMember(Name = "width")]
        public int ImageWidth { get; private set; }

        [DataMember(Name = "height")]
        public int ImageHeight { get; private set; }

        [DataMember(Name = "words")]
        public List<Word> Words { get; private set; }

        [DataMember(Name = "rejected")]
        public bool Rejected { get; set; }

        [DataMember(Name = "rejectNote")]
        public string RejectNote { get; set; }

        public string SourceFilename { get; private set; }

        /// <summary>
        /// Resolution (dpi) of the page image.
        /// </summary>
        public float XResolution { get; private set; }

        public float YResolution { get; private set; }

        public CscCDocPage CDocPage { get; private set; }

        public Page(string imageFilename)
        {
            // Every new Page gets a new id, even when it is built for the same image file.
            Guid = Utils.GenerateGUID().ToString();
            SourceFilename = imageFilename;
            Words = new List<Word>();
        }

        public void InitPage(CscCDocPage cdocPage)
        {
            CDocPage = cdocPage;
            SourceFilename = cdocPage.SourceFileName;
            XResolution = cdocPage.XResolution;
            YResolution = cdocPage.YResolution;
            // Converts image pixels to page coordinates and truncates: a page 2480 pixels wide at
            // 300 dpi gives 2480 * 96 / 300 = 793.6, so 793.
            ImageWidth = (int)(cdocPage.Width * DisplayResolution / XResolution);
            ImageHeight = (int)(cdocPage.Height * DisplayResolution / YResolution);
            // Clearing the words here means the one-argument form also unbinds words kept by an
            // earlier two-argument call.
            _xdocWords = null;
        }

        public void InitPage(CscCDocPage cdocPage, CscXDocWords words)
        {
            InitPage(cdocPage);
            _xdocWords = words;
        }

        public void LoadData(int pageIndex)
        {
            // With no masked areas, every bound word is kept.
            LoadData(pageIndex, null);
        }

        /// <summary>
        /// Loads the page's words, leaving out those touching a masked area of this page.
        /// </summary>
        public void LoadData(int pageIndex, CscMaskedAreas maskedAreas)
        {
            // Words is cleared first, so repeated loads never duplicate words and a page without
            // bound words ends up empty.
            ClearData();
            if (_xdocWords == null)
            {
                return;
            }

            List<Rectangle> masks = new List<Rectangle>();
            // A null maskedAreas counts as zero areas, and only areas on pageIndex become masks;
            // masks and word boxes are compared before the words are converted to page
            // coordinates.
            for (int i = 0, n = maskedAreas == null ? 0 : maskedAreas.Count; i < n; i++)
            {
                CscMaskedArea area = (CscMaskedArea)maskedAreas.get_ItemByIndex(i);
                if (area.PageIndex == pageIndex)
                {
                    masks.Add(new Rectangle(area.Left, area.Top, area.Width, area.Height));
                }
            }

            for (int i = 0; i < _xdocWords.Count; i++)
            {
                CscXDocWord xword = _xdocWords[i];
                Rectangle bounds = new Rectangle(xword.Left, xword.Top, xword.Width, xword.Height);
                // A word is dropped when its box overlaps any mask; for example, a word at 100,100
                // sized 50x20 overlaps a mask at 120,95 sized 10x10 and is left out.
                if (!masks.Exists(mask => mask.IntersectsWith(bounds)))
                {
                    // Each word is converted after the mask test, so Words holds page coordinates.
                    Words.Add(ResolutionConversionUtils.ConvertFromXDocCoordinates(this, new Word(xword)));
                }
            }
        }

        public void ClearData()
        {
            Words.Clear();
        }

        public void Clear()
        {
            // Clear goes further than ClearData: it also drops the bound words and the CDoc page,
            // so LoadData yields no words until InitPage runs again.
            ClearData();
            _xdocWords = null;
            CDocPage = null;
        }
    }
}
