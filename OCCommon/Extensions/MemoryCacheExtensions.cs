using System.Runtime.Caching;

namespace OCCommon.Extensions
{
    public static class MemoryCacheExtensions
    {
        public static T Get<T>(this MemoryCache me, string key) where T : class
        {
            var retVal = me.Get(key) as T;
            return retVal;
        }

        public static T AddOrGetExisting<T>(this MemoryCache me, string key, object value,
            CacheItemPolicy policy) where T : class
        {
            var retVal = me.AddOrGetExisting(key, value, policy) as T;
            return retVal;
        }
    }
}
