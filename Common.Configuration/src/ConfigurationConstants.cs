/*
 * Holds process-wide defaults, enums and shared startup state. This includes the built service
 * provider, the logger factory, the log level and the active configuration. DI throws until
 * startup has assigned it. After that it ignores new values until ResetConfiguration clears it.
 */
using Common.Error.Exceptions;
using Common.Configuration.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using Microsoft.Extensions.Logging;
using Common.Error;

namespace Common.Configuration
{
    public class ConfigurationConstants
    {
        public static readonly ConfigurationEnum DEFAULT_CONFIGURATION = ConfigurationEnum.Development;
        public static readonly IConfigurationDiscovery DEFAULT_DISCOVERY = new ConfigurationDiscovery.Force(ConfigurationConstants.DEFAULT_CONFIGURATION);
        public static readonly ConfigurationErrorHandler ERROR_HANDLER = new ConfigurationErrorHandler(); 

        public const int DEFAULT_SPLIT_TO_IN_SECONDS = 10;
        /// <summary>
        /// Name of the environment variable ASP.NET Core reads for its hosting environment.
        /// </summary>
        public static readonly string SYS_CONFIG_ENV_VAR = "ASPNETCORE_ENVIRONMENT";

        public enum ConfigurationEnum
        {
            Mock = 0,
            Development = 1,
            MobileDevelopment = 2,
            DevelopmentBuild = 3,
            MobileDevelopmentBuild = 4,
            Acceptance = 5,
            Test = 6,
            MobileTest = 7,
            QA = 8,
            MobileQA = 9,
            Staging = 10,
            MobileStage = 11,
            Production = 12,
            MobileProduction = 13,
            /// <summary>
            /// Members without explicit values continue numbering from 13, so PROD is 14 and
            /// production_docker is 27. DIConfigurationSet creates an entry for every member, and
            /// any member it is not given maps to the fallback.
            /// </summary>
            PROD, LOCALDEV, STAGING, TEST, DEMO, DEV, LOCAL,
            cicd, dev, localdev, qa, qa_docker, production, production_docker
        }
        public enum FeaturetoggleSettingEnum
        {
            NotImplemented = 0, //(if the specific feature toggle (that has default behavior of do nothing temporarily in lieu of real implementation)
            Mock = 1, //(for a down stream system), 
            Infrastructure = 2 
        }
        public enum HealthCheckEnum
        {
            Pass = 0,
            Fail = 1,
            /// <summary>
            /// Aliases share the numeric value of Pass or Fail, so a value comparison treats, for
            /// example, HEALTHY and Success as equal.
            /// </summary>
            Ok = Pass, Good = Pass, GOOD = Pass, HEALTHY = Pass, Success = Pass,
            Bad = Fail, ERROR = Fail, UNHEALTHY = Fail, Failure = Fail
        }

        private static IServiceProvider theDI = null;
        public static IServiceProvider DI 
        {
            get
            {
                if(theDI == null)
                {
                    throw new FatalValidationException("The dependency injection doesn't seem to have been initialized. Did you do a SysInit before calling this?");
                }
                return theDI;
            }
            // Assignments after the first are ignored while a provider is held.
            internal set
            {
                if(theDI == null)
                {
                    theDI = value;
                }

            }
        }
        public static ILoggerFactory LOG_FACTORY = null;
        public static LogLevel LOGLEVEL { get; set; }
        public static string ConfigurationRootPath { get; internal set; }
        internal static IServiceCollection DIServiceCollection { get; set; }
        public static ConfigurationEnum CurrentConfiguration { get; internal set; }

        static ILogger theLog = null;
        public static ILogger LOG
        {
            get
            {
                // Each read creates a new logger while a factory is set. Without a factory it
                // returns the last logger created, or null.
                if(LOG_FACTORY != null)
                {
                    theLog = LOG_FACTORY.CreateLogger("Common.Configuration"); //keep in mind that a logger is not lighting weight. (See .net docs)

                }
                return theLog;
            }
        }

        /// <summary>
        /// Also clears the service collection recorded at startup, which removes every registration
        /// the caller placed in it.
        /// </summary>
        internal static void ResetConfiguration()
        {
            theDI = null;
            if(DIServiceCollection != null)
            {
                DIServiceCollection.Clear();
            }
        }
    }
}
