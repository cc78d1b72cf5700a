/*
 * Script component for a validation or verification field, named by its field name with empty text
 * and adding no state of its own.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class ScriptField : ScriptBaseComponent
    {
        public ScriptField(CscValidationField cscField)
            : base(cscField.FieldName, string.Empty)
        {
        }

        public ScriptField(CscVerificationField cscField)
            : base(cscField.FieldName, string.Empty)
        {
        }
    }
}
