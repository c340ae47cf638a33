/*
 * Reads a feature toggle setting from the key/values and turns it into a FeaturetoggleSettingEnum.
 */
using Common.Configuration.Interfaces;
using Common.Error;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;

namespace Common.Configuration
{
    public static class FeatureToggleUtils
    {
        public static ConfigurationConstants.FeaturetoggleSettingEnum FT(this BaseKeyValues KVs, string featureName)
        {
            ConfigurationConstants.FeaturetoggleSettingEnum retVal = ConfigurationConstants.FeaturetoggleSettingEnum.NotImplemented;
            // The key is featureName + "FeatureToggle", and "FT" is stripped from the value before
            // parsing. For example, "FTMock" gives Mock and "2" gives Infrastructure. A missing
            // key returns NotImplemented without logging. A value that does not parse also yields
            // NotImplemented (0) and is logged.
            if (KVs.HasKey(featureName + "FeatureToggle") && !Enum.TryParse(KVs.GetVal(featureName + "FeatureToggle").StringValue.Replace("FT", string.Empty), out retVal))
            {
                ConfigurationConstants.LOG.LogInformation(featureName + " not set properly. Valid values are: " + string.Join(",", Enum.GetNames(typeof(ConfigurationConstants.FeaturetoggleSettingEnum))));
                ConfigurationConstants.LOG.LogInformation("Returning: " + retVal.ToString() + " for the " + featureName + "FeatureToggle.");
            }
            return retVal;
        }
    }
}
