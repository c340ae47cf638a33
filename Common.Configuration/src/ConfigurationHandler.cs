/*
 * Internal singleton that holds the one registered IDIConfiguration and the active configuration.
 * BaseSysInit calls it in this order: ActivateConfiguration, RegisterDIConfiguration, then
 * ConfigureSystem. Registration is set once, and ResetConfigurations can clear it.
 */
using Common.Error;
using Common.Configuration.Interfaces;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Common.Error.Exceptions;

using System.Collections.Concurrent;

namespace Common.Configuration
{
    sealed internal class ConfigurationHandler
    {
        static ConfigurationHandler theConfigurationHandler = null;
        static object theLock = new object();
        IDIConfiguration _configureDI = null;
        private ConfigurationHandler()
        {
        }
        /// <summary>
        /// Created lazily on the first call.
        /// </summary>
        internal static ConfigurationHandler GetTheInstance()
        {
            if (theConfigurationHandler == null)
            {
                theConfigurationHandler = new ConfigurationHandler();
            }
            return theConfigurationHandler;
        }
        internal bool HasRegisteredDIConfiguration
        {
            get
            {
                return _configureDI != null;
            }
        }
        /// <summary>
        /// The first registration wins. Later calls are ignored, even with a different
        /// configuration, and the null check runs only when nothing is registered yet.
        /// </summary>
        internal void RegisterDIConfiguration(IDIConfiguration DIConfiguration)
        {
            lock (theLock)
            {
                if (_configureDI == null)
                {
                    Validation.Ck(x => x.Null("The system configuration cannot be null.", DIConfiguration));
                    _configureDI = DIConfiguration;
                }
            }
        }
        internal void ActivateConfiguration(ConfigurationConstants.ConfigurationEnum inConfigurationToActivate)
        {
            lock (theLock)
            {
                // Updates both this handler's value and the copy in ConfigurationConstants.
                ConfigurationConstants.CurrentConfiguration = this.CurrentConfiguration = inConfigurationToActivate;
            }
        }
        internal ConfigurationConstants.ConfigurationEnum CurrentConfiguration { get; private set; }
        internal void ConfigureSystem(IServiceCollection serviceCollection)
        {
            // Skipped when nothing is registered or when the registered configuration reports it
            // is already configured.
            if (_configureDI != null && !_configureDI.SystemConfigured())
            {
                _configureDI.Configure(serviceCollection);
                ConfigurationConstants.LOG
                    .LogInformation("Solution Configuration: " + CurrentConfiguration.ToString()
                    + " being used, Dependency injection configured with: " + _configureDI.GetType().Name + "!");
            }
        }
        internal void ResetConfigurations()
        {
            lock (theLock)
            {
                // The registration is cleared only when a service collection has been recorded,
                // which BaseSysInit does before registering. Without one, _configureDI survives
                // the reset.
                if (ConfigurationConstants.DIServiceCollection != null)
                {
                   _configureDI = null;
                }
                ConfigurationConstants.ResetConfiguration();
                ConfigurationConstants.CurrentConfiguration = ConfigurationConstants.DEFAULT_CONFIGURATION;
            }
        }
    }
}
