/*
 * Builds a correction field from a plain project definition, keeping its correction limit and
 * translating the project's correction mode into the data layer's own mode enum.
 */
using Galtarix.Cascade.Project;
using System;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class FieldDefCorrection : FieldDef
    {
        [DataMember(Name = "limit")]
        public int CorrectionLimit { get; set; }

        [DataMember(Name = "mode")]
        public CorrectionFieldMode CorrectionMode;

        public FieldDefCorrection(CscFieldDef fieldDef)
            : base(fieldDef)
        {
            CorrectionMode = MapCorrectionMode(fieldDef.CorrectionMode);
            CorrectionLimit = fieldDef.CorrectionLimit;
        }

        /// <summary>
        /// The names do not line up one to one: single-key maps to Character and single-key-pattern
        /// maps to SingleKey. Any other mode throws ApplicationException, which aborts the
        /// constructor.
        /// </summary>
        public static CorrectionFieldMode MapCorrectionMode(CscCorrectionMode mode)
        {
            switch (mode)
            {
                case CscCorrectionMode.cscCorrectionBySingleKey:
                    return CorrectionFieldMode.Character;
                case CscCorrectionMode.cscCorrectionByFullKey:
                    return CorrectionFieldMode.FullKey;
                case CscCorrectionMode.cscCorrectionByProportion:
                    return CorrectionFieldMode.Proportion;
                case CscCorrectionMode.cscCorrectionBySingleKeyPattern:
                    return CorrectionFieldMode.SingleKey;
                default:
                    throw new ApplicationException();
            }

        }
    }
}
