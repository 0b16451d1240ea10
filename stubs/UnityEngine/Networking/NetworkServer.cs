// Stand-in for Unity's UNET (UnityEngine.Networking): one process is server and client.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkServer
    {
        internal static bool active;
        internal static NetworkConnection localConnection;
        private static readonly List<GameObject> spawned = new List<GameObject>();

        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            // Unlike Unity, no NetworkIdentity is required on obj and nothing goes over a network:
            // OnStartClient runs inside this call.
            spawned.Add(obj);
            obj.SetActive(true);
            if (!NetworkClient.active)
            {
                return;
            }
            foreach (NetworkBehaviour behaviour in obj.transform.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                if (behaviour.gameObject != obj)
                {
                    continue;
                }
                try
                {
                    behaviour.OnStartClient();
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception in OnStartClient:" + e.Message + " " + e.StackTrace);
                }
            }
        }

        internal static void Listen()
        {
            active = true;
            localConnection = new NetworkConnection();
            localConnection.isReady = true;
        }

        internal static void Shutdown()
        {
            active = false;
            localConnection = null;
        }

        // A fresh engine has no server or client running.
        internal static void Reset()
        {
            Shutdown();
            spawned.Clear();
            NetworkClient.active = false;
        }

        internal static void DestroySpawnedObjects()
        {
            foreach (GameObject obj in spawned)
            {
                if (obj != null)
                {
                    Object.Destroy(obj);
                }
            }
            spawned.Clear();
        }
    }

    public class NetworkConnection
    {
        public bool isReady;
    }

    public class NetworkClient
    {
        internal static bool active;
    }
}
