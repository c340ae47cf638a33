using System.Collections.Generic;
using Common.Error;
using Common.Configuration.Interfaces;
using Common.Configuration.Model;

namespace Common.Configuration.KeyValueLoader
{
    /// <summary>
    /// Wraps a dictionary in a IKeyValueLoader.
    /// </summary>
    /// <typeparam name="TKeyValues"></typeparam>
    public class DictionaryKeyValuesLoader<TKeyValues> : IKeyValuesLoader<TKeyValues> where TKeyValues : BaseKeyValues, new()
    {
        /// <summary>
        /// This holds the caller's dictionary by reference, so entries changed after construction
        /// show up on the next load.
        /// </summary>
        private Dictionary<string, string> _keyValues;

        /// <summary>
        /// Constructor accepting the dictionary as an argument (throws if an invalid argument is passed in).
        /// </summary>
        public DictionaryKeyValuesLoader(Dictionary<string, string> keyValues)
        {
            _keyValues = keyValues;
            // Construction throws on a null or empty dictionary, which is why IsValid can always
            // return true.
            Validation.Ck((x) =>
            {
                x.NullThrow("The key values cannot be null.", keyValues);
                x.True("The key values cannot be empty.", keyValues.Count > 0);
            });
        }

        /// <summary>
        /// Checks if the loader is valid. Always returns true since we check it when the loader is constructed.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Loads the key values.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public virtual TKeyValues LoadKeyValues(ConfigurationConstants.ConfigurationEnum configuration)
        {
            // The dictionary is not keyed by configuration. Every configuration gets the same
            // values, and only the Configuration label differs.
            TKeyValues keyValues = new TKeyValues();

            // create this from the dictionary.
            var configKeyValue = CreateConfigurationKeyValue(configuration);
            keyValues.SetConfigurationKeyValues(configKeyValue);
            return keyValues;
        }

        /// <summary>
        /// Creates the ConfigurationKeyValue form the dictionary.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public ConfigurationKeyValues CreateConfigurationKeyValue(ConfigurationConstants.ConfigurationEnum configuration)
        {
            ConfigurationKeyValues ret = null;
            ret = new ConfigurationKeyValues
            {
                Configuration = configuration.ToString()
            };

            // Keys are unique because they come from a dictionary. Their order follows the
            // dictionary's enumeration order.
            foreach (var keyValue in _keyValues)
            {
                ret.ConfigurationValues.Add(new ConfigurationValue()
                {
                    Key = keyValue.Key,
                    Value = keyValue.Value
                });
            }
            return ret;
        }
    }
}
