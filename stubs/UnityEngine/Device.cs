// Stand-in for the Unity engine (UnityEngine): device facts as plain values; Android calls do nothing.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum NetworkReachability
    {
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class SystemInfo
    {
        // Stable for this machine: the SHA-1 of its name, in hex.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        /// <summary>
        /// A fixed name here; Unity reports the device's actual model.
        /// </summary>
        public static string deviceModel { get { return "Stand-in Device"; } }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static int systemMemorySize
        {
            // Memory the .NET GC may use, in MB, which can be less than the RAM Unity reports.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }
    }

    // No network probe: the answer is there at once, 0 ms.
    public class Ping
    {
        public Ping(string address)
        {
        }

        public bool isDone { get { return true; } }

        public int time { get { return 0; } }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject()
        {
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
