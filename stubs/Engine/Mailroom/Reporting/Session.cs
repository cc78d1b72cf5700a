// Stand-in for the capture engine's reporting sessions (Galtarix.Mailroom.Reporting.Session): what a user's session reports is recorded in memory, nothing more.
using System.Collections.Generic;
using Galtarix.Cascade.XDoc;
using Galtarix.Reporting.Integration;

namespace Galtarix.Mailroom.Reporting.Session
{
    /// <summary>The reporting of one logged-in user; Entries holds what was reported, oldest first.</summary>
    public abstract class ReportingSession
    {
        protected ReportingSession(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }

        /// <summary>One line per report: "&lt;action&gt; &lt;document or folder&gt;[ &lt;details&gt;]".</summary>
        public List<string> Entries { get; } = new List<string>();

        public void CloseBatch(CscXFolder folder, BatchState state)
        {
            Record("CloseBatch", folder.Displayname, state.ToString());
        }

        protected void Record(string action, string target, params string[] details)
        {
            string detail = string.Join(" ", details).Trim();
            Entries.Add(action + " " + target + (detail.Length == 0 ? string.Empty : " " + detail));
        }
    }

    public class Validation : ReportingSession
    {
        public Validation(string userName) : base(userName)
        {
        }

        public void Validate(CscXDocument document, string reason, string comment)
        {
            Record("Validate", document.FileName, reason, comment);
        }

        /// <summary>The document's fields were shown to the user (masking applied).</summary>
        public void InitFields(CscXDocument document)
        {
            Record("InitFields", document.FileName);
        }
    }

    public class Verification : ReportingSession
    {
        public Verification(string userName) : base(userName)
        {
        }

        public void Verify(CscXDocument document)
        {
            Record("Verify", document.FileName);
        }
    }

    public class Correction : ReportingSession
    {
        public Correction(string userName) : base(userName)
        {
        }

        public void Correct(CscXDocument document)
        {
            Record("Correct", document.FileName);
        }
    }
}
