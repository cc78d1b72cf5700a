using System.Linq;
using System.Runtime.Serialization;
using Galtarix.Cascade.XDoc;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Content type that defines the search mode in the db window
    /// </summary>
    [DataContract]
    public enum SearchMode
    {
        /// <summary>
        /// text will be searched in all columns
        /// </summary>
        [EnumMember]
        SearchAllColumns = 0,

        /// <summary>
        /// text will be searched in columns
        /// </summary>
        [EnumMember]
        SearchPerColumn = 1
    }
    
    /// <summary>
    /// Available validation modes of a field
    /// </summary>
    [DataContract]
    public enum VerificationMode
    {
        /// <summary>
        /// The field is shown in the validation panel but cannot be swiched from none validated to validated
        /// </summary>
        [EnumMember]
        NotShown = 0,

        /// <summary>
        /// The field is shown and can be swiched from none validated to validated
        /// </summary>
        [EnumMember]
        Confirm = 1,

        /// <summary>
        /// The field is shown and can be swiched from none validated to validated without changing is value
        /// </summary>
        [EnumMember]
        ConfirmWithoutChange = 2,

        /// <summary>
        /// The field is shown double field can be only validated if both are the same
        /// </summary>
        [EnumMember]
        DoubleKeying = 3,

        /// <summary>
        /// The field is not shown and automatically interpreted as validated. The single fields must have the same value
        /// </summary>
        [EnumMember]
        DoubleKeyingBlind = 4,

        /// <summary>
        /// The field is shown once the verification is started and needs to be validated to continue verification
        /// </summary>
        [EnumMember]
        OnlyShown = 5,
    }

    /// <summary>
    /// The value of the validation
    /// </summary>
    [DataContract]
    public enum ValidationMethodType
    {
        /// <summary>
        /// Validated through a regular expression
        /// </summary>
        [EnumMember]
        RegularExpression = 1,
        /// <summary>
        /// Validated with a standard rule
        /// </summary>
        [EnumMember]
        Standard = 0
    }
}
