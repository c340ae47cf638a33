/*
 * Passes a fallback configuration and a per-environment configuration map unchanged to its base
 * set.
 */
using System.Collections.Generic;
using Common.Configuration;
using Common.Configuration.Interfaces;

namespace TrainingSystem.Domain.Configuration
{
    public class TrainingDIConfiguration : DIConfigurationSet
    {
        /// <summary>
        /// Protected, so only derived classes can create an instance.
        /// </summary>
        protected TrainingDIConfiguration(IDIConfiguration fallbackConfiguration, Dictionary<ConfigurationConstants.ConfigurationEnum, IDIConfiguration> configSet) : base(fallbackConfiguration, configSet)
        {
        }
    }
}
