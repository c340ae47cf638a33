using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using Common.Configuration;
using Common.Configuration.ConfigurationDiscovery;
using Common.Configuration.Interfaces;
using Common.Configuration.KeyValueLoaders;
using Common.Utility;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace TrainingSystem.Domain.Configuration
{
    /// <summary>
    /// The system-wide configuration options for our training domain. You must set the configuration when first setting up your system. You may 
    /// do this two ways:
    /// Use SysInit.Configure(configuration builder...) We'll call this Config Source 1
    /// Use SysInit.Configure(System.Configurations) We'll call this Config Source 2.
    /// Config Source 1 only includes items that are listed in the UnencryptedConfigurationItems array.
    /// Config Source 2 is up to the caller to setup properly and may include any items.
    /// Both must include UnencryptedConfigurationItems such as DATABASE_FRAMEWORK_CONSTANTS.ConfigurationEnum
    /// such that the class can properly identify the correct log source (login etc) and then load in the appropriate appsettings.XXX.json file with the configurationitems.
    /// Geteric constraint: the DIConfigurationSet for this class. Any implementations MUST must inherit the whole set and include it here
    /// </summary>
    /// <typeparam name="TDIConfigurationSet">The DI Configuration Set we will be using for Dependency Resolution. Since we have several potential uses for this library
    /// and we need to handle being used by webservices differently than win forms executables, we will include both configurations
    /// But consumers of this library may want to switch it out in the future.
    /// </typeparam>
    public class TrainingSysInit<TDIConfigurationSet> : BaseSysInit<TDIConfigurationSet> where TDIConfigurationSet : DIConfigurationSet, new()
    {
        /// <summary>
        /// Sources added later override earlier ones for the same key, so environment variables
        /// win, then appsettings.local.json, then appsettings.json, and the encrypted
        /// per-environment files lose to all of these.
        /// </summary>
        public static void SetConfigurationBuilder(IConfigurationBuilder builder, string privateKey)
        {
            var rootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Runs discovery with its defaults, so the file names below use the environment from
            // the environment variable, EC2 or the PROD fallback, never a discovery passed to
            // Configure.
            var env = DiscoverConfig();
            // PROD and any environment not listed here skip the embedded asymmetric settings and
            // rely on the files and environment variables alone.
            if (env == ConfigurationConstants.ConfigurationEnum.LOCALDEV
                || env == ConfigurationConstants.ConfigurationEnum.STAGING
                || env == ConfigurationConstants.ConfigurationEnum.TEST
                || env == ConfigurationConstants.ConfigurationEnum.DEMO
                || env == ConfigurationConstants.ConfigurationEnum.DEV)
            {
                //make sure your EV is set for this, probably NOT though. This allows developers to use local files for configurations
                builder.AddAsymmetricallyEncryptedJsonConfiguration(Encoding.Default.GetString(AWSIAM.AWSIAM_config_json_asym), privateKey, false);
            }
            // Every file source is optional, so a missing file for the environment is skipped
            // rather than failing the build.
            builder.AddEncryptedJsonFileConfiguration(Path.Combine(rootPath, "appsettings." + env.ToString() + ".json.sym.ENC"), true);
            builder.AddAsymmetricallyEncryptedJsonFileConfiguration(Path.Combine(rootPath, "appsettings." + env.ToString() + ".json.asym.ENC"), privateKey, true);
            // The file name comes from the enum name, so DEV reads "appsettings.DEV.json" and
            // renaming an enum value changes which files load.
            builder.AddJsonFile(Path.Combine(rootPath, "appsettings." + env.ToString() + ".json"), true);
            builder.AddJsonFile(Path.Combine(rootPath, "appsettings.json"), true);
            builder.AddJsonFile(Path.Combine(rootPath, "appsettings.local.json"), true);
            builder.AddEnvironmentVariables();
        }

        /// <summary>
        /// Any argument left null is replaced by the defaults below, so callers only pass what they
        /// want to override.
        /// </summary>
        protected static ConfigurationConstants.ConfigurationEnum Configure(IServiceCollection serviceCollection, IKeyValuesLoader<TrainingKeyValues> keyValuesLoader = null, IConfigurationDiscovery configurationDiscovery = null, ConfigurationConstants.ConfigurationEnum fallbackConfig = ConfigurationConstants.ConfigurationEnum.PROD, TDIConfigurationSet diConfigurationSet = default, string privateKey = "{_PRIVATE_KEY_}")
        {
            return ConfigureSystem<TrainingKeyValues>(serviceCollection, CreateTrainingKVsLoader(keyValuesLoader, privateKey), CreateTrainingConfigurationDiscovery(configurationDiscovery, fallbackConfig), diConfigurationSet);
        }

        public static ConfigurationConstants.ConfigurationEnum DiscoverConfig(IConfigurationDiscovery configurationDiscovery = null, ConfigurationConstants.ConfigurationEnum fallbackConfig = ConfigurationConstants.ConfigurationEnum.PROD)
        {
            return GetConfiguration(CreateTrainingConfigurationDiscovery(configurationDiscovery, fallbackConfig));
        }

        /// <summary>
        /// A supplied loader is returned unchanged; privateKey is only used when a default has to
        /// be built from the embedded asymmetric settings.
        /// </summary>
        private static IKeyValuesLoader<TrainingKeyValues> CreateTrainingKVsLoader(IKeyValuesLoader<TrainingKeyValues> keyValuesLoader, string privateKey)
        {
            if (keyValuesLoader == null)
            {
                var builder = new ConfigurationBuilder().AddAsymmetricallyEncryptedJsonConfiguration(Encoding.Default.GetString(AWSIAM.AWSIAM_config_json_asym), privateKey, false);
                keyValuesLoader = new DotNetConfigKeyValuesLoader<TrainingKeyValues>(builder.Build());
            }
            return keyValuesLoader;
        }

        /// <summary>
        /// Discovery order matters: the environment variable is tried first, then EC2, and Force
        /// makes sure fallbackConfig (PROD unless told otherwise) is the final answer.
        /// </summary>
        private static IConfigurationDiscovery CreateTrainingConfigurationDiscovery(IConfigurationDiscovery configurationDiscovery, ConfigurationConstants.ConfigurationEnum fallbackConfig)
        {
            if (configurationDiscovery == null)
            {
                configurationDiscovery = new MultiConfig(new List<IConfigurationDiscovery>
                    {
                        new EnvVar(),
                        new EC2ConfigurationDiscovery(),
                        new Force(fallbackConfig)
                    });
            }
            return configurationDiscovery;
        }
    }
}
