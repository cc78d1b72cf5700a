using System;

namespace Galtarix.GALNEREL.Common
{
    /// <summary>
    /// An error with a numeric code that the service layer hands on to the client.
    /// </summary>
    public class DataException : Exception
    {
        public int Code { get; }

        public DataException(int code, string message)
            : base(message)
        {
            Code = code;
        }

        public DataException(int code, string message, Exception inner)
            : base(message, inner)
        {
            Code = code;
        }
    }
}
