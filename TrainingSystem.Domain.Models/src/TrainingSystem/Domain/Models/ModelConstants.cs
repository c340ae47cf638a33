/*
 * Exposes a shared logger for the models, built from the configured log factory.
 */
using Microsoft.Extensions.Logging;
using Common.Configuration;

namespace TrainingSystem.Domain.Models
{
    internal static class ModelConstants
    {
        static ILogger theLog;
        public static ILogger LOG
        {
            get
            {
                // Rebuilt on every read while a factory exists; otherwise returns the last logger,
                // which may be null.
                if (null != ConfigurationConstants.LOG_FACTORY)
                {
                    theLog = ConfigurationConstants.LOG_FACTORY.CreateLogger("TrainingService.Domain.Models");
                }
                return theLog;

            }

        }
    }
}
