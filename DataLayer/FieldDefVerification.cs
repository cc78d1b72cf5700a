/*
 * Builds a verification field from a verification field definition and its wrapper, then
 * translates the project verification mode into the data layer's mode. The value is serialized
 * from the protected field under the name vermode and exposed through the property.
 */
using Galtarix.Cascade.Project;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class FieldDefVerification : FieldDef
    {
        [DataMember(Name = "vermode")]
        protected FieldDefVerificationMode _verificationMode;
        public FieldDefVerificationMode VerificationMode { get { return _verificationMode; } set { _verificationMode = value; } }

        public FieldDefVerification(CscVerificationField field, CscFieldDefWrappper fieldDefWrappper)
            : base(field, fieldDefWrappper)
        {
            VerificationMode = this.mapCscVerificationModeToGalnerelVerificationMode(field.VerificationMode);
        }

        /// <summary>
        /// Five project modes map by name; any other value falls back to NotShown instead of
        /// throwing, unlike the correction mode mapping.
        /// </summary>
        private FieldDefVerificationMode mapCscVerificationModeToGalnerelVerificationMode(Galtarix.Cascade.Project.CscVerificationMode cscVerificationMode)
        {
            switch (cscVerificationMode)
            {
                case CscVerificationMode.cscVFYNormal:
                    return FieldDefVerificationMode.Confirm;
                case CscVerificationMode.cscVFYNotChanged:
                    return FieldDefVerificationMode.ConfirmWithoutChange;
                case CscVerificationMode.cscVFYDoubleKeying:
                    return FieldDefVerificationMode.DoubleKeying;
                case CscVerificationMode.cscVFYDoubleKeyingBlind:
                    return FieldDefVerificationMode.DoubleKeyingBlind;
                case CscVerificationMode.cscVFYOnlyShown:
                    return FieldDefVerificationMode.OnlyShown;
                default:
                    return FieldDefVerificationMode.NotShown;
            }
        }
    }
}
