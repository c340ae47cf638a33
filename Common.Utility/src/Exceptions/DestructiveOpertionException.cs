/*
 * Defines an exception type derived from BaseErrorException whose three constructors pass an
 * exception collection, a message, or a message with an inner exception straight to the base
 * class, adding no state of its own.
 */
using Common.Error.Exceptions;
using System;
using System.Collections.Generic;

namespace Common.Utility.Exceptions
{
    public class DestructiveOpertionException : Error.Exceptions.BaseErrorException
    {
        public DestructiveOpertionException(IEnumerable< Exception> exceptions) : base(exceptions)
        {
        }

        public DestructiveOpertionException(string message) : base(message)
        {
        }

        public DestructiveOpertionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
