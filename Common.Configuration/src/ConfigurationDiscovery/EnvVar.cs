using Common.Configuration.Interfaces;
using Common.Configuration.Exceptions;
using Common.Error;
using System;

namespace Common.Configuration.ConfigurationDiscovery
{
    /// <summary>
    /// Get the configuration from a single environmental variable that is already set up for
    /// configuration.
    /// </summary>
    public class EnvVar : IConfigurationDiscovery
    {
        private string _envVarName;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EnvVar() : this(ConfigurationConstants.SYS_CONFIG_ENV_VAR)
        { }

        /// <summary>
        /// Constructor taking a config env var name.
        /// </summary>
        /// <param name="configurationEnvVarName"></param>
        public EnvVar(string configurationEnvVarName)
        {
            // The variable name is checked at construction, but its value only at discovery, so
            // changes to the variable between calls are picked up.
            Validation.Ck(x =>
            {
                x.NullOrEmpty("Env var name required.", configurationEnvVarName);
            });
            _envVarName = configurationEnvVarName;
        }

        /// <summary>
        /// To string for debugging.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // purposeful ToString for use when debugging.
            return "Environmental variable discovery, using environmental variable: " + _envVarName;
        }

        /// <summary>
        /// Determine the configuration, throws on error.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DiscoveryException">Thrown when the configuration cannot be determined.</exception>
        public ConfigurationConstants.ConfigurationEnum DiscoverConfiguration()
        {
            ConfigurationConstants.ConfigurationEnum ret = ConfigurationConstants.DEFAULT_CONFIGURATION;

            string envConfig;
            try
            {
                envConfig = System.Environment.GetEnvironmentVariable(_envVarName);
                // An empty value and an unparseable value both throw inside the try.
                Validation.Ck(x =>
                {
                    x.NullOrEmpty($"The environmental variable: {_envVarName} returned an empty value.", envConfig);
                    x.True(new DiscoveryException($"Could not convert the configuration variable: {_envVarName} value: {envConfig} into a valid configuration. "), Enum.TryParse(envConfig, out ret));
                });
            }
            catch (Exception ex)
            {
                // If the handler does not rethrow, ret is returned. After a failed TryParse it
                // holds the enum's zero value, not DEFAULT_CONFIGURATION.
                ConfigurationConstants.ERROR_HANDLER.DiscoveryErrorHandle(ex);
            }
            return ret;
        }
    }
}
