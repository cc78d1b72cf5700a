using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// A field shown as a check box.
    /// </summary>
    [DataContract]
    public class FieldCheckBox : FieldDef
    {
        public FieldCheckBox(CscValidationField validationField, CscFieldDefWrappper cscFieldDefWrappper)
            : base(validationField, cscFieldDefWrappper, FieldDefStyle.Checkbox)
        {
        }
    }
}
