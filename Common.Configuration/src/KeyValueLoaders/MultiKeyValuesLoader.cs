using Common.Configuration.Interfaces;
using Common.Configuration.Model;
using Common.Error;
using System.Collections.Generic;
using System.Linq;

namespace Common.Configuration.KeyValueLoaders
{
    /// <summary>
    /// Use this loader when you want to combine loaders. For example the Display Server could use a JSON file
    /// that is checked during deployment, it also has a configuration setting in the dotNet appsettings.json. We want to
    /// override the dotnetcoreconfig with the JSON file if it is available, therefore we'd include both loaders
    /// in the constructor of this loader, with the JSON file loader being the first.
    /// </summary>
    /// <typeparam name="TKeyValues"></typeparam>
    public class MultiKeyValuesLoader<TKeyValues> : IKeyValuesLoader<TKeyValues> where TKeyValues : BaseKeyValues, new()
    {
        private IEnumerable<IKeyValuesLoader<TKeyValues>> _keyValuesLoaders;

        /// <summary>
        /// Constructor, pass in the loaders and they will be used to load your configurations, in order.
        /// </summary>
        /// <param name="keyValuesLoaders"></param>
        public MultiKeyValuesLoader(IEnumerable<IKeyValuesLoader<TKeyValues>> keyValuesLoaders = null)
        {
            // A null argument gives an empty list to be filled through AppendKeyValuesLoader. An
            // explicit empty list fails validation instead.
            if (keyValuesLoaders == null)
            {
                _keyValuesLoaders = new List<IKeyValuesLoader<TKeyValues>>();
                return; // we can add them later.
            }
            _keyValuesLoaders = keyValuesLoaders;
            ValidateArgs();
        }

        /// <summary>
        /// Appends a key values loader to the multi loader, useful when passed in empty
        /// in the constructor.
        /// </summary>
        /// <param name="loaderToAppend"></param>
        protected void AppendKeyValuesLoader(IKeyValuesLoader<TKeyValues> loaderToAppend)
        {
            // since this is an undocumented feature we'll completely replace the object.
            var tmp = new List<IKeyValuesLoader<TKeyValues>>(_keyValuesLoaders);
            // Copies into a new list rather than adding in place, so the caller's enumerable is
            // never modified.
            tmp.Add(loaderToAppend);
            _keyValuesLoaders = tmp;
        }

        /// <summary>
        /// Determines if each loader is valid, all have to be valid.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // All returns true for an empty list, so a loader with no sources reports valid.
            return _keyValuesLoaders.All(x => x.IsValid());
        }

        /// <summary>
        /// Loads the key values by loading each loader's key values and combining the key
        /// values. In order of the loaders.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public virtual TKeyValues LoadKeyValues(ConfigurationConstants.ConfigurationEnum configuration)
        {
            TKeyValues keyValues = new TKeyValues();

            TKeyValues tmpValues = null;
            foreach (var loader in _keyValuesLoaders)
            {
                // An exception from any loader is not caught here and aborts the whole load. Wrap
                // a source in CacheWrapperKeyValuesLoader to tolerate its failures.
                tmpValues = loader.LoadKeyValues(configuration);

                // since the key values loaders are loaded in order,
                // we'll only append the key values from this over values from
                // the loaded ones. So that means you want the basic key values first,
                // then any overriding values second.

                if (tmpValues != null && tmpValues.IsSet)
                {
                    // Null or unset results are skipped, so a source with no block for this
                    // configuration leaves the values gathered so far untouched.
                    keyValues.AppendConfigurationKeyValues(tmpValues.ConfigurationKeyValues);
                }
            }

            return keyValues;
        }

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.NullThrow("Key values to use in the multi key values loader cannot be null.", _keyValuesLoaders);
                v.True("The key values loaders must not be empty.", _keyValuesLoaders.Count() > 0);
            });
        }
    }
}
