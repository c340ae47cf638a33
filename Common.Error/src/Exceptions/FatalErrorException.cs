using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    /// <summary>
    /// An error that stops the operation; Validation rethrows it as it is.
    /// </summary>
    public class FatalErrorException : BaseErrorException
    {
        public FatalErrorException(string message) : base(message)
        {
        }

        public FatalErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public FatalErrorException(IEnumerable<Exception> exceptions) : base(exceptions)
        {
        }
    }
}
