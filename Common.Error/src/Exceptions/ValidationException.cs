using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    /// <summary>
    /// Failed validations: one with its cause, or several together.
    /// </summary>
    public class ValidationException : BaseErrorException
    {
        public ValidationException(string message) : base(message)
        {
        }

        public ValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ValidationException(IEnumerable<Exception> exceptions) : base(exceptions)
        {
        }
    }
}
