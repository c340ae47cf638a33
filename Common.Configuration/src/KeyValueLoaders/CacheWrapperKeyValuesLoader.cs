using Common.Cache.Interfaces;
using Common.Configuration.Interfaces;
using Common.Configuration.Model;
using Common.Error;
using Common.Error.Exceptions;
using Microsoft.Extensions.Logging;
using System;

namespace Common.Configuration.KeyValueLoaders
{
    /// <summary>
    /// Wraps a key values loader and writes the key values to cache. Use for when you really need your
    /// configuration, for example when the Display Server is a desktop application that might be able to load
    /// its configuration if it consumes it from a configuration server.
    /// </summary>
    /// <typeparam name="TKeyValues"></typeparam>
    public class CacheWrapperKeyValuesLoader<TKeyValues> : IKeyValuesLoader<TKeyValues> where TKeyValues : BaseKeyValues, new()
    {
        private IKeyValuesLoader<TKeyValues> _kvsLoader;
        private ICache _cache;

        /// <summary>
        /// Wrapper constructor.
        /// </summary>
        public CacheWrapperKeyValuesLoader(IKeyValuesLoader<TKeyValues> keyValuesLoader, ICache cache)
        {
            _kvsLoader = keyValuesLoader;
            _cache = cache;
            ValidateArgs();
        }

        /// <summary>
        /// Is the wrapped key values loader valid?
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return _kvsLoader.IsValid();
        }

        /// <summary>
        /// Save the key values to cache.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public TKeyValues LoadKeyValues(ConfigurationConstants.ConfigurationEnum configuration)
        {
            TKeyValues keyValues = null;
            try
            {
                keyValues = _kvsLoader.LoadKeyValues(configuration);
                // Each successful load overwrites the single "keyvalues" entry. The cache
                // therefore holds only the last good result, whichever configuration was
                // requested.
                _cache.CreateCacheEntry("keyvalues", keyValues);
            }
            catch (Exception ex)
            {
                // Any exception from the wrapped loader falls back to the cache, and the original
                // exception is only logged.
                ConfigurationConstants.LOG.LogWarning(ex, "Error getting key values, trying cached value.");
                keyValues = _cache.GetCacheEntry<TKeyValues>("keyvalues");
                // If no load has ever succeeded there is nothing to fall back on, so the failure
                // surfaces as an OperationException.
                if (keyValues == null)
                {
                    throw new OperationException("The cache did not contain key values.");
                }
            }
            return keyValues;
        }

        private void ValidateArgs()
        {
            Validation.Ck(v =>
            {
                v.Null("The key values loader cannot be null.", _kvsLoader);
                v.Null("The cache cannot be null or empty.", _cache);
            });
        }
    }
}
