/*
 * A validation field with the Standard style and no extra data; all of its values come from the
 * shared base constructor.
 */
using Galtarix.Cascade.Project;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class FieldStandard : FieldDef
    {
        public FieldStandard(CscValidationField validationField, CscFieldDefWrappper cscFieldDefWrappper)
            : base(validationField, cscFieldDefWrappper, FieldDefStyle.Standard)
        {
        }       

    }
}
