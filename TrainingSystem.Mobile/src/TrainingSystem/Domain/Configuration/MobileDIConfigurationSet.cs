/*
 * Maps each environment to the DI configuration that builds its services: dev and localdev use
 * MobileDIConfig, while qa, production and their docker variants use MobileProductionDIConfig. The
 * second constructor takes a substitute configuration, maps only cicd to it, and also passes it as
 * the base class's first argument.
 */
using Common.Configuration;
using Common.Configuration.Interfaces;
using System.Collections.Generic;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using TrainingSystem.Domain.Configuration.DIConfigs;

namespace TrainingSystem.Domain.Configuration
{
    public class MobileDIConfigurationSet : DIConfigurationSet
    {
        /// <summary>
        /// Each entry gets its own new instance, so no two environments share a configuration
        /// object; the first base argument is null here.
        /// </summary>
        public MobileDIConfigurationSet() : base(default(IDIConfiguration), new Dictionary<ConfigurationConstants.ConfigurationEnum, IDIConfiguration>()
            {
                {  ConfigurationConstants.ConfigurationEnum.dev, new MobileDIConfig() },
                {  ConfigurationConstants.ConfigurationEnum.localdev, new MobileDIConfig() },
                {ConfigurationConstants.ConfigurationEnum.qa, new MobileProductionDIConfig()  },
                {ConfigurationConstants.ConfigurationEnum.qa_docker, new MobileProductionDIConfig()  },
                {ConfigurationConstants.ConfigurationEnum.production, new  MobileProductionDIConfig() },
                {ConfigurationConstants.ConfigurationEnum.production_docker, new MobileProductionDIConfig()  }
            })
        { }

        public MobileDIConfigurationSet(AbstractDIConfiguration mockDIConfig) : base(mockDIConfig, new Dictionary<ConfigurationConstants.ConfigurationEnum, IDIConfiguration>()
            {
                {ConfigurationConstants.ConfigurationEnum.cicd, mockDIConfig  }
            })
        { }
    }
}
