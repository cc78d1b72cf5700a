// Stand-in for the capture engine's document model (Galtarix.Cascade.XDoc.CscXDocument): one document file (words, fields, locators, annotations, user statistics; see stubs/Engine/FORMAT.md), its pages and page images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galtarix.Cascade.Project;
using Newtonsoft.Json;

namespace Galtarix.Cascade.XDoc
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class CscXDocument : Project.CscXDocument
    {
        internal CscXDocInfo Info { get; private set; }
        [JsonProperty] public CscXDocWords Words { get; } = new CscXDocWords();
        [JsonProperty] public CscXDocFields Fields { get; } = new CscXDocFields();
        /// <summary>Locator results, as fields with alternatives.</summary>
        [JsonProperty] public CscXDocFields Locators { get; } = new CscXDocFields();
        [JsonProperty] public CscXDocAnnotations Annotations { get; } = new CscXDocAnnotations();
        [JsonProperty] public CscUsrStatistics UsrStatistics { get; } = new CscUsrStatistics();
        public CscXDocPages Pages { get; } = new CscXDocPages();
        public CscCDoc CDoc { get; private set; }
        /// <summary>Full path of the document file.</summary>
        public string FileName => Info.FileName;
        /// <summary>The text layers of the document: the OCR words, when there are any.</summary>
        public IReadOnlyCollection<CscXDocWords> Representations => Words.Count > 0 ? new[] { Words } : new CscXDocWords[0];
        public string ExtractionClass { get => Info.ExtractionClass; set => Info.ExtractionClass = value; }
        public bool Valid { get => Info.Valid; internal set => Info.Valid = value; }
        public bool Verified { get => Info.Verified; internal set => Info.Verified = value; }
        ICscXDocFields Project.CscXDocument.Fields => Fields;

        /// <summary>Raised when a field's (or its table's) stored state changes.</summary>
        public event Action<CscXDocField> FieldChanged;

        public bool get_ValidForInstance(int instance) => Info.get_ValidForInstance(instance);

        internal static CscXDocument Load(CscXDocInfo info)
        {
            var doc = CscJson.Read<CscXDocument>(info.FileName);
            doc.Info = info;
            for (var i = 0; i < doc.Words.Count; i++)
            {
                doc.Words[i].IndexOnDocument = i;
            }
            foreach (var field in doc.Fields.Concat(doc.Locators))
            {
                field.LinkContent(doc);
            }
            doc.LinkFields();
            for (var page = 0; page < info.PageCount; page++)
            {
                var words = new CscXDocWords();
                words.AddRange(doc.Words.Where(w => w.PageIndex == page));
                doc.Pages.Add(new CscXDocPage(words, info.get_ImageFilename(page), info.get_Rotation(page)));
            }
            doc.CDoc = new CscCDoc(doc.Pages);
            return doc;
        }

        internal void RaiseFieldChanged(CscXDocField field) => FieldChanged?.Invoke(field);

        /// <summary>The document and the folders above it are no longer verified.</summary>
        internal void Unverify()
        {
            Verified = false;
            Info.Folder.Unverify();
        }

        /// <summary>Gives the document the fields of a class: same-named fields keep their values, new ones start empty, the others go.</summary>
        internal void AlignFields(CscClass documentClass)
        {
            var old = Fields.ToList();
            Fields.Clear();
            foreach (var definition in documentClass.Fields)
            {
                var field = old.FirstOrDefault(f => string.Equals(f.Name, definition.Name, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                {
                    var model = string.IsNullOrEmpty(definition.TableModelName) ? null : documentClass.Project.TableModels.get_ItemByName(definition.TableModelName);
                    field = new CscXDocField { Name = definition.Name, Table = model == null ? null : new CscXDocTable { ColumnCount = model.ModelColumns.Count } };
                    field.LinkContent(this);
                }
                Fields.Add(field);
            }
            LinkFields();
        }

        private void LinkFields()
        {
            for (var i = 0; i < Fields.Count; i++)
            {
                Fields[i].Link(this, i);
            }
            for (var i = 0; i < Locators.Count; i++)
            {
                Locators[i].Link(this, i);
            }
        }
    }

    public partial class CscXDocFields : CscNamedList<CscXDocField>, ICscXDocFields
    {
        Project.CscXDocField ICscXDocFields.get_ItemByIndex(int index) => this[index];

        Project.CscXDocField ICscXDocFields.get_ItemByName(string name) => get_ItemByName(name);
    }

    public partial class CscXDocPages : List<CscXDocPage>
    {
    }

    public partial class CscXDocPage
    {
        internal CscXDocPage(CscXDocWords words, string image, int rotation)
        {
            Words = words;
            Image = image;
            Rotation = rotation;
        }

        /// <summary>The document's words on this page.</summary>
        public CscXDocWords Words { get; }
        /// <summary>Full path of the page image file.</summary>
        public string Image { get; }
        /// <summary>Quarter turns clockwise applied to the image file when it is loaded.</summary>
        public int Rotation { get; internal set; }
    }

    /// <summary>The images behind a document, one a page.</summary>
    public partial class CscCDoc
    {
        internal CscCDoc(IEnumerable<CscXDocPage> pages)
        {
            Pages = pages.Select(p => new CscCDocPage(p.Image, p.Rotation)).ToList();
        }

        public List<CscCDocPage> Pages { get; }

        public void UnloadImages() => Pages.ForEach(p => p.UnloadImage());
    }

    /// <summary>A page image file (PNG, TIFF or JPEG), loaded on first use and turned by the page's rotation.</summary>
    public partial class CscCDocPage
    {
        private static readonly RotateFlipType[] Turns = { RotateFlipType.RotateNoneFlipNone, RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate270FlipNone };
        private readonly int _rotation;
        private Image _image;

        internal CscCDocPage(string sourceFileName, int rotation)
        {
            SourceFileName = sourceFileName;
            _rotation = rotation;
        }

        public string SourceFileName { get; }
        public Image Image
        {
            get
            {
                if (_image == null)
                {
                    _image = Image.FromFile(SourceFileName);
                    _image.RotateFlip(Turns[_rotation]);
                }
                return _image;
            }
        }
        public int Width => Image.Width;
        public int Height => Image.Height;
        /// <summary>Dots per inch, from the image file.</summary>
        public int XResolution => (int)Math.Round(Image.HorizontalResolution);
        public int YResolution => (int)Math.Round(Image.VerticalResolution);

        public void UnloadImage()
        {
            _image?.Dispose();
            _image = null;
        }
    }

    public partial class CscXDocAnnotations : List<CscXDocAnnotation>
    {
        public void Remove(int index) => RemoveAt(index);
    }

    /// <summary>A note on a page; position in pixels of the page image.</summary>
    public partial class CscXDocAnnotation
    {
        public string Author { get; set; }
        public string TimeStamp { get; set; }
        public string Text { get; set; }
        public int PageIndex { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public enum CscXDocModuleStatistic { cscXDocMStatSSC }

    public partial interface CscUsrStatistic
    {
        CscXDocModuleStatistic Module { get; set; }
        string UserName { get; set; }
        /// <summary>"yyyyMMddHHmmss".</summary>
        string DateTime { get; set; }
        /// <summary>Milliseconds.</summary>
        int TimeSpan { get; set; }
        int Keystrokes { get; set; }
        CscFieldStatistics FieldStatistics { get; }
    }

    public partial class CscUsrStatisticClass : CscUsrStatistic
    {
        public CscXDocModuleStatistic Module { get; set; }
        public string UserName { get; set; }
        public string DateTime { get; set; }
        public int TimeSpan { get; set; }
        public int Keystrokes { get; set; }
        public CscFieldStatistics FieldStatistics { get; } = new CscFieldStatistics();
    }

    /// <summary>A document's user statistics, one entry per user session.</summary>
    public partial class CscUsrStatistics : List<CscUsrStatisticClass>
    {
        /// <summary>Replaces the entry at the index, or appends it when the index is the count.</summary>
        public void Update(int index, CscUsrStatistic statistic)
        {
            if (index == Count)
            {
                Add((CscUsrStatisticClass)statistic);
            }
            else
            {
                this[index] = (CscUsrStatisticClass)statistic;
            }
        }
    }

    /// <summary>Per-field statistics of a session; a table cell is recorded as "Field[row,column]".</summary>
    public partial class CscFieldStatistics : List<CscFieldStatistic>
    {
        /// <summary>The entry of the field, or null.</summary>
        public CscFieldStatistic get_ItemByName(string name) => Find(s => s.Name == name);

        public void SetUserChanged(string name, bool userChanged) => Entry(name).UserChanged = userChanged;

        public void SetCellUserChanged(CscXDocTableCell cell, bool userChanged) =>
            Entry($"{cell.Row.Table.Field.Name}[{cell.RowIndex},{cell.ColumnIndex}]").UserChanged = userChanged;

        public void SetTimeSpan(string name, int timeSpan) => Entry(name).TimeSpan = timeSpan;

        private CscFieldStatistic Entry(string name)
        {
            var entry = get_ItemByName(name);
            if (entry == null)
            {
                entry = new CscFieldStatistic { Name = name };
                Add(entry);
            }
            return entry;
        }
    }

    public partial class CscFieldStatistic
    {
        public string Name { get; set; }
        public bool UserChanged { get; set; }
        public int TimeSpan { get; set; }
        public int Keystrokes { get; set; }
    }
}
