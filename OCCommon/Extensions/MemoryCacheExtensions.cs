using System.Runtime.Caching;

namespace OCCommon.Extensions
{
    /// <summary>
    /// Typed MemoryCache lookups: the as cast returns null for a missing key or an entry of another
    /// type.
    /// </summary>
    public static class MemoryCacheExtensions
    {
        public static T Get<T>(this MemoryCache me, string key) where T : class
        {
            return me.Get(key) as T;
        }

        public static T AddOrGetExisting<T>(this MemoryCache me, string key, object value,
            CacheItemPolicy policy) where T : class
        {
            // MemoryCache returns the existing entry, or null when the value was newly added.
            return me.AddOrGetExisting(key, value, policy) as T;
        }
    }
}
