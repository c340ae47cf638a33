using Common.Configuration.Exceptions;
using Common.Configuration.Interfaces;
using Common.Error;
using Microsoft.Extensions.Hosting;
using System;

namespace Common.Configuration.ConfigurationDiscovery
{
    /// <summary>
    /// DotNetCore configuration discovery type.
    /// </summary>
    public class DotNetCoreConfig : IConfigurationDiscovery
    {
        private IHostEnvironment environment;

        /// <summary>
        /// Constructor will use the DI to get SDI.
        /// </summary>
        public DotNetCoreConfig(IHostEnvironment environment)
        {
            this.environment = environment;
            ValidateArgs();
        }
        /// <summary>
        /// Will discover the configuration based on the ASPNETCORE_ENVIRONMENT environment
        /// variable.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DiscoveryException">Thrown when the ASPNETCORE_ENVIRONMENT is not set.</exception>
        public ConfigurationConstants.ConfigurationEnum DiscoverConfiguration()
        {
            var ret = ConfigurationConstants.DEFAULT_CONFIGURATION;
            // EnvironmentName must match an enum member name, for example "Production". Any other
            // value throws rather than falling back to the default.
            if (!Enum.TryParse(environment.EnvironmentName, out ret))
            {
                throw new DiscoveryException("The value of the ASPNETCORE_ENVIRONMENT environment variable was either not set or not set to a valid system configuration.");
            }

            return ret;
        }

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.Null("Environment must not be null.", environment);
            });
        }
    }
}
