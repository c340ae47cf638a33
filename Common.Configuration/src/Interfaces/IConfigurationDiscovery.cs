using Common.Configuration.Model;

namespace Common.Configuration.Interfaces
{
    /// <summary>
    /// An interface for configuration discovery.
    /// </summary>
    public interface IConfigurationDiscovery
    {
        /// <summary>
        /// Discovers the configuration typically during the process execution.
        /// </summary>
        /// <returns></returns>
        ConfigurationConstants.ConfigurationEnum DiscoverConfiguration();
    }
}
