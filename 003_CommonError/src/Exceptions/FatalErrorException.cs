using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    public class FatalErrorException : BaseErrorException
    {
        public FatalErrorException(string message) : base(message) { }
        public FatalErrorException(string message, Exception innerException) : base(message, innerException) { }
        public FatalErrorException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions) { }
        public FatalErrorException(IEnumerable<Exception> exceptions) : base(exceptions) { }
    }
}
