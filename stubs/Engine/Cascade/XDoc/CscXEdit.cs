// Stand-in for the capture engine's batch editing on the document model (Galtarix.Cascade.XDoc): pages moved, removed and turned, documents split, merged, moved and removed, folders created, moved, merged, split and removed; Save writes the new structure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtarix.Cascade.Project;

namespace Galtarix.Cascade.XDoc
{
    public partial class CscXFolder
    {
        /// <summary>Inserts a new folder at the index, named after its definition (the level below this one), its fields empty.</summary>
        public CscXFolder InsertFolder(int index, CscFolderDef definition)
        {
            CheckRange("Folder index", index, 0, Folders.Count);
            var folder = new CscXFolder { Displayname = definition.Name };
            folder.Fields.AddRange(definition.FolderFields.Select(f => new CscXFolderField { Name = f.Name }));
            Folders.Insert(index, folder);
            Root.Reindex();
            return folder;
        }

        /// <summary>Moves the folder under a folder of the level above, at the index among that folder's other sub folders.</summary>
        public void MoveTo(CscXFolder parent, int index)
        {
            if (parent.Level != Level - 1)
            {
                throw new ArgumentException($"A folder of level {Level} can only be put under a folder of level {Level - 1}.");
            }
            CheckRange("Folder index", index, 0, parent.Folders.Count(f => f != this));
            Parent.Folders.Remove(this);
            parent.Folders.Insert(index, this);
            Root.Reindex();
        }

        /// <summary>Removes the folder with its documents and sub folders; the root folder stays.</summary>
        public void Delete()
        {
            if (IsRootFolder)
            {
                throw new ArgumentException("The root folder cannot be removed.");
            }
            Parent.Folders.Remove(this);
            Parent.Root.Reindex();
        }

        /// <summary>Moves the documents and sub folders to the end of another folder of the same level, and removes this one.</summary>
        public void MergeInto(CscXFolder target)
        {
            MoveContent(target, 0);
            Delete();
        }

        /// <summary>Cuts the folder in two before its document at the index: a new folder after it takes those documents and the sub folders.</summary>
        public CscXFolder Split(int index, CscFolderDef definition)
        {
            if (IsRootFolder)
            {
                throw new ArgumentException("The root folder cannot be split.");
            }
            CheckRange("Document index", index, 1, DocInfos.Count - 1);
            var part = Parent.InsertFolder(Parent.Folders.IndexOf(this) + 1, definition);
            MoveContent(part, index);
            return part;
        }

        internal static void CheckRange(string what, int index, int min, int max)
        {
            if (index < min || index > max)
            {
                throw new ArgumentException($"{what} {index} is not in {min}..{max}.");
            }
        }

        /// <summary>Numbers the documents of the tree again and links folders and documents to their parents.</summary>
        internal void Reindex()
        {
            var next = 0;
            Link(null, null, ref next);
        }

        private void MoveContent(CscXFolder target, int index)
        {
            if (target == this || target.Level != Level)
            {
                throw new ArgumentException($"The content of a folder can only go to another folder of level {Level}.");
            }
            target.DocInfos.AddRange(DocInfos.Skip(index));
            DocInfos.RemoveRange(index, DocInfos.Count - index);
            target.Folders.AddRange(Folders);
            Folders.Clear();
            Root.Reindex();
        }
    }

    public partial class CscXDocInfo
    {
        /// <summary>Moves the document into a folder, at the index among that folder's other documents.</summary>
        public void MoveTo(CscXFolder folder, int index)
        {
            CscXFolder.CheckRange("Document index", index, 0, folder.DocInfos.Count(d => d != this));
            Folder.DocInfos.Remove(this);
            folder.DocInfos.Insert(index, this);
            folder.Root.Reindex();
        }

        public void Delete()
        {
            Folder.DocInfos.Remove(this);
            Folder.Root.Reindex();
        }

        /// <summary>Moves pages (in document order) to a document, this one too, at insertIndex among its pages without the moved ones.</summary>
        public void MovePages(int[] pageIndexes, CscXDocInfo target, int insertIndex)
        {
            var moved = PagesAt(pageIndexes);
            var rest = XDocument.Pages.Except(moved).ToList();
            var to = target == this ? rest : target.XDocument.Pages.ToList();
            CscXFolder.CheckRange("Insert index", insertIndex, 0, to.Count);
            to.InsertRange(insertIndex, moved);
            CscXDocument.Repaginate(new Dictionary<CscXDocument, List<CscXDocPage>> { [XDocument] = rest, [target.XDocument] = to });
        }

        public void DeletePages(int[] pageIndexes) =>
            CscXDocument.Repaginate(new Dictionary<CscXDocument, List<CscXDocPage>> { [XDocument] = XDocument.Pages.Except(PagesAt(pageIndexes)).ToList() });

        /// <summary>Cuts the document in two before the page: a new document of its class with its fields empty, after it in the folder, takes the pages from there on.</summary>
        public CscXDocInfo Split(int pageIndex)
        {
            CscXFolder.CheckRange("Page index", pageIndex, 1, PageCount - 1);
            var part = new CscXDocInfo { ExtractionClass = ExtractionClass, FileName = NewFileName(), Folder = Folder };
            part._document = XDocument.EmptyCopy(part);
            Folder.DocInfos.Insert(IndexInFolder + 1, part);
            CscXDocument.Repaginate(new Dictionary<CscXDocument, List<CscXDocPage>>
            {
                [XDocument] = XDocument.Pages.Take(pageIndex).ToList(),
                [part._document] = XDocument.Pages.Skip(pageIndex).ToList()
            });
            return part;
        }

        /// <summary>Appends the pages to another document; this document leaves its folder.</summary>
        public void MergeInto(CscXDocInfo target)
        {
            if (target == this)
            {
                throw new ArgumentException("A document cannot be merged into itself.");
            }
            CscXDocument.Repaginate(new Dictionary<CscXDocument, List<CscXDocPage>>
            {
                [target.XDocument] = target.XDocument.Pages.Concat(XDocument.Pages).ToList(),
                [XDocument] = new List<CscXDocPage>()
            });
        }

        /// <summary>Turns pages clockwise by quarter turns: the image and the positions on the page.</summary>
        public void Rotate(int[] pageIndexes, int quarterTurns) => XDocument.Rotate(PagesAt(pageIndexes), quarterTurns);

        internal void TakePages(List<CscXDocPage> pages)
        {
            _images = pages.Select(p => p.Image).ToList();
            _rotations = pages.Select(p => p.Rotation).ToList();
        }

        private List<CscXDocPage> PagesAt(int[] pageIndexes)
        {
            foreach (var index in pageIndexes)
            {
                CscXFolder.CheckRange("Page index", index, 0, PageCount - 1);
            }
            return XDocument.Pages.Where((p, i) => pageIndexes.Contains(i)).ToList();
        }

        /// <summary>A file beside this document's that no document of the batch uses and that does not exist.</summary>
        private string NewFileName()
        {
            var used = Folder.Root.AllDocInfos().Select(d => d.FileName).ToList();
            for (var n = 2; ; n++)
            {
                var file = Path.Combine(Path.GetDirectoryName(FileName), $"{Path.GetFileNameWithoutExtension(FileName)}_{n}{Path.GetExtension(FileName)}");
                if (!File.Exists(file) && !used.Contains(file))
                {
                    return file;
                }
            }
        }
    }

    public partial class CscXDocument
    {
        /// <summary>
        /// Gives each document its listed pages in order (its own or other listed documents' pages); a page brings its
        /// image, rotation, words and annotations. A field or cell keeps only words of its document and loses its
        /// position when its page leaves; a document left without pages leaves its folder.
        /// </summary>
        internal static void Repaginate(Dictionary<CscXDocument, List<CscXDocPage>> layout)
        {
            var old = layout.Keys.ToDictionary(d => d, d => d.Pages.ToList());
            var notes = layout.Keys.SelectMany(d => d.Annotations.Select(a => (Doc: d, Page: d.Pages.ElementAtOrDefault(a.PageIndex), Note: a))).ToList();
            foreach (var entry in layout)
            {
                CscXDocument doc = entry.Key;
                List<CscXDocPage> pages = entry.Value;
                doc.Pages.Clear();
                doc.Pages.AddRange(pages);
                doc.Words.Clear();
                doc.Annotations.Clear();
                doc.Annotations.AddRange(notes.Where(n => n.Doc == doc && n.Page == null).Select(n => n.Note));
                for (var i = 0; i < pages.Count; i++)
                {
                    foreach (var word in pages[i].Words)
                    {
                        word.PageIndex = i;
                        word.IndexOnDocument = doc.Words.Count;
                        doc.Words.Add(word);
                    }
                    foreach (var note in notes.Where(n => n.Page == pages[i]))
                    {
                        note.Note.PageIndex = i;
                        doc.Annotations.Add(note.Note);
                    }
                }
                var own = new HashSet<CscXDocWord>(doc.Words);
                foreach (var value in doc.Values())
                {
                    value.Words.RemoveAll(w => !own.Contains(w));
                    if (value.PageIndex >= 0)
                    {
                        value.PageIndex = pages.IndexOf(old[doc].ElementAtOrDefault(value.PageIndex));
                    }
                }
                doc.Store();
                if (pages.Count == 0)
                {
                    doc.Info.Folder.DocInfos.Remove(doc.Info);
                }
            }
            layout.Keys.First().Info.Folder.Root.Reindex();
        }

        /// <summary>A new document for the info with this document's fields, empty.</summary>
        internal CscXDocument EmptyCopy(CscXDocInfo info)
        {
            var doc = new CscXDocument { Info = info };
            foreach (var field in Fields)
            {
                var copy = new CscXDocField { Name = field.Name, Table = field.Table == null ? null : new CscXDocTable { ColumnCount = field.Table.ColumnCount } };
                copy.LinkContent(doc);
                doc.Fields.Add(copy);
            }
            doc.LinkFields();
            return doc;
        }

        internal void Rotate(List<CscXDocPage> pages, int quarterTurns)
        {
            foreach (var page in pages)
            {
                var index = Pages.IndexOf(page);
                int width = CDoc.Pages[index].Width, height = CDoc.Pages[index].Height;
                (int, int, int, int) Turn(int left, int top, int w, int h)
                {
                    for (int i = 0, pageWidth = width, pageHeight = height; i < quarterTurns; i++)
                    {
                        (left, top, w, h) = (pageHeight - top - h, left, h, w);
                        (pageWidth, pageHeight) = (pageHeight, pageWidth);
                    }
                    return (left, top, w, h);
                }
                foreach (var word in page.Words)
                {
                    (word.Left, word.Top, word.Width, word.Height) = Turn(word.Left, word.Top, word.Width, word.Height);
                }
                foreach (var note in Annotations.Where(a => a.PageIndex == index))
                {
                    (note.Left, note.Top, note.Width, note.Height) = Turn(note.Left, note.Top, note.Width, note.Height);
                }
                foreach (var value in Values().Where(v => v.PageIndex == index))
                {
                    (value.Left, value.Top, value.Width, value.Height) = Turn(value.Left, value.Top, value.Width, value.Height);
                }
                page.Rotation = (page.Rotation + quarterTurns) % 4;
            }
            Store();
        }

        /// <summary>Fields, locators and table cells.</summary>
        private IEnumerable<CscXDocValue> Values() =>
            Fields.Concat(Locators).SelectMany(f => new CscXDocValue[] { f }.Concat(f.Table?.Rows.SelectMany(r => r.Cells) ?? Enumerable.Empty<CscXDocValue>()));

        /// <summary>The info's images and rotations and the page images follow the pages.</summary>
        private void Store()
        {
            Info.TakePages(Pages);
            CDoc?.UnloadImages();
            CDoc = new CscCDoc(Pages);
        }
    }
}
