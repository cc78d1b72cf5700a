using System;
using Galtarix.GALNEREL.Common;

namespace Galtarix.GALNEREL.Services
{
    public partial class ServiceErrorHandler
    {
        /// <summary>
        /// The exception to throw for an error the client is told about with a code.
        /// </summary>
        public static Exception ProcessAndConvertException(int code, string message, Exception inner)
        {
            return new DataException(code, message, inner);
        }
    }
}
