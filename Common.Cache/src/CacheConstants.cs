/*
 * Shared integer defaults: a cache timeout in seconds and a page size.
 */
namespace Common.Cache
{
    public static class CacheConstants
    {
        public const int DEFAULT_CACHE_TIMEOUT_IN_SECONDS = 10;
        public const int DEFAULT_PAGE_SIZE = 10;
    }
}
