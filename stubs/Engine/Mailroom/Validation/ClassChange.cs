// Stand-in for the capture engine's reclassification commands and folder verification helper (Galtarix.Mailroom.BatchEditing.Validation.ChangeClass, Galtarix.Mailroom.ClientLogic.Validation.AfterReclassify, Galtarix.Mailroom.Common.modMain).
using System.Linq;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;

namespace Galtarix.Mailroom.BatchEditing.Validation
{
    public partial class ChangeClass
    {
        private readonly CscProject _project;

        public ChangeClass(CscProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Gives the document the class: fields of the same name keep their values, the class's other fields
        /// start empty, the rest are dropped; then validates it for the class. False for a class the project does not have.
        /// </summary>
        public bool Execute(CscXDocInfo docInfo, string className)
        {
            var documentClass = _project.FindClass(className);
            if (documentClass == null)
            {
                return false;
            }
            var doc = docInfo.XDocument;
            doc.ExtractionClass = documentClass.Name;
            doc.AlignFields(documentClass);
            documentClass.Validate(doc);
            return true;
        }
    }
}

namespace Galtarix.Mailroom.ClientLogic.Validation
{
    public partial class AfterReclassify
    {
        private readonly CscClass _class;

        public AfterReclassify(CscClass documentClass)
        {
            _class = documentClass;
        }

        /// <summary>Aligns the fields of a document whose class a script changed with that class.</summary>
        public void Execute(Galtarix.Cascade.XDoc.CscXDocument doc)
        {
            doc.AlignFields(_class);
            _class.UpdateValidity(doc);
        }
    }
}

namespace Galtarix.Mailroom.Common
{
    public static partial class modMain
    {
        /// <summary>Sets Verified of the folder's subtree bottom up, then of its ancestors.</summary>
        public static void VerifyFolderBottomUp(CscProject project, Galtarix.Cascade.XDoc.CscXFolder folder)
        {
            VerifySubtree(project, folder);
            for (var parent = folder.Parent; parent != null; parent = parent.Parent)
            {
                parent.Verified = IsVerified(project, parent);
            }
        }

        private static void VerifySubtree(CscProject project, Galtarix.Cascade.XDoc.CscXFolder folder)
        {
            folder.Folders.ForEach(f => VerifySubtree(project, f));
            folder.Verified = IsVerified(project, folder);
        }

        /// <summary>Verified when its sub folders, its documents and the folder fields its level's verification panel asks for are.</summary>
        private static bool IsVerified(CscProject project, Galtarix.Cascade.XDoc.CscXFolder folder) =>
            folder.Folders.All(f => f.Verified) && folder.DocInfos.All(d => d.Verified)
            && (project.get_FolderByLevel(folder.Level)?.FieldsVerified(folder) ?? folder.Fields.All(f => f.Verified));
    }
}
