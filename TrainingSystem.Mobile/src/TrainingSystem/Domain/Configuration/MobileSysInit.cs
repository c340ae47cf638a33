/*
 * Builds the mobile app's configuration and passes it to the shared TrainingSysInit start-up for
 * the chosen environment. The string overload fills a new ConfigurationBuilder through
 * SetConfigurationBuilder using the private key, then calls the builder overload. That overload
 * builds the key-value loader and a discovery object from the requested environment, then calls
 * the base Configure with a new ServiceCollection. Both overloads default to the cicd environment
 * and to a null configuration set.
 */
using Common.Configuration;
using Common.Configuration.ConfigurationDiscovery;
using Common.Configuration.Interfaces;
using Common.Configuration.KeyValueLoaders;
using Common.Error;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TrainingSystem.Domain.Client.TokenConstruction.Implementations;
using TrainingSystem.Domain.Client.TokenConstruction.Interfaces;
using Microsoft.Extensions.Logging;
using Common.Cache.Interfaces;
using System.Net.Http;
using TrainingSystem.Domain.Client.User;
using TrainingSystem.Domain.Client.AccountRecovery;
using Common.Cache;
using Common.Cache.Implementations;
using TrainingSystem.Domain.Services.User.Repository.Interfaces;
using TrainingSystem.Domain.Services.User.Repository.Implementations;
using TrainingSystem.Domain.Services.Training.Repository.Interfaces;
using TrainingSystem.Domain.Services.Training.Repository.Implementations;
using Common.Notification.Interfaces;
using Common.Notification.Implementations;
using TrainingSystem.Domain.Client.Train;
using TrainingSystem.Domain.Configuration.DIConfigs;
using TrainingSystem.Domain.Services.User;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging.Console;
using Common.Utility;
using TrainingSystem.Domain.Services.Training.Repository.Implementations.Interfaces;

namespace TrainingSystem.Domain.Configuration
{
    public class MobileSysInit : TrainingSysInit<MobileDIConfigurationSet>
    {
        /// <summary>
        /// Returns whatever environment value the builder overload, and through it the base
        /// Configure, gives back.
        /// </summary>
        public static ConfigurationConstants.ConfigurationEnum Configure(string privateKey, ConfigurationConstants.ConfigurationEnum config = ConfigurationConstants.ConfigurationEnum.cicd, MobileDIConfigurationSet dIConfigurationSet = null)
        {
            var cb = new ConfigurationBuilder();

            SetConfigurationBuilder(cb, privateKey);

            return Configure(cb, config, dIConfigurationSet);
        }

        public static ConfigurationConstants.ConfigurationEnum Configure(ConfigurationBuilder cb, ConfigurationConstants.ConfigurationEnum config = ConfigurationConstants.ConfigurationEnum.cicd, MobileDIConfigurationSet dIConfigurationSet = null)
        {
            // Checked first, because cb.Build() is called on the builder below.
            Validation.Ck(v =>
            {
                v.NullFatal("The configuration builder must be set.", cb);
            });

            var serviceCollection = new ServiceCollection();
            // Build runs here, so every configuration source must already be added to cb; the
            // loader reads the result into TrainingKeyValues.
            var configurationRootLoader = new DotNetConfigKeyValuesLoader<TrainingKeyValues>(cb.Build());
            // Discovery is built directly from the config argument rather than from anything in
            // the loaded settings.
            var configurationDiscovery = new Force(config);

            // A null dIConfigurationSet is passed through to the base unchanged.
            return Configure(serviceCollection, configurationRootLoader, configurationDiscovery, config, dIConfigurationSet, "{_PRIVATE_KEY_}");
        }
    }
}
