/*
 * Extends BaseErrorHandler for startup errors. It takes the base result and upgrades it to Fatal
 * for three recognised exception messages. It also offers discovery helpers: one logs warnings for
 * a DiscoveryException, and the other wraps any exception into a DiscoveryException.
 */
using Common.Error;
using Common.Error.Exceptions;
using Common.Configuration.Exceptions;

using Microsoft.Extensions.Logging;

using System;
using System.Security;
using System.IO;

namespace Common.Configuration
{
    public class ConfigurationErrorHandler : BaseErrorHandler
    {
        /// <summary>
        /// Passes the logger available at construction time, which is null until a logger factory
        /// has been set.
        /// </summary>
        public ConfigurationErrorHandler() : base(ConfigurationConstants.LOG)
        {
        }
        public override ErrorConstants.RetValEnum DefaultHandleError(Exception E)
        {
            ErrorConstants.RetValEnum retVal = base.DefaultHandleError(E);
            System.IO.IOException IOE = E as System.IO.IOException;
            System.ArgumentException AE = E as System.ArgumentException;
            System.IO.FileNotFoundException FE = E as System.IO.FileNotFoundException;

            // Matching is done on message text. Only these three cases change the result; every
            // other exception keeps the base result.
            if (AE != null && AE.Message.Contains("AddDbContext was called with configuration") && AE.Message.Contains("should declare a constructor that accepts a DbContextOptions<SandboxContext>"))
            {
                retVal = ErrorConstants.RetValEnum.Fatal;
            }
            else if (IOE != null && IOE.Message.Contains(": Failed to bind to address"))
            {
                ConfigurationConstants.LOG.LogError("Could not start the service. Address/port is already used. Is Internet Express running or the app already running? Exiting.");
                retVal = ErrorConstants.RetValEnum.Fatal;
            }
            else if (FE != null && FE.Message.Contains("Could not load file or assembly"))
            {
                retVal = ErrorConstants.RetValEnum.Fatal;
            }
            return retVal;
        }
        internal void MultiConfigHandleError(string configDiscoveryName, Exception E)
        {
            if(E is DiscoveryException)
            {
                string warn = "WARNING: Configuration discovery " + configDiscoveryName + " failed, trying the next configuration discovery.";
                // Warnings are written only if this handler received a logger at construction, and
                // they go through the current ConfigurationConstants.LOG.
                if (_logger != null)
                {
                    ConfigurationConstants.LOG.LogWarning(warn);
                    ConfigurationConstants.LOG.LogWarning(E.GetExceptionError());
                }
            }
        }
        /// <summary>
        /// Never returns. A SecurityException gets its own message, and every exception is kept as
        /// the inner exception.
        /// </summary>
        internal ErrorConstants.RetValEnum DiscoveryErrorHandle(Exception E)
        {
            if(E is SecurityException)
            {
                throw new DiscoveryException("Security problem in discovery of configuration.",E);
            }
            throw new DiscoveryException("Exception during configuration discovery.",E);
        }
    }
}
