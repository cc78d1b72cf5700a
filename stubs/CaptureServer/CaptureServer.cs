// Stand-in for the capture server that stores batches: a batch store on disk, <store>/batches/<Id>/Batch.json (metadata) and Folder.json (the folder tree).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Newtonsoft.Json;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;
using CscXFolder = Galtarix.Cascade.XDoc.CscXFolder;

namespace Galtarix.CaptureServer
{
    /// <summary>
    /// Lists, opens (locks) and closes the batches of a store folder. A batch waits in the queue of its login module
    /// while it is Ready or Suspended; its batch fields are the root folder's fields.
    /// </summary>
    public class CaptureServer : IBackendDataLayer
    {
        private const string Ready = "Ready", Open = "Open", Suspended = "Suspended";
        private readonly string _batchesFolder;
        private readonly object _sync = new object();

        public CaptureServer(string storeFolder)
        {
            _batchesFolder = Path.Combine(Path.GetFullPath(storeFolder), "batches");
        }

        public BackendBatchList GetBatchList(BackendLoginToken loginToken, BatchFilter filter)
        {
            var list = new BackendBatchList();
            list.ExtraData.Add("priority", "Priority");
            list.ExtraData.Add("created", "Created");
            list.ExtraData.Add("scanUser", "Scan user");
            list.Batches.AddRange(Queue(loginToken, true, filter).Select(Token));
            return list;
        }

        public BackendBatchToken OpenBatch(BackendLoginToken loginToken, string batchId, out CscXFolder rootFolder, out BatchChangesInfo changesInfo)
        {
            var batch = Update(batchId, b =>
            {
                if (b.LockedBy != null && b.LockedBy != loginToken.UserName)
                    throw new ApplicationException($"Batch '{batchId}' is locked by {b.LockedBy}.");
                if (!InModule(b, loginToken) || b.State != Ready && b.State != Suspended && b.State != Open)
                    throw new ApplicationException($"Batch '{batchId}' ({b.State}, {b.Module}) is not waiting in the {loginToken.LoginModule} queue.");
                b.State = Open;
                b.LockedBy = loginToken.UserName;
            });
            rootFolder = CscXFolder.Load(FolderFile(batch));
            changesInfo = new BatchChangesInfo(loginToken.UserName, DateTime.Now);
            return Token(batch);
        }

        public BackendBatchToken GetNextBatch(BackendLoginToken loginToken, bool includeSuspended, BatchFilter filter, out CscXFolder rootFolder, out BatchChangesInfo changesInfo)
        {
            var next = Queue(loginToken, includeSuspended, filter).OrderBy(b => b.Priority).ThenBy(b => b.CreationDate).FirstOrDefault();
            if (next != null)
                return OpenBatch(loginToken, next.Id, out rootFolder, out changesInfo);
            rootFolder = null;
            changesInfo = null;
            return null;
        }

        public CscProject GetProject(BackendLoginToken loginToken, BackendBatchToken batchToken)
        {
            var batch = Read(batchToken.Id);
            return CscProject.Load(Path.Combine(batch.Folder, batch.Project));
        }

        public void SuspendBatch(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder rootFolder) => Close(batchToken, rootFolder, Suspended, null);

        public void CloseBatch(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder rootFolder) => Close(batchToken, rootFolder, "Completed", null);

        public void RejectBatch(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder rootFolder, string reason) => Close(batchToken, rootFolder, "Rejected", reason);

        public List<string> GetPublishedBatchClasses(BackendLoginToken loginToken) =>
            Batches().Select(b => b.BatchClass).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(c => c, StringComparer.OrdinalIgnoreCase).ToList();

        public List<string> GetBatchFieldNames(BackendLoginToken loginToken) =>
            Batches().SelectMany(b => Root(b).Fields.Select(f => f.Name)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        public List<string> GetBatchFieldValues(BackendLoginToken loginToken, string fieldName) =>
            Batches().Select(b => RootField(b, fieldName)).Where(v => !string.IsNullOrEmpty(v)).Distinct().OrderBy(v => v, StringComparer.OrdinalIgnoreCase).ToList();

        public void NotifyDocumentIsReclassified(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder, CscXDocument document, int globalIndex) =>
            Notify(loginToken, batchToken, "DocumentIsReclassified", Path.GetFileName(document.FileName), globalIndex);

        public void NotifyDocumentIsValid(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder, CscXDocument document, int globalIndex) =>
            Notify(loginToken, batchToken, "DocumentIsValid", Path.GetFileName(document.FileName), globalIndex);

        public void NotifyDocumentIsVerified(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder, CscXDocument document, int globalIndex) =>
            Notify(loginToken, batchToken, "DocumentIsVerified", Path.GetFileName(document.FileName), globalIndex);

        public void NotifyDocumentChanged(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXDocInfo docInfo) =>
            Notify(loginToken, batchToken, "DocumentChanged", Path.GetFileName(docInfo.FileName), docInfo.GlobalIndex);

        /// <summary>A folder has no document index: -1.</summary>
        public void NotifyFolderChanged(BackendLoginToken loginToken, BackendBatchToken batchToken, CscXFolder folder) =>
            Notify(loginToken, batchToken, "FolderChanged", folder.Displayname, -1);

        private void Notify(BackendLoginToken loginToken, BackendBatchToken batchToken, string kind, string item, int globalIndex) =>
            Update(batchToken.Id, b => b.Notifications.Add(string.Format(CultureInfo.InvariantCulture, "{0} | {1} | {2} | {3} | {4:s}", kind, item, globalIndex, loginToken.UserName, DateTime.Now)));

        /// <summary>Writes the folder tree and its loaded documents back, then the batch's new state; the lock is released.</summary>
        private void Close(BackendBatchToken batchToken, CscXFolder rootFolder, string state, string reason)
        {
            Update(batchToken.Id, b =>
            {
                rootFolder.Save(FolderFile(b));
                b.State = state;
                b.RejectReason = reason;
                b.ModInfo = batchToken.ModInfo;
                b.LockedBy = null;
            });
            batchToken.Status = state;
        }

        /// <summary>The module's waiting batches (Ready, and Suspended when asked) that pass every criterion of the filter.</summary>
        private IEnumerable<StoredBatch> Queue(BackendLoginToken loginToken, bool includeSuspended, BatchFilter filter)
        {
            var criteria = new List<XElement>();
            if (filter != null)
            {
                var xml = new StringBuilder();
                using (var writer = XmlWriter.Create(xml))
                {
                    filter.WriteXml(writer);
                }
                criteria = XDocument.Parse(xml.ToString()).Root.Elements("FilterCriteria").ToList();
            }
            return Batches().Where(b => InModule(b, loginToken) && (b.State == Ready || includeSuspended && b.State == Suspended) && criteria.All(c => Matches(b, c)));
        }

        private bool Matches(StoredBatch batch, XElement criterion)
        {
            var op = (string)criterion.Element("Operator");
            var values = criterion.Descendants("Value").Select(v => v.Value).ToList();
            var value = values[0];
            switch ((string)criterion.Element("Name"))
            {
                case "Batch class":
                    return values.Any(v => string.Equals(batch.BatchClass, v, StringComparison.OrdinalIgnoreCase));
                case "Status":
                    return string.Equals(batch.State, value, StringComparison.OrdinalIgnoreCase);
                case "Priority":
                    return Compare(op, batch.Priority.CompareTo(int.Parse(value, CultureInfo.InvariantCulture)));
                case "Has error":
                    return batch.HasError == (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
                case "Batch creation date/time":
                    var date = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    return op == "Same date as" ? batch.CreationDate.Date == date.Date : Compare(op, batch.CreationDate.CompareTo(date));
                case "Reserved01":
                    return (batch.Reserved01 & int.Parse(value, CultureInfo.InvariantCulture)) != 0;
                case "Batch name":
                    return Compare(op, batch.Name, value);
                case "Station ID":
                    return Compare(op, batch.StationId, value);
                case "Scan user":
                    return Compare(op, batch.ScanUser, value);
                case "Scan station ID":
                    return Compare(op, batch.ScanStationId, value);
                default: // "Batch field"
                    return Compare(op, RootField(batch, (string)criterion.Element("BatchField")), value);
            }
        }

        /// <summary>String operators, case-insensitive.</summary>
        private static bool Compare(string op, string text, string value)
        {
            text = text ?? string.Empty;
            switch (op)
            {
                case "Contains":
                    return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                case "Starts with":
                    return text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                default:
                    return Compare(op, string.Compare(text, value, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>Equal to, Not equal to, Greater than, Less than on the sign of a comparison.</summary>
        private static bool Compare(string op, int order)
        {
            switch (op)
            {
                case "Equal to":
                    return order == 0;
                case "Not equal to":
                    return order != 0;
                case "Greater than":
                    return order > 0;
                default:
                    return order < 0;
            }
        }

        private static bool InModule(StoredBatch batch, BackendLoginToken loginToken) =>
            string.Equals(batch.Module, loginToken.LoginModule.ToString(), StringComparison.OrdinalIgnoreCase);

        private static BackendBatchToken Token(StoredBatch batch) => new BackendBatchToken
        {
            Id = batch.Id,
            Name = batch.Name,
            BatchClass = batch.BatchClass,
            Status = batch.State,
            ModInfo = batch.ModInfo,
            ExtraData =
            {
                ["priority"] = batch.Priority.ToString(CultureInfo.InvariantCulture),
                ["created"] = batch.CreationDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                ["scanUser"] = batch.ScanUser
            }
        };

        private static string FolderFile(StoredBatch batch) => Path.Combine(batch.Folder, "Folder.json");

        private static CscXFolder Root(StoredBatch batch) => CscXFolder.Load(FolderFile(batch));

        private static string RootField(StoredBatch batch, string fieldName) =>
            Root(batch).Fields.FirstOrDefault(f => string.Equals(f.Name, fieldName, StringComparison.OrdinalIgnoreCase))?.Text;

        private IEnumerable<StoredBatch> Batches() =>
            Directory.GetDirectories(_batchesFolder).Where(d => File.Exists(Path.Combine(d, "Batch.json")))
                .OrderBy(d => d, StringComparer.Ordinal).Select(d => Read(Path.GetFileName(d))).ToList();

        private StoredBatch Read(string id)
        {
            var folder = Path.Combine(_batchesFolder, id);
            if (!File.Exists(Path.Combine(folder, "Batch.json")))
                throw new ApplicationException($"Batch '{id}' does not exist.");
            var batch = JsonConvert.DeserializeObject<StoredBatch>(File.ReadAllText(Path.Combine(folder, "Batch.json")));
            batch.Id = id;
            batch.Folder = folder;
            return batch;
        }

        /// <summary>Reads the batch's metadata, changes it and writes it back, one change at a time.</summary>
        private StoredBatch Update(string id, Action<StoredBatch> change)
        {
            lock (_sync)
            {
                var batch = Read(id);
                change(batch);
                File.WriteAllText(Path.Combine(batch.Folder, "Batch.json"), JsonConvert.SerializeObject(batch, Newtonsoft.Json.Formatting.Indented));
                return batch;
            }
        }
    }

    /// <summary>A batch's Batch.json; Project is relative to the batch's folder.</summary>
    internal class StoredBatch
    {
        [JsonIgnore] public string Id, Folder;
        public string Name { get; set; }
        public string BatchClass { get; set; }
        public string Project { get; set; }
        public string Module { get; set; }
        public string State { get; set; }
        public int Priority { get; set; }
        public DateTime CreationDate { get; set; }
        public string StationId { get; set; }
        public string ScanUser { get; set; }
        public string ScanStationId { get; set; }
        public bool HasError { get; set; }
        public int Reserved01 { get; set; }
        public string LockedBy { get; set; }
        public string ModInfo { get; set; }
        public string RejectReason { get; set; }
        public List<string> Notifications { get; } = new List<string>();
    }
}
