/*
 * Describes a project validation method in serializable form: a base type holding the name, type
 * and whether empty input is allowed, and two subclasses that add regular-expression rules or
 * standard length and character rules. The KnownType attributes let the data contract serializer
 * write a subclass wherever a ValidationMethod is declared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    [KnownType(typeof(ValidationMethodRegularExp))]
    [KnownType(typeof(ValidationMethodStandard))]
    public class ValidationMethod
    {
        [DataMember(Name = "name")]
        public string Name { get; private set; }

        [DataMember(Name = "empty")]
        public bool AllowEmpty { get; private set; }

        [DataMember(Name = "type")]
        public ValidationMethodType Type { get; private set; }

        /// <summary>
        /// Not a data member, so it is set only in the constructor and never serialized.
        /// </summary>
        public bool IsSingleFieldMethod { get; }

        public ValidationMethod(ICscValidationMethod method, ValidationMethodType valType)
        {
            Name = method.Name;
            Type = valType;
            IsSingleFieldMethod = method.IsSingleFieldMethod;

            // AllowEmpty comes from whichever of the two interfaces the method implements, with
            // the standard one checked first; a method implementing neither keeps the default
            // false.
            var standardMethod = method as ICscStandardValidation;
            if (standardMethod != null)
            {
                AllowEmpty = standardMethod.AllowEmptyField;
            }
            else
            {
                var regexMethod = method as ICscRegExpValidation;
                if (regexMethod != null)
                {
                    AllowEmpty = regexMethod.AllowEmptyField;
                }
            }
        }
    }

    [DataContract]
    public class ValidationMethodRegularExp : ValidationMethod
    {
        [DataMember(Name = "error")]
        public string ErrorDescription { get; private set; }

        [DataMember(Name = "regexps")]
        public List<RegularExp> RegularExpressions { get; private set; }

        /// <summary>
        /// Only enabled expressions are copied, in source order: three expressions with the second
        /// one disabled give a two-entry list.
        /// </summary>
        public ValidationMethodRegularExp(CscRegExpValidation method)
            : base(method, ValidationMethodType.RegularExpression)
        {
            ErrorDescription = method.ErrorDescription;
            RegularExpressions = new List<RegularExp>();
            for (var i = 0; i < method.RegularExpressions.Count; i++)
            {
                if (method.RegularExpressions[i].Enabled)
                    RegularExpressions.Add(new RegularExp(method.RegularExpressions[i]));
            }
        }
    }

    [DataContract]
    public class ValidationMethodStandard : ValidationMethod
    {
        [DataMember(Name = "checkMin")]
        public bool CheckMin { get; private set; }

        [DataMember(Name = "checkMax")]
        public bool CheckMax { get; private set; }

        [DataMember(Name = "minChars")]
        public int MinChars { get; private set; }

        [DataMember(Name = "maxChars")]
        public int MaxChars { get; private set; }

        [DataMember(Name = "incChar")]
        public string IncludedChars { get; private set; }

        [DataMember(Name = "excChar")]
        public string ExcludedChars { get; private set; }

        [DataMember(Name = "checkInc")]
        public bool CheckIncludedChars { get; private set; }

        [DataMember(Name = "checkExc")]
        public bool CheckExcludedChars { get; private set; }

        /// <summary>
        /// Copies each length and character limit alongside its own check flag, both as stored on
        /// the project method.
        /// </summary>
        public ValidationMethodStandard(CscStandardValidation method)
            : base(method, ValidationMethodType.Standard)
        {
            CheckMin = method.CheckMinLength;
            CheckMax = method.CheckMaxLength;
            CheckIncludedChars = method.CheckAllowedCharacters;
            CheckExcludedChars = method.CheckDisallowedCharacters;
            MinChars = method.MinLength;
            MaxChars = method.MaxLength;
            IncludedChars = method.AllowedCharacters;
            ExcludedChars = method.DisallowedCharacters;
        }
    }
}
