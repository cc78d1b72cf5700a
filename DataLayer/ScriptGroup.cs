/*
 * Script component for a validation group, taking the group's name and text; groups start
 * expanded, which the expand and collapse methods check against.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class ScriptGroup : ScriptBaseComponent
    {
        [DataMember(Name = "isExpanded")]
        public bool IsExpanded { get; set; }

        public ScriptGroup(CscValidationGroup cscGroup)
            : base(cscGroup.Name, cscGroup.Text)
        {
            IsExpanded = true;
        }
    }
}
