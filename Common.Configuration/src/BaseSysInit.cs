/*
 * Runs one-time system startup under a lock. It checks its arguments, discovers which
 * configuration to use and loads the key/values. It then picks the DI configuration for that
 * configuration and has ConfigurationHandler activate, register and run it on the service
 * collection. Finally it builds the service provider into ConfigurationConstants.DI. Later calls
 * skip all of this and return the handler's current configuration, until ResetConfigurations
 * clears the registration.
 */
using Common.Configuration.Exceptions;
using Common.Configuration.Interfaces;
using Common.Configuration.Model;
using Common.Error.Exceptions;
using Common.Error;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using System;

namespace Common.Configuration
{
    public class BaseSysInit<TDIConfigurationSet> 
        where TDIConfigurationSet : DIConfigurationSet, new()
    {
        private static object theLock = new object();
        /// <summary>
        /// Static per closed generic type, and replaced on each full configuration run.
        /// </summary>
        protected static TDIConfigurationSet theDIConfigurationSet = null;

        public static void ResetConfigurations()
        {
            ConfigurationHandler.GetTheInstance().ResetConfigurations();
        }
        protected static ConfigurationConstants.ConfigurationEnum ConfigureSystem<TKeyValues>(IServiceCollection serviceCollection, IKeyValuesLoader<TKeyValues> keyValuesLoader, IConfigurationDiscovery discoverConfiguration = null, TDIConfigurationSet dIConfigurationSet = null)
            where TKeyValues : BaseKeyValues, new()
        {
            ConfigurationConstants.ConfigurationEnum config = ConfigurationConstants.DEFAULT_CONFIGURATION;
            lock (theLock)
            {
                // The system counts as configured once a DI configuration has been registered with
                // the handler.
                if (!Configured())
                {
                    ConfigurationErrorHandler errorHandler = new ConfigurationErrorHandler();
                    try
                    {
                        Validation.Ck(v => 
                        { 
                            v.NullFatal("Service collection cannot be null.", serviceCollection); 
                            v.NullFatal("Key values persistance cannot be null.", keyValuesLoader); 
                        });

                            

                        ConfigurationConstants.ConfigurationRootPath = ".";
                        ConfigurationConstants.DIServiceCollection = serviceCollection;
                        ConfigurationHandler configurationHandler = ConfigurationHandler.GetTheInstance();
                        config = GetConfiguration(discoverConfiguration);
                        // Key/values are loaded before any DI configuration runs, so ConfigureDI
                        // implementations and the BaseKeyValues.LOGLEVEL read below can see them.
                        keyValuesLoader.LoadKeyValues(config);
                        if (dIConfigurationSet == null)
                        {
                            theDIConfigurationSet = new TDIConfigurationSet();
                        }
                        else
                        {
                            theDIConfigurationSet = dIConfigurationSet;
                        }
                        // The configuration is activated before registration so that the handler's
                        // "Solution Configuration" log line reports it.
                        configurationHandler.ActivateConfiguration(config);
                        configurationHandler.RegisterDIConfiguration(theDIConfigurationSet.GetDIConfiguration(config));
                        configurationHandler.ConfigureSystem(serviceCollection);
                        ConfigurationConstants.LOGLEVEL = BaseKeyValues.LOGLEVEL;
                        ConfigurationConstants.DIServiceCollection = serviceCollection;
                        // DI accepts only its first assignment, so a new provider is stored only
                        // after ResetConfigurations has cleared the previous one.
                        ConfigurationConstants.DI = serviceCollection.BuildServiceProvider();
                        ConfigurationConstants.LOG.LogInformation("System configured using discovery, " + (discoverConfiguration ?? ConfigurationConstants.DEFAULT_DISCOVERY).GetType().ToString());
                    }
                    catch (Exception E)
                    {
                        errorHandler.DefaultHandleError(E);
                        Console.WriteLine("Error in initialization, " + E.GetExceptionError() + ".");
                        // After handling and printing the error, the exception is rethrown to the
                        // caller and the lock is released.
                        throw;
                    }
                }
                else
                {
                    config = ConfigurationHandler.GetTheInstance().CurrentConfiguration;
                }
            }
            return config;
        }
        static bool Configured()
        {
            return ConfigurationHandler.GetTheInstance().HasRegisteredDIConfiguration;
        }
        /// <summary>
        /// Any exception from discovery is logged, and the method falls back to
        /// DEFAULT_CONFIGURATION (Development). When no discovery is passed, DEFAULT_DISCOVERY is
        /// used.
        /// </summary>
        protected static ConfigurationConstants.ConfigurationEnum GetConfiguration(IConfigurationDiscovery discoverConfiguration)
        {
            ConfigurationConstants.ConfigurationEnum retVal = ConfigurationConstants.DEFAULT_CONFIGURATION;
            IConfigurationDiscovery discovery = discoverConfiguration ?? ConfigurationConstants.DEFAULT_DISCOVERY;
            try
            {
                retVal = discovery.DiscoverConfiguration();
            }
            catch (Exception e)
            {
                ConfigurationConstants.LOG.LogInformation($"There was an error configuring the system. Using the default configuration: {retVal.ToString()} Error was: {e.GetExceptionError()}");
            }
            Console.WriteLine("Configuration chosen: " + retVal);
            return retVal;
        }
    }
}
