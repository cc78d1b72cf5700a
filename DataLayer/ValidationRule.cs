using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// A class validation rule the client can check itself: one validation method applied to one
    /// field.
    /// </summary>
    [DataContract]
    public class ValidationRule
    {
        [DataMember(Name = "name")]
        public string Name { get; private set; }

        [DataMember(Name = "field")]
        public string FieldName { get; private set; }

        [DataMember(Name = "method")]
        public string ValidationMethodName { get; private set; }

        public ValidationRule(CscValidationRule rule)
        {
            Name = rule.Name;
            FieldName = rule.DependentFields[0];
            ValidationMethodName = rule.ValidationMethod;
        }
    }
}
