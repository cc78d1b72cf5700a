/*
 * Mini viewer entry keyed by the viewer's field name; its Refresh flag is cleared together with
 * the dirty state, so a returned clone keeps it while the live entry is reset.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class ScriptMiniViewer : ScriptBaseComponent
    {
        [DataMember(Name = "refresh")]
        public bool Refresh { get; set; }

        public ScriptMiniViewer(CscValidationViewer cscViewer)
            : base(cscViewer.FieldName, "")
        {
            Refresh = false;
        }

        public override void ResetDirty()
        {
            base.ResetDirty();
            Refresh = false;
        }
    }
}
