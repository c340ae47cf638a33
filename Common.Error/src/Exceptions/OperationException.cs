using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    /// <summary>
    /// An operation failed: a request to a server, a store or a service.
    /// </summary>
    public class OperationException : BaseErrorException
    {
        public OperationException(string message) : base(message)
        {
        }

        public OperationException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions)
        {
        }

        public OperationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
