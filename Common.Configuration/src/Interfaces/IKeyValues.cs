using Common.Configuration.Model;
using System.Collections.Generic;

namespace Common.Configuration.Interfaces
{
    /// <summary>
    /// Interfacte to get key values from a standardized way.
    /// Will allow callers to use as underlying key values written in different formats,
    /// for example JSON, YAML, .NET appsettings.json loader, etc.
    /// </summary>
    public interface IKeyValues
    {
        /// <summary>
        /// Feature toggles container.
        /// </summary>
        IEnumerable<FeatureToggle> FeatureToggles { get; }

        /// <summary>
        /// Returns a value given a key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        ConfigurationValue this[string key] { get; }

        /// <summary>
        /// Does the container have a key?
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool HasKey(string key);

        /// <summary>
        /// Get a value for a key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        ConfigurationValue GetVal(string key);

        /// <summary>
        /// Was the IKeyValue populated?
        /// </summary>
        bool IsSet { get; }
    }
}
