using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    public class FatalValidationException : FatalErrorException
    {
        public FatalValidationException(string message) : base(message) { }
        public FatalValidationException(string message, Exception innerException) : base(message, innerException) { }
        public FatalValidationException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions) { }
        public FatalValidationException(IEnumerable<Exception> exceptions) : base(exceptions) { }
    }
}
