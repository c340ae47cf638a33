/*
 * Turns the flattened .NET configuration into a key-values container for one configuration, using
 * only the settings under the section named after the ConfigurationEnum value. Each key is cut
 * down to its last colon-separated segment, so nesting inside that section is dropped.
 */
using Common.Configuration.Interfaces;
using Common.Configuration.Model;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using Common.Error;

namespace Common.Configuration.KeyValueLoaders
{
    /// <summary>
    /// Loads key values from the dotnet appsettings.json.
    /// </summary>
    /// <typeparam name="TKeyValues"></typeparam>
    public class DotNetConfigKeyValuesLoader<TKeyValues> : IKeyValuesLoader<TKeyValues> where TKeyValues : BaseKeyValues, new()
    {
        private IConfiguration _dotNetConfiguration;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DotNetConfigKeyValuesLoader(IConfiguration dotnetConfiguration)
        {
            Validation.Ck(v =>
            {
                v.Null("Configuration builder cannot be null.", dotnetConfiguration);
            });

            _dotNetConfiguration = dotnetConfiguration;
        }

        /// <summary>
        /// Is this loader valid?
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return _dotNetConfiguration != null;
        }

        /// <summary>
        /// Loads from the DotNet execution context configuration system.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public TKeyValues LoadKeyValues(ConfigurationConstants.ConfigurationEnum configuration)
        {
            TKeyValues keyValues = new TKeyValues();
            List<ConfigurationKeyValues> configKeyValues = new List<ConfigurationKeyValues>();

            var ckv = new ConfigurationKeyValues();
            ckv.Configuration = configuration.ToString();
            configKeyValues.Add(ckv);

            foreach (var keyValue in _dotNetConfiguration.AsEnumerable())
            {
                // The trailing colon stops other sections whose names only begin with the same
                // text, such as "ProductionOld:", from matching "Production:".
                if (keyValue.Key.StartsWith($"{configuration.ToString()}:"))
                {
                    // Skips keys with an empty last segment. For "Production:Db:Host" the last
                    // colon is at index 13, and 14 < 18, so the key becomes "Host".
                    // "Production:A:Url" and "Production:B:Url" both become "Url".
                    if (keyValue.Key.LastIndexOf(":") + 1 < keyValue.Key.Length)
                    {
                        ckv.ConfigurationValues.Add(new ConfigurationValue()
                        {
                            Key = keyValue.Key.Substring(keyValue.Key.LastIndexOf(":") + 1),
                            Value = keyValue.Value
                        });
                    }
                }
            }

            // Only ckv is handed to the container, so a section with no matching keys still gives
            // a container, just with no values added.
            keyValues.SetConfigurationKeyValues(ckv);
            return keyValues;
        }
    }
}
