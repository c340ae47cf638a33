/*
 * Holds configuration key/values as one process-wide shared instance. The first instance
 * constructed becomes that shared instance. IsSet, HasKey, GetVal and the indexer all read the
 * shared instance through LocateValOnKey, whichever instance they are called on. Environment
 * variables are checked before the loaded values. SetConfigurationKeyValues seeds the shared
 * values only while they are empty. AppendConfigurationKeyValues merges new entries into them.
 * Reset clears the shared reference so that the next constructed instance takes its place.
 */
using Common.Configuration.Exceptions;
using Common.Configuration.Interfaces;
using Common.Configuration.Model;
using Common.Error;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common.Configuration
{
    public class BaseKeyValues : IKeyValues
    {

        private static object theLock = new object();
        private static BaseKeyValues _theKeyValues = null;
        ConfigurationKeyValues _configurationKeyValues;
        /// <summary>
        /// Later instances do not replace the shared one; they keep only their own
        /// _configurationKeyValues field.
        /// </summary>
        protected BaseKeyValues()
        {
            lock (theLock)
            {
                if (_theKeyValues == null)
                {
                    _theKeyValues = this;
                }
            }
        }
        public bool IsSet
        {
            get
            {
                return _theKeyValues._configurationKeyValues != null && _theKeyValues._configurationKeyValues.ConfigurationValues.Count() > 0;
            }
        }
        public static void Reset()
        {
            lock (theLock)
            {
                _theKeyValues = null;
            }
        }
        public void ApplyToKVs(Action<ConfigurationKeyValues> actionToKVs)
        {
            actionToKVs(_configurationKeyValues);
        }
        internal ConfigurationKeyValues ConfigurationKeyValues
        {
            get
            {
                return _configurationKeyValues;
            }
        }
        /// <summary>
        /// A null argument is ignored. When the shared instance has no values yet, it receives the
        /// passed object. This instance's own field always receives it. For example, if the shared
        /// instance already holds 3 values, only this instance's field changes.
        /// </summary>
        public void SetConfigurationKeyValues(ConfigurationKeyValues configurationKeyValues)
        {
            if (configurationKeyValues != null)
            {
                if (!IsSet)
                {
                    if(_theKeyValues._configurationKeyValues == null)
                    {
                        _theKeyValues._configurationKeyValues = new ConfigurationKeyValues();
                    }
                    _theKeyValues._configurationKeyValues = configurationKeyValues;
                }
                _configurationKeyValues = configurationKeyValues;
            }
        }
        /// <summary>
        /// Entries go into the shared instance only. Any entry that Contains already finds is
        /// skipped, as judged by ConfigurationValue equality.
        /// </summary>
        public void AppendConfigurationKeyValues(ConfigurationKeyValues configurationKeyValues)
        {
            if (configurationKeyValues != null)
            {
                if(_theKeyValues._configurationKeyValues == null) 
                {
                    _theKeyValues._configurationKeyValues = new ConfigurationKeyValues();
                }
                foreach (var entry in configurationKeyValues.ConfigurationValues)
                {
                    if(_theKeyValues._configurationKeyValues.ConfigurationValues != null
                        && !_theKeyValues._configurationKeyValues.ConfigurationValues.Contains(entry))
                    {
                        _theKeyValues._configurationKeyValues.ConfigurationValues.Add(entry);
                    }

                }
            }
        }
        /// <summary>
        /// Returns null when no instance is registered or when the shared instance is not a TKVs.
        /// </summary>
        internal protected static TKVs GetInstance<TKVs>()
            where TKVs : BaseKeyValues
        {
            BaseKeyValues retVal = null;
            lock (theLock)
            {
                retVal = _theKeyValues;
            }
            return retVal as TKVs;
        }


        /// <summary>
        /// Falls back to Information when the "LogLevel" key is absent. A numeric value such as "4"
        /// parses to Error. A value that does not parse yields Trace, because Enum.TryParse writes
        /// the default 0 on failure.
        /// </summary>
        public static LogLevel LOGLEVEL
        {
            get
            {
                LogLevel retVal = LogLevel.Information;
            if (_theKeyValues.HasKey("LogLevel"))
            {
                Enum.TryParse(_theKeyValues["LogLevel"].Value, out retVal);
            }
                return retVal;
            }
        }
        public ConfigurationValue this[string key]
        {
            get
            {
                return GetVal(key.ToString());
            }
        }
        public ConfigurationValue GetVal(string key)
        {
            ConfigurationValue ret = LocateValOnKey(key);
            // A missing key is reported through Validation.Ck with the key in the message; HasKey
            // is the non-reporting check.
            Validation.Ck(v => v.Null($"The configuration key/value, with a key of {key}, could not be found. Did you set this key/value up in your configuration file or configuration system that is being read in on setup/sysinit?", ret));
            return ret;
        }
        public bool HasKey(string key)
        {
            return LocateValOnKey(key) != null;
        }
        /// <summary>
        /// Lists only public properties of the runtime type that carry the attribute directly
        /// (inherit is false), so methods marked with FeatureToggleAttribute are not included.
        /// </summary>
        public IEnumerable<FeatureToggle> FeatureToggles
        {
            get
            {
                PropertyInfo[] properties = this.GetType().GetProperties();
                List<FeatureToggle> retVal = new List<FeatureToggle>();
                foreach (PropertyInfo p in properties)
                {
                    foreach (FeatureToggleAttribute toggle in p.GetCustomAttributes(typeof(FeatureToggleAttribute), false))
                    {
                        retVal.Add(new FeatureToggle(toggle));
                    }
                }
                return retVal;
            }
        }
        protected static ConfigurationValue LocateValOnKey(string key)
        {
            ConfigurationValue retVal = null;
            // The exact key is tried first, then its upper-case form. For example, "LogLevel"
            // checks LogLevel and then LOGLEVEL. A match creates a fresh value object that
            // overrides any loaded entry.
            string envReturn = Environment.GetEnvironmentVariable(key) ?? Environment.GetEnvironmentVariable(key.ToUpper());
            if (envReturn != null)
            {
                retVal = new ConfigurationValue { Key = key, Value = envReturn };
            }
            else if (_theKeyValues != null && _theKeyValues.ConfigurationKeyValues != null && _theKeyValues.ConfigurationKeyValues.ConfigurationValues != null
                && _theKeyValues.ConfigurationKeyValues.ConfigurationValues.Where(y => y.Key == key).Any())
            {
                // Key comparison is case-sensitive, and the first matching entry wins when keys
                // repeat.
                retVal = _theKeyValues.ConfigurationKeyValues.ConfigurationValues.Where(y => y.Key == key).First();
            }
            return retVal;
        }
    }
}
