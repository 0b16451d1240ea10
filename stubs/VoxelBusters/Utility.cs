// Stand-in for VoxelBusters Cross Platform Native Plugins (VoxelBusters.NativePlugins): plain utility and network services.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public class Utility : MonoBehaviour
    {
        public string GetBundleVersion()
        {
            return Application.version;
        }
    }

    // Always connected, so the change event is never raised.
    public class NetworkConnectivity : MonoBehaviour
    {
        public delegate void NetworkConnectivityChanged(bool _isConnected);

        public static event NetworkConnectivityChanged NetworkConnectivityChangedEvent
        {
            add { }
            remove { }
        }
    }
}
