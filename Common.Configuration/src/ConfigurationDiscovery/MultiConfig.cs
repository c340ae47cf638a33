using Common.Configuration.Exceptions;
using Common.Configuration.Interfaces;
using Common.Error;
using System;
using System.Collections.Generic;

namespace Common.Configuration.ConfigurationDiscovery
{
    /// <summary>
    /// Multi configuration discovery.
    /// You must initialized with the discovery you want set.
    /// </summary>
    public class MultiConfig : List<IConfigurationDiscovery>, IConfigurationDiscovery
    {
        private IConfigurationDiscovery _discoveryUsed;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configurationDiscoveries"></param>
        public MultiConfig(IEnumerable<IConfigurationDiscovery> configurationDiscoveries) : base(configurationDiscoveries)
        {
            // if you want to have a default way to add the config you can do it in a descendent of this class.
            // or... you can add it when you create the multi config.

            // of course if no discovery type is added then you won't get anywhere
            // so no defaults here.
        }

        /// <summary>
        /// Discover the configuration.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DiscoveryException">Thrown when the multidiscovery has empty discovery.</exception>
        public ConfigurationConstants.ConfigurationEnum DiscoverConfiguration()
        {
            // This value is never returned as is: a discovery either overwrites it or an exception
            // is thrown.
            ConfigurationConstants.ConfigurationEnum ret = ConfigurationConstants.ConfigurationEnum.Development;

            bool foundConfig = false;

            Validation.Ck(x =>
            {
                // An empty list throws before any discovery is tried.
                x.NullOrEmptyContainer("The configurations, in this configuration discovery was empty or null. Have you registered the configurations in the SysInit?", this);
            });

            // List order is priority. The first discovery that returns without throwing wins, and
            // later ones never run.
            foreach (var discovery in this)
            {
                try
                {
                    ret = discovery.DiscoverConfiguration();
                    // Remembered for ToString only. A later call that fails keeps the earlier
                    // value.
                    _discoveryUsed = discovery;
                    foundConfig = true;
                    break;
                }
                catch (Exception ex)
                {
                    // The failure is reported and the next discovery is tried, unless the handler
                    // rethrows, which ends the search.
                    ConfigurationConstants.ERROR_HANDLER.MultiConfigHandleError(discovery.GetType().Name, ex);
                }
            }

            if (!foundConfig)
            {
                throw new DiscoveryException("None of the configuration discoveries could work out the configuration.");
            }

            return ret;
        }

        /// <summary>
        /// To stirng.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"Multi discovery used {(_discoveryUsed != null ? _discoveryUsed.ToString() : string.Empty)}";
        }
    }
}
