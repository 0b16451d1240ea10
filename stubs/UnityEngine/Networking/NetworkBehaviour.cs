// Stand-in for Unity's UNET (UnityEngine.Networking): one process is server and client.
using System;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer
        {
            get { return NetworkServer.active; }
        }

        public bool isClient
        {
            get { return NetworkClient.active; }
        }

        public NetworkConnection connectionToClient
        {
            get { return NetworkServer.localConnection; }
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

        public virtual void OnStopAuthority()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    // Commands and client RPCs are plain calls here: the one process is the server and every client.
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }
}
