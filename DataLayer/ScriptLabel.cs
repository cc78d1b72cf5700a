/*
 * Script component for labels, carrying the owning field name and an HTML colour string that
 * starts empty.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class ScriptLabel : ScriptBaseComponent
    {
        [DataMember(Name = "fieldName")]
        public string FieldName { get; private set; }

        [DataMember(Name = "frClr")]
        public string ForeColor { get; set; }

        /// <summary>
        /// All public constructors route here: field labels use the field name as both name and
        /// FieldName, plain validation labels get a null FieldName, and verification labels take it
        /// from the caller.
        /// </summary>
        private ScriptLabel(string name, string fieldName, string text) : base(name, text)
        {
            FieldName = fieldName;
            ForeColor = string.Empty;
        }

        public ScriptLabel(CscValidationFieldLabel cscFieldLabel)
            : this(cscFieldLabel.FieldName, cscFieldLabel.FieldName, cscFieldLabel.Text)
        {
        }

        public ScriptLabel(CscValidationLabel cscLabel)
            : this(cscLabel.Name, null, cscLabel.Text)
        {
        }

        public ScriptLabel(CscVerificationLabel cscLabel, string fieldName)
            : this(cscLabel.Name, fieldName, cscLabel.Text)
        {
        }
    }
}
