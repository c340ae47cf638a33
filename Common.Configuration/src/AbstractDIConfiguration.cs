/*
 * Builds the dependency-injection setup for one configuration. Configure first adds logging and
 * stores the factory returned by ConfigureLogging in ConfigurationConstants.LOG_FACTORY. It then
 * runs the subclass steps ConfigureDI and ConfigureFeatureToggleDI. Last, it runs every action
 * queued through AddForConfig, in the order they were added. ReplaceDI and RemoveDI let subclasses
 * swap a registration that is already in the collection.
 */
using Common.Configuration.Interfaces;

using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Configuration
{
    public abstract class AbstractDIConfiguration : IDIConfiguration
    {
        bool _systemConfigured = false;
        protected abstract void ConfigureDI(IServiceCollection serviceCollection);
        protected abstract Microsoft.Extensions.Logging.ILoggerFactory ConfigureLogging(IServiceCollection serviceCollection);
        protected abstract void ConfigureFeatureToggleDI(IServiceCollection serviceCollection);
        public bool SystemConfigured()
        {
            return _systemConfigured;
        }
        public void Configure(IServiceCollection serviceCollection)
        {
            serviceCollection.AddLogging();
            // Logging is set up before ConfigureDI so that ConfigurationConstants.LOG can already
            // create a logger while the later registration steps run.
            ConfigurationConstants.LOG_FACTORY = ConfigureLogging(serviceCollection);

            ConfigureDI(serviceCollection);
            ConfigureFeatureToggleDI(serviceCollection);

            // Queued actions run after the subclass registrations, so a service they add last is
            // the one resolved when a single instance of that service is requested.
            foreach(Action<IServiceCollection> serviceSetter in _serviceSetters)
            {
                serviceSetter(serviceCollection);
            }
        }
        /// <summary>
        /// Returns false for null, empty or unparseable text; "true" in any letter case gives true.
        /// </summary>
        protected bool ParseBool(string toParse)
        {
            bool retVal = false;
            bool.TryParse(toParse, out retVal);
            return retVal;
        }
        protected void ReplaceDI<TInterfaceToReplace, TImplementation>(IServiceCollection serviceColl, ServiceLifetime lifetime) 
            where TInterfaceToReplace : class
            where TImplementation : class, TInterfaceToReplace
        {
            // Only the first existing registration of the interface is removed before the new
            // descriptor is appended, so any further registrations of the same interface stay in
            // the collection.
            RemoveDI<TInterfaceToReplace>(serviceColl);
            ServiceDescriptor sd = new ServiceDescriptor(typeof(TInterfaceToReplace), typeof(TImplementation), lifetime);
            serviceColl.Add(sd);
        }
        protected void ReplaceDI<TInterfaceToReplace>(IServiceCollection serviceColl, ServiceLifetime lifetime, Func<IServiceProvider, Object> factory) 
            where TInterfaceToReplace : class
        {
            RemoveDI<TInterfaceToReplace>(serviceColl);
            // Same replacement as the overload above, but the service is built by the given
            // factory instead of a concrete type.
            ServiceDescriptor sd = new ServiceDescriptor(typeof(TInterfaceToReplace), factory, lifetime);
            serviceColl.Add(sd);
        }
        protected bool RemoveDI<TInterfaceToRemove>(IServiceCollection serviceColl) 
            where TInterfaceToRemove : class
        {
            bool removed = false;
            // Returns false when no registration for the interface exists; otherwise returns the
            // result of removing the first match.
            ServiceDescriptor sd = serviceColl.FirstOrDefault(d => d.ServiceType == typeof(TInterfaceToRemove));
            if(sd != null)
            {
                removed = serviceColl.Remove(sd); 

            }
            return removed;
        }
        /// <summary>
        /// Filled by AddForConfig, for example once per enum member from
        /// DIConfigurationSet.AddToAllConfigs, and replayed on every Configure call.
        /// </summary>
        List<Action<IServiceCollection>> _serviceSetters = new List<Action<IServiceCollection>>();
        public void AddForConfig(Action<IServiceCollection> toAdd)
        {
            _serviceSetters.Add(toAdd);
        }
    }
}
