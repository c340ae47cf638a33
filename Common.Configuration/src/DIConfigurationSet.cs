/*
 * Maps every ConfigurationEnum member to an IDIConfiguration, using the fallback for any member
 * not supplied. BaseSysInit looks up the DI configuration for the discovered configuration here.
 */
using Common.Error.Exceptions;
using Common.Configuration.Interfaces;
using System;
using System.Collections.Generic;

namespace Common.Configuration
{
    public class DIConfigurationSet
    {
        IDIConfiguration _fallbackConfiguration;
        Dictionary<ConfigurationConstants.ConfigurationEnum, IDIConfiguration> _configurations = new Dictionary<ConfigurationConstants.ConfigurationEnum, IDIConfiguration>();

        protected DIConfigurationSet(IDIConfiguration fallbackConfiguration, Dictionary<ConfigurationConstants.ConfigurationEnum, IDIConfiguration> configSet = null)
        {
            this._fallbackConfiguration = fallbackConfiguration;
            //null is default, meaning all configurations will default to the fall back.
            foreach (ConfigurationConstants.ConfigurationEnum configEnum in Enum.GetValues(typeof(ConfigurationConstants.ConfigurationEnum)))
            {
                // A missing or null entry maps to the fallback. If the fallback is also null,
                // GetDIConfiguration returns null.
                if (configSet != null && configSet.ContainsKey(configEnum) && configSet[configEnum] != null)
                {
                    _configurations.Add(configEnum, configSet[configEnum]);
                }
                else
                {
                    _configurations.Add(configEnum, fallbackConfiguration);
                }
            }
        }
        /// <summary>
        /// The action is added once per enum member, so a shared instance receives it repeatedly.
        /// For example, one fallback serving all 28 members gets the action 28 times and runs it 28
        /// times on Configure.
        /// </summary>
        public void AddToAllConfigs(Action<Microsoft.Extensions.DependencyInjection.IServiceCollection> toAdd)
        {
            foreach (var entry in _configurations)
            {
                entry.Value.AddForConfig(toAdd);
            }
        }

        /// <summary>
        /// Every defined member has an entry, so only a value outside the enum's members makes this
        /// lookup fail.
        /// </summary>
        internal IDIConfiguration GetDIConfiguration(ConfigurationConstants.ConfigurationEnum discoveredConfiguration)
        {
            return _configurations[discoveredConfiguration];
        }
    }
}
