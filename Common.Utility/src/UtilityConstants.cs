using Common.Configuration;
using Microsoft.Extensions.Logging;

namespace Common.Utility
{
    public static class UtilityConstants
    {
        public const int UTILITY_FAILURE = 1;
        public const string ALLOW_DESTRUCTIVE_ENV_VAR_NAME = "ALLOW_DESTRUCTIVE";
        public static readonly char[] DEFAULT_ENCRYPT_DECRYPT_KEY = "{ENCRYPT_DECRYPT_KEY}".ToCharArray();

        static ILogger theLog = null;
        public static ILogger LOG
        {
            get
            {
                if (ConfigurationConstants.LOG_FACTORY != null)
                {
                    theLog = ConfigurationConstants.LOG_FACTORY.CreateLogger("Common.Utility");
                }
                return theLog;
            }
        }
    }
}
