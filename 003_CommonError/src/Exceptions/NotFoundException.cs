using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    public class NotFoundException : BaseErrorException
    {
        public NotFoundException(string message) : base(message) { }
        public NotFoundException(string message, Exception innerException) : base(message, innerException) { }
        public NotFoundException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions) { }
        public NotFoundException(IEnumerable<Exception> exceptions) : base(exceptions) { }
    }
}
