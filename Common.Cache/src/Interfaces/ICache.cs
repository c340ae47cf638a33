/*
 * Contract for storing objects under string keys, testing presence and reading them back typed.
 */
namespace Common.Cache.Interfaces
{
    public interface ICache
    {
        void CreateCacheEntry(string cacheKey, object entry);

        TRet GetCacheEntry<TRet>(string cacheKey)
            where TRet : class;

        bool HasCacheEntry(string cacheKey);
    }
}
