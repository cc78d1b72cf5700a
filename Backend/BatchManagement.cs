using System;
using System.Globalization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.Backend
{
    public static class BatchManagement
    {
        /// <summary>
        /// Records the close (mode, user, module and when the batch was opened) in modInfo and raises
        /// the project's batch close event for the root folder.
        /// </summary>
        public static void RaiseEventBatchClosed(BackendLoginToken loginToken, BatchChangesInfo changesInfo, CscProject project, Galtarix.Cascade.XDoc.CscXFolder rootFolder, CscBatchCloseMode mode, ref string modInfo)
        {
            modInfo = string.Format(CultureInfo.InvariantCulture, "{0} by {1} in {2} step {3} at {4:s}; opened by {5} at {6:s}",
                mode, loginToken.UserName, loginToken.LoginModule, loginToken.ModuleStep, DateTime.Now, changesInfo.OpenedBy, changesInfo.OpenedAt);
            project.ScriptFireBatchClose((Galtarix.Cascade.Project.CscXFolder)rootFolder, mode);
        }
    }
}
