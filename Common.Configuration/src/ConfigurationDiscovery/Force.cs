using Common.Configuration.Exceptions;
using Common.Configuration.Interfaces;

namespace Common.Configuration.ConfigurationDiscovery
{
    /// <summary>
    /// Just force the configuration to be your choice.
    /// </summary>
    public class Force : IConfigurationDiscovery
    {
        private ConfigurationConstants.ConfigurationEnum _configuration;

        /// <summary>
        /// Pass in the config to force.
        /// </summary>
        /// <param name="configuration"></param>
        public Force(ConfigurationConstants.ConfigurationEnum configuration)
        {
            // Discovery never throws, so in a MultiConfig this works as a final fallback. Placed
            // earlier in the list, it stops every later discovery from running.
            _configuration = configuration;
        }

        /// <summary>
        /// To string for debugging purposes.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Forced Configuration to {0}", this._configuration);
        }

        /// <summary>
        /// Will discover based on the forced value.
        /// </summary>
        /// <returns></returns>
        public ConfigurationConstants.ConfigurationEnum DiscoverConfiguration()
        {
            return _configuration;
        }
    }
}
