/*
 * Tab entry with an empty name and the tab text, located through FindTab by its position on the
 * validation form.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class ScriptTab : ScriptBaseComponent
    {
        [DataMember(Name = "tab")]
        public int TabIndex { get; private set; }

        public ScriptTab(CscValidationTab cscTab)
            : base("", cscTab.Text)
        {
            TabIndex = cscTab.IndexOnValidationForm;
        }
    }
}
