using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    public class ValidationException : BaseErrorException
    {
        public ValidationException(string message) : base(message) { }
        public ValidationException(string message, Exception innerException) : base(message, innerException) { }
        public ValidationException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions) { }
        public ValidationException(IEnumerable<Exception> exceptions) : base(exceptions) { }
    }
}
