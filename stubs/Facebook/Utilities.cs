// Stand-in for the Facebook SDK for Unity (Facebook.Unity): its two public helpers, as in the SDK.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class Utilities
    {
        public static long TotalSeconds(this DateTime dateTime)
        {
            TimeSpan t = dateTime - new DateTime(1970, 1, 1);
            return (long)t.TotalSeconds;
        }

        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object found;
            if (dictionary.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
