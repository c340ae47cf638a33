/*
 * Declares a parsing exception derived from BaseErrorException; each constructor forwards its
 * arguments unchanged to the matching base constructor, so all behavior comes from that base
 * class.
 */
using Common.Error.Exceptions;
using System;
using System.Collections.Generic;

namespace Common.Utility.Exceptions
{
    public class UtilityParsingException : Error.Exceptions.BaseErrorException
    {
        public UtilityParsingException(IEnumerable< Exception> exceptions) : base(exceptions)
        {
        }

        public UtilityParsingException(string message) : base(message)
        {
        }

        public UtilityParsingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
