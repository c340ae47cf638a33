/*
 * Implements ICache over an in-process MemoryCache, which validates the key and entry through
 * Validation.Ck before writing or reading.
 */
using Common.Cache.Interfaces;
using Common.Error;
using Microsoft.Extensions.Caching.Memory;
using System;

namespace Common.Cache.Implementations
{
    public class MemoryCacheImpl : ICache
    {
        /// <summary>
        /// Each instance owns its own cache, so separate MemoryCacheImpl objects share no entries.
        /// </summary>
        MemoryCache _mCache;

        public MemoryCacheImpl()
        {
            _mCache = new MemoryCache(new MemoryCacheOptions());
        }

        public void CreateCacheEntry(string cacheKey, object entry)
        {
            Validation.Ck(v =>
            {
                v.NullOrEmpty("Cache key cannot be null or empty.", cacheKey);
                v.Null("Object entry cannot be null.", entry);
            });

            // Set is called without expiration options, so the entry stays until it is overwritten
            // or evicted.
            _mCache.Set<object>(cacheKey, entry);
        }

        public TRet GetCacheEntry<TRet>(string cacheKey) where TRet : class
        {
            Validation.Ck(v => 
                v.NullOrEmpty("Cache key cannot be null or empty.", cacheKey)
            );

            // A missing key yields null, and a stored value of another type throws
            // InvalidCastException.
            return _mCache.Get<TRet>(cacheKey);
        }

        public bool HasCacheEntry(string cacheKey)
        {
            // Unlike the other members, this one does not validate the key.
            return _mCache.TryGetValue(cacheKey, out _);
        }
    }
}
