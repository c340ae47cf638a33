using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    /// <summary>
    /// Failed validations that stop the operation: one with its cause, or several together.
    /// </summary>
    public class FatalValidationException : FatalErrorException
    {
        public FatalValidationException(string message) : base(message)
        {
        }

        public FatalValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public FatalValidationException(IEnumerable<Exception> exceptions) : base(exceptions)
        {
        }
    }
}
