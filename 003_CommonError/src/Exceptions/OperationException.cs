using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    public class OperationException : BaseErrorException
    {
        public OperationException(string message) : base(message) { }
        public OperationException(string message, Exception innerException) : base(message, innerException) { }
        public OperationException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions) { }
        public OperationException(IEnumerable<Exception> exceptions) : base(exceptions) { }
    }
}
