using System;
using System.Collections.Generic;

namespace Common.Error.Exceptions
{
    /// <summary>
    /// What was asked for does not exist (an empty answer from a server or a store).
    /// </summary>
    public class NotFoundException : BaseErrorException
    {
        public NotFoundException(string message) : base(message)
        {
        }

        public NotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public NotFoundException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions)
        {
        }
    }
}
