// Stand-in for the Unity engine (UnityEngine): asset bundles and their cache, plain and always empty.
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public bool Contains(string name)
        {
            return false;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    // Done at once, with no asset.
    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest()
        {
            isDone = true;
            progress = 1f;
        }

        public Object asset { get { return null; } }
    }

    public class Caching
    {
        public static bool ready { get { return true; } }

        public static bool CleanCache()
        {
            return true;
        }

        public static bool IsVersionCached(string url, int version)
        {
            return false;
        }
    }
}
