// Stand-in for the capture engine's extracted values (Galtarix.Cascade.XDoc): document fields, folder fields, tables and cells with their text, validity, verification, position, words, characters and locator alternatives, as stored in the document and folder files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Galtarix.Cascade.XDoc
{
    /// <summary>Same values as Galtarix.Cascade.Project.CscExtractionFieldType.</summary>
    public enum CscExtractionFieldType { cscEXTFieldTypeText = 0, cscEXTFieldTypeTable = 1 }

    public partial interface ICscXDocVerificationItem
    {
        bool Verified { get; set; }
    }

    /// <summary>
    /// Stored state shared by fields, folder fields and table cells. Position is in pixels of the page image
    /// (PageIndex -1: no position). Every change of this state is reported through Changed().
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class CscXValue
    {
        [JsonProperty("Text")] private string _text = string.Empty;
        [JsonProperty("Valid")] private bool _valid;
        [JsonProperty("ErrorDescription")] private string _errorDescription = string.Empty;
        [JsonProperty("ForcedValid")] private bool _forcedValid;
        [JsonProperty("ForcedValidDescription")] private string _forcedValidDescription = string.Empty;
        [JsonProperty("PageIndex")] private int _pageIndex = -1;
        [JsonProperty("Left")] private int _left;
        [JsonProperty("Top")] private int _top;
        [JsonProperty("Width")] private int _width;
        [JsonProperty("Height")] private int _height;

        /// <summary>A new text is no longer forced valid.</summary>
        public virtual string Text
        {
            get => _text;
            set
            {
                if (_text != (value ?? string.Empty))
                {
                    ForcedValid = false;
                    ForcedValidDescription = string.Empty;
                }
                CscChange.Set(ref _text, value ?? string.Empty, Changed);
            }
        }
        public bool Valid { get => _valid; set => CscChange.Set(ref _valid, value, Changed); }
        public string ErrorDescription { get => _errorDescription; internal set => CscChange.Set(ref _errorDescription, value, Changed); }
        public bool ForcedValid { get => _forcedValid; internal set => CscChange.Set(ref _forcedValid, value, Changed); }
        public string ForcedValidDescription { get => _forcedValidDescription; internal set => CscChange.Set(ref _forcedValidDescription, value, Changed); }
        public int PageIndex { get => _pageIndex; set => CscChange.Set(ref _pageIndex, value, Changed); }
        public int Left { get => _left; set => CscChange.Set(ref _left, value, Changed); }
        public int Top { get => _top; set => CscChange.Set(ref _top, value, Changed); }
        public int Width { get => _width; set => CscChange.Set(ref _width, value, Changed); }
        public int Height { get => _height; set => CscChange.Set(ref _height, value, Changed); }

        internal abstract void Changed();

        internal void SetValidity(bool valid, string errorDescription)
        {
            Valid = valid;
            ErrorDescription = errorDescription;
        }

        internal void ForceValid(string description)
        {
            ForcedValid = true;
            ForcedValidDescription = description ?? string.Empty;
            SetValidity(true, string.Empty);
        }
    }

    /// <summary>A document value (field or cell): also the words it was read from; Modified is set by text and word changes.</summary>
    public abstract partial class CscXDocValue : CscXValue
    {
        [JsonProperty("Words")] private List<int> _wordIndexes = new List<int>();

        protected CscXDocValue()
        {
            Words = new CscXDocWords(this);
        }

        [JsonProperty] public bool Modified { get; set; }
        [JsonProperty] public bool ExtractionConfident { get; set; }
        public CscXDocWords Words { get; }

        public override string Text
        {
            get => base.Text;
            set
            {
                if (base.Text == (value ?? string.Empty))
                {
                    return;
                }
                base.Text = value;
                Modified = true;
            }
        }

        internal void LinkWords(CscXDocument doc) => Words.AddRange(_wordIndexes.Select(i => doc.Words[i]));

        [OnSerializing]
        private void StoreWordIndexes(StreamingContext context) => _wordIndexes = Words.Select(w => w.IndexOnDocument).ToList();
    }

    public partial class CscXDocField : CscXDocValue, Project.CscXDocField, ICscXDocVerificationItem, ICscNamed
    {
        [JsonProperty("Verified")] private bool _verified;

        public CscXDocField()
        {
            Chars = new CscXDocChars(this);
        }

        internal CscXDocument Document { get; private set; }
        public int Index { get; private set; }
        [JsonProperty] public string Name { get; internal set; }
        [JsonProperty] public string ValidatedText { get; internal set; } = string.Empty;
        /// <summary>Extraction confidence, 0..1.</summary>
        [JsonProperty] public double Confidence { get; set; }
        [JsonProperty] public bool ShowInCorrection { get; set; }
        [JsonProperty] public bool ForcedInCorrection { get; set; }
        [JsonProperty] public CscXDocChars Chars { get; }
        [JsonProperty] public CscXDocTable Table { get; internal set; }
        [JsonProperty] public CscXDocAlternatives Alternatives { get; } = new CscXDocAlternatives();
        /// <summary>A field marked unverified again takes the verification of its document and folders with it.</summary>
        public bool Verified
        {
            get => _verified;
            set
            {
                CscChange.Set(ref _verified, value, Changed);
                if (!value)
                {
                    Document?.Unverify();
                }
            }
        }
        public CscExtractionFieldType FieldType => Table != null ? CscExtractionFieldType.cscEXTFieldTypeTable : CscExtractionFieldType.cscEXTFieldTypeText;
        Project.CscExtractionFieldType Project.CscXDocField.FieldType => (Project.CscExtractionFieldType)FieldType;

        /// <summary>Setting text that differs from the characters drops the characters.</summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                if (Chars.Count > 0 && Chars.Text != base.Text)
                {
                    Chars.Clear();
                }
            }
        }

        internal void Link(CscXDocument doc, int index)
        {
            Document = doc;
            Index = index;
        }

        internal void LinkContent(CscXDocument doc)
        {
            LinkWords(doc);
            Table?.Link(this, doc);
        }

        /// <summary>The field's text follows its characters.</summary>
        internal void TakeTextFromChars() => base.Text = Chars.Text;

        /// <summary>A table field is valid when all its cells are (or it is forced valid).</summary>
        internal void TakeCellValidity()
        {
            var invalid = Table.Rows.SelectMany(r => r.Cells).FirstOrDefault(c => !c.Valid);
            if (!ForcedValid)
            {
                SetValidity(invalid == null, invalid?.ErrorDescription ?? string.Empty);
            }
        }

        internal override void Changed() => Document?.RaiseFieldChanged(this);
    }

    public partial class CscXDocWords : List<CscXDocWord>
    {
        private readonly CscXDocValue _owner;

        public CscXDocWords()
        {
        }

        internal CscXDocWords(CscXDocValue owner)
        {
            _owner = owner;
        }

        public void Append(CscXDocWord word)
        {
            Add(word);
            MarkModified();
        }

        public void Remove(int index)
        {
            RemoveAt(index);
            MarkModified();
        }

        private void MarkModified()
        {
            if (_owner != null)
            {
                _owner.Modified = true;
            }
        }
    }

    /// <summary>An OCR word of a page, in pixels of the page image.</summary>
    public partial class CscXDocWord
    {
        public string Text { get; set; }
        public int PageIndex { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>Position in CscXDocument.Words.</summary>
        [JsonIgnore] public int IndexOnDocument { get; internal set; }
    }

    public partial interface CscXDocChar
    {
        string Text { get; set; }
        double Conf { get; set; }
        bool IsRejected { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
    }

    public partial class CscXDocCharClass : CscXDocChar
    {
        public string Text { get; set; }
        public double Conf { get; set; }
        public bool IsRejected { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>The recognised characters of a field; changing them sets the field's text.</summary>
    public partial class CscXDocChars : List<CscXDocCharClass>
    {
        private readonly CscXDocField _field;

        internal CscXDocChars(CscXDocField field)
        {
            _field = field;
        }

        public bool HasRejected => this.Any(c => c.IsRejected);

        internal string Text => string.Concat(this.Select(c => c.Text));

        public void Append(CscXDocChar character)
        {
            Add((CscXDocCharClass)character);
            _field.TakeTextFromChars();
        }

        public void Remove(int index)
        {
            RemoveAt(index);
            _field.TakeTextFromChars();
        }
    }

    public partial class CscXDocAlternatives : List<CscXDocAlternative>
    {
    }

    /// <summary>A locator result: its text, confidence (0..1) and sub fields.</summary>
    public partial class CscXDocAlternative
    {
        public string Text { get; set; }
        public double Confidence { get; set; }
        public List<CscXDocSubField> SubFields { get; set; } = new List<CscXDocSubField>();
    }

    public partial class CscXDocSubField
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class CscXDocTable
    {
        internal CscXDocField Field { get; private set; }
        /// <summary>Cells of a new row.</summary>
        [JsonProperty] public int ColumnCount { get; set; }
        [JsonProperty] public CscXDocTableRows Rows { get; }
        public int Tag { get; set; }

        public CscXDocTable()
        {
            Rows = new CscXDocTableRows(this);
        }

        internal void Link(CscXDocField field, CscXDocument doc)
        {
            Field = field;
            foreach (var row in Rows)
            {
                row.Link(this, doc);
            }
        }

        /// <summary>
        /// Adds rows from the page's words below the table: the row at index Tag (else the first) gives the
        /// columns by its cells' horizontal bounds; words are grouped into lines, and lines end at a gap
        /// taller than two template rows.
        /// </summary>
        public void InterpolateFromFirstLine()
        {
            var template = Rows[Tag >= 0 && Tag < Rows.Count ? Tag : 0];
            var columns = template.Cells.Where(c => c.PageIndex >= 0 && c.Width > 0).ToList();
            if (columns.Count == 0)
            {
                return;
            }
            var page = columns[0].PageIndex;
            int left = columns.Min(c => c.Left), right = columns.Max(c => c.Left + c.Width);
            var rowHeight = columns.Max(c => c.Top + c.Height) - columns.Min(c => c.Top);
            var bottom = Rows.SelectMany(r => r.Cells).Where(c => c.PageIndex == page && c.Width > 0).Max(c => c.Top + c.Height);
            var words = Field.Document.Words
                .Where(w => w.PageIndex == page && w.Top >= bottom && w.Left + w.Width / 2 >= left && w.Left + w.Width / 2 <= right)
                .OrderBy(w => w.Top).ToList();
            while (words.Count > 0 && words[0].Top - bottom <= 2 * rowHeight)
            {
                var lineBottom = words[0].Top + words[0].Height;
                var line = words.TakeWhile(w => w.Top < (words[0].Top + lineBottom) / 2 + 1).OrderBy(w => w.Left).ToList();
                words.RemoveRange(0, line.Count);
                bottom = line.Max(w => w.Top + w.Height);
                var row = Rows.Append();
                for (var c = 0; c < template.Cells.Count && c < row.Cells.Count; c++)
                {
                    var bounds = template.Cells[c];
                    var cellWords = line.Where(w => bounds.Width > 0 && w.Left + w.Width / 2 >= bounds.Left && w.Left + w.Width / 2 <= bounds.Left + bounds.Width).ToList();
                    if (cellWords.Count > 0)
                    {
                        row.Cells[c].Fill(cellWords, page);
                    }
                }
            }
        }
    }

    public partial class CscXDocTableRows : List<CscXDocTableRow>
    {
        private readonly CscXDocTable _table;

        internal CscXDocTableRows(CscXDocTable table)
        {
            _table = table;
        }

        public CscXDocTableRow Append()
        {
            Insert(Count);
            return this[Count - 1];
        }

        /// <summary>Inserts an empty row at the index.</summary>
        public void Insert(int index)
        {
            var row = new CscXDocTableRow();
            for (var c = 0; c < _table.ColumnCount; c++)
            {
                row.Cells.Add(new CscXDocTableCell());
            }
            Insert(index, row);
            row.Link(_table, null);
            _table.Field?.Changed();
        }

        public void Remove(int index)
        {
            RemoveAt(index);
            _table.Field?.Changed();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class CscXDocTableRow
    {
        internal CscXDocTable Table { get; private set; }
        [JsonProperty] public List<CscXDocTableCell> Cells { get; } = new List<CscXDocTableCell>();
        public int Tag { get; set; }

        internal void Link(CscXDocTable table, CscXDocument doc)
        {
            Table = table;
            foreach (var cell in Cells)
            {
                cell.Row = this;
                if (doc != null)
                {
                    cell.LinkWords(doc);
                }
            }
        }
    }

    public partial class CscXDocTableCell : CscXDocValue
    {
        internal CscXDocTableRow Row { get; set; }
        [JsonProperty] public bool UserChanged { get; set; }
        public int RowIndex => Row.Table.Rows.IndexOf(Row);
        public int ColumnIndex => Row.Cells.IndexOf(this);

        public void AddWordData(CscXDocWord word) => Words.Append(word);

        /// <summary>Takes the text and bounds of words.</summary>
        internal void Fill(List<CscXDocWord> words, int page)
        {
            words.ForEach(AddWordData);
            Text = string.Join(" ", words.Select(w => w.Text));
            PageIndex = page;
            Left = words.Min(w => w.Left);
            Top = words.Min(w => w.Top);
            Width = words.Max(w => w.Left + w.Width) - Left;
            Height = words.Max(w => w.Top + w.Height) - Top;
        }

        internal override void Changed() => Row?.Table?.Field?.Changed();
    }

    public partial class CscXFolderField : CscXValue, Project.CscXFolderField, ICscXDocVerificationItem, ICscNamed
    {
        [JsonProperty("Verified")] private bool _verified;

        internal CscXFolder Folder { get; private set; }
        public int Index { get; private set; }
        [JsonProperty] public string Name { get; internal set; }
        [JsonProperty] public string ValidatedText { get; internal set; } = string.Empty;
        [JsonProperty] public bool UserChanged { get; set; }
        /// <summary>A field marked unverified again takes the verification of its folder and the folders above with it.</summary>
        public bool Verified
        {
            get => _verified;
            set
            {
                CscChange.Set(ref _verified, value, Changed);
                if (!value)
                {
                    Folder?.Unverify();
                }
            }
        }

        internal void Link(CscXFolder folder, int index)
        {
            Folder = folder;
            Index = index;
        }

        internal override void Changed() => Folder?.RaiseFieldChanged(this);
    }
}
