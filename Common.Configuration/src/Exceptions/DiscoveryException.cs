/*
 * Passes a message, and optionally a causing inner exception, straight to BaseErrorException,
 * adding no members of its own.
 */
using Common.Error.Exceptions;
using System;

namespace Common.Configuration.Exceptions
{
    public class DiscoveryException : BaseErrorException
    {
        
        public DiscoveryException(string message) : base(message)
        {

        }

        public DiscoveryException(String message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
