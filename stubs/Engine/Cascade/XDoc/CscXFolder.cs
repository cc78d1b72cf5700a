// Stand-in for the capture engine's batch folder tree (Galtarix.Cascade.XDoc.CscXFolder, CscXDocInfo): one folder file with the folders, folder fields and document infos of a batch; each document lives in its own file (see stubs/Engine/FORMAT.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtarix.Cascade.Project;
using Newtonsoft.Json;

namespace Galtarix.Cascade.XDoc
{
    /// <summary>
    /// A folder of a batch. Documents are numbered in pre-order over the whole tree (a folder's own documents,
    /// then its sub folders'), from 0; a folder's documents and its subtree's are contiguous in that order.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class CscXFolder : Project.CscXFolder
    {
        internal CscXFolder Parent { get; private set; }
        [JsonProperty] public string Displayname { get; set; }
        [JsonProperty] public bool Verified { get; internal set; }
        [JsonProperty] public CscXFolderFields Fields { get; } = new CscXFolderFields();
        [JsonProperty] public CscList<CscXFolder> Folders { get; } = new CscList<CscXFolder>();
        [JsonProperty] public List<CscXDocInfo> DocInfos { get; } = new List<CscXDocInfo>();
        [JsonProperty] public CscXFolderStatistic ActiveSessionStatistics { get; } = new CscXFolderStatistic();
        /// <summary>Root folder: 0.</summary>
        public int Level => Parent == null ? 0 : Parent.Level + 1;
        public bool IsRootFolder => Parent == null;
        /// <summary>Global index of the folder's first document.</summary>
        public int NextGlobalDocIndex { get; private set; }
        ICscXFolderFields Project.CscXFolder.Fields => Fields;

        /// <summary>Raised when a folder field's stored state changes.</summary>
        public event Action<CscXFolderField> FieldChanged;

        public static CscXFolder Load(string folderFile)
        {
            var root = CscJson.Read<CscXFolder>(folderFile);
            var next = 0;
            root.Link(null, Path.GetDirectoryName(Path.GetFullPath(folderFile)), ref next);
            return root;
        }

        /// <summary>Writes every loaded document to its file and the folder tree to <paramref name="folderFile"/>.</summary>
        public void Save(string folderFile)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(folderFile));
            foreach (var info in AllDocInfos())
            {
                info.Save(dir);
            }
            CscJson.Write(folderFile, this);
        }

        /// <summary>Valid when its fields, its documents (for the document instance) and its sub folders are; folder fields have one validity for all folder instances.</summary>
        public bool get_ValidForInstance(int folderInstance, int documentInstance) =>
            Fields.All(f => f.Valid)
            && DocInfos.All(d => d.get_ValidForInstance(documentInstance))
            && Folders.All(f => f.get_ValidForInstance(folderInstance, documentInstance));

        public CscXDocInfo GetDocInfoByGlobalIndex(int globalIndex) => Root.AllDocInfos().ElementAt(globalIndex);

        public int GetTotalDocumentCount() => AllDocInfos().Count();

        public int GetInvalidDocumentCount(int instance) => AllDocInfos().Count(d => !d.get_ValidForInstance(instance));

        public int GetNotVerifiedDocumentCount() => AllDocInfos().Count(d => !d.Verified);

        internal CscXFolder Root => Parent == null ? this : Parent.Root;

        /// <summary>The documents of the subtree in global order.</summary>
        internal IEnumerable<CscXDocInfo> AllDocInfos() => DocInfos.Concat(Folders.SelectMany(f => f.AllDocInfos()));

        internal void RaiseFieldChanged(CscXFolderField field) => FieldChanged?.Invoke(field);

        /// <summary>The folder and the folders above it are no longer verified.</summary>
        internal void Unverify()
        {
            for (var folder = this; folder != null; folder = folder.Parent)
            {
                folder.Verified = false;
            }
        }

        private void Link(CscXFolder parent, string dir, ref int nextDocIndex)
        {
            Parent = parent;
            NextGlobalDocIndex = nextDocIndex;
            for (var i = 0; i < Fields.Count; i++)
            {
                Fields[i].Link(this, i);
            }
            foreach (var info in DocInfos)
            {
                info.Link(this, dir, nextDocIndex++);
            }
            foreach (var folder in Folders)
            {
                folder.Link(this, dir, ref nextDocIndex);
            }
        }
    }

    public partial class CscXFolderFields : CscNamedList<CscXFolderField>, ICscXFolderFields
    {
        Project.CscXFolderField ICscXFolderFields.get_ItemByName(string name) => get_ItemByName(name);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class CscXFolderStatistic
    {
        [JsonProperty] public CscFieldStatistics XFolderFieldStatistics { get; } = new CscFieldStatistics();
    }

    /// <summary>
    /// What the folder file keeps of a document (class, name, page images, validity, verification, xvalues,
    /// session statistics), so it is known without loading the document; XDocument loads the document file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class CscXDocInfo
    {
        [JsonProperty("File")] private string _file;
        [JsonProperty("Images")] private List<string> _imageFiles = new List<string>();
        [JsonProperty("Rotations")] private List<int> _rotations;
        [JsonProperty("ValidForInstance")] private List<bool> _validForInstance = new List<bool>();
        [JsonProperty("ActiveSessionStatistics")] private CscUsrStatisticClass _activeSessionStatistics = new CscUsrStatisticClass();
        private List<string> _images = new List<string>();
        private CscXDocument _document;

        internal CscXFolder Folder { get; private set; }
        /// <summary>Full path of the document file.</summary>
        public string FileName { get; private set; }
        public int GlobalIndex { get; private set; }
        public int IndexInFolder => Folder.DocInfos.IndexOf(this);
        [JsonProperty] public string ExtractionClass { get; set; }
        [JsonProperty] public string Displayname { get; set; }
        [JsonProperty] public bool Valid { get; internal set; }
        [JsonProperty] public bool Verified { get; internal set; }
        [JsonProperty] public bool IsPageStructureReadOnly { get; set; }
        [JsonProperty] public CscXValues XValues { get; } = new CscXValues();
        public CscUsrStatistic ActiveSessionStatistics => _activeSessionStatistics;
        public int PageCount => _images.Count;
        public bool IsDocumentLoaded => _document != null;
        /// <summary>The document, loaded from its file on first use.</summary>
        public CscXDocument XDocument => _document ?? (_document = CscXDocument.Load(this));
        public int CorrectionFieldsCount => XDocument.Fields.Count(f => f.ShowInCorrection);

        /// <summary>Full path of a page image.</summary>
        public string get_ImageFilename(int pageIndex) => _images[pageIndex];

        /// <summary>Quarter turns clockwise of a page image (none when not stored).</summary>
        internal int get_Rotation(int pageIndex) => _rotations != null && pageIndex < _rotations.Count ? _rotations[pageIndex] : 0;

        public bool get_ValidForInstance(int instance) => instance >= 0 && instance < _validForInstance.Count && _validForInstance[instance];

        internal void SetValidForInstance(int instance, bool valid)
        {
            while (_validForInstance.Count <= instance)
            {
                _validForInstance.Add(false);
            }
            _validForInstance[instance] = valid;
        }

        internal void Link(CscXFolder folder, string dir, int globalIndex)
        {
            Folder = folder;
            GlobalIndex = globalIndex;
            if (dir == null)
            {
                return;
            }
            FileName = CscJson.Resolve(dir, _file);
            _images = _imageFiles.Select(i => CscJson.Resolve(dir, i)).ToList();
        }

        /// <summary>Writes the loaded document; the folder file keeps paths relative to its directory.</summary>
        internal void Save(string dir)
        {
            if (_document != null)
            {
                CscJson.Write(FileName, _document);
            }
            _file = CscJson.Relative(dir, FileName);
            _imageFiles = _images.Select(i => CscJson.Relative(dir, i)).ToList();
        }
    }

    /// <summary>Named string values kept with a document info.</summary>
    public partial class CscXValues : Dictionary<string, string>
    {
        public bool get_ItemExists(string key) => ContainsKey(key);

        /// <summary>The value, or an empty string when the key is absent.</summary>
        public string get_Item(string key) => TryGetValue(key, out var value) ? value : string.Empty;

        public void Set(string key, string value) => this[key] = value;

        public void Delete(string key) => Remove(key);
    }
}
