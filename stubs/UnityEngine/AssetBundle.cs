// Stand-in for the Unity engine (UnityEngine): asset bundles, plain and always empty (their files are not read), and
// their cache: a folder AssetBundleCache under Application.persistentDataPath, a file per url and version.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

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

        private static string Folder { get { return Path.Combine(Application.persistentDataPath, "AssetBundleCache"); } }

        public static bool CleanCache()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            return true;
        }

        public static bool IsVersionCached(string url, int version)
        {
            return File.Exists(FileOf(url, version));
        }

        internal static string FileOf(string url, int version)
        {
            return Path.Combine(Folder, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "." + version);
        }
    }
}
