/*
 * Wraps version info for a named system, giving the base the current configuration and configured
 * log level.
 */
using Common.Configuration;
using Common.Utility.Versioning;

namespace TrainingSystem.Domain.Configuration
{
    public class CurrentVersion : VersionInfo
    {
        public CurrentVersion(string system) : base(ConfigurationConstants.CurrentConfiguration, system, ConfigurationConstants.LOGLEVEL)
        {

        }
    }
}
