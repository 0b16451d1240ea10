// Stand-in for Unity's UNET (UnityEngine.Networking): one process is server and client.
using System.Collections.Generic;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public GameObject playerPrefab;
        public NetworkMatch matchMaker;
        public List<MatchDesc> matches;
        public bool isNetworkActive;

        private void Awake()
        {
            singleton = this;
        }

        public virtual NetworkClient StartHost()
        {
            if (NetworkServer.active)
            {
                Debug.LogError("StartServer listen failed.");
                return null;
            }
            NetworkServer.Listen();
            NetworkClient.active = true;
            isNetworkActive = true;
            AddLocalPlayer();
            // Unity returns the local client already connected to the server; the client returned
            // here holds no connection or state.
            return new NetworkClient();
        }

        // The local client's player object, spawned from playerPrefab as the host's client connects.
        private void AddLocalPlayer()
        {
            if (playerPrefab == null)
            {
                return;
            }
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.Spawn(player);
            foreach (NetworkBehaviour behaviour in player.transform.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                if (behaviour.gameObject == player)
                {
                    behaviour.OnStartLocalPlayer();
                }
            }
        }

        public void StopHost()
        {
            NetworkServer.Shutdown();
            StopClient();
        }

        public void StopClient()
        {
            isNetworkActive = false;
            NetworkClient.active = false;
            StopMatchMaker();
            NetworkServer.DestroySpawnedObjects();
        }

        public void StartMatchMaker()
        {
            matchMaker = gameObject.AddComponent<NetworkMatch>();
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null)
            {
                Destroy(matchMaker);
                matchMaker = null;
            }
            matches = null;
        }

        public virtual void OnMatchCreate(CreateMatchResponse matchInfo)
        {
            if (!matchInfo.success)
            {
                Debug.LogError("Create Failed:" + matchInfo);
                return;
            }
            StartHost();
        }

        /// <summary>
        /// Unlike Unity, whose handler starts a client connection to the joined match, this stub
        /// only sets the active flags, so nothing connects and no player is spawned for the joiner.
        /// </summary>
        public virtual void OnMatchJoined(JoinMatchResponse matchInfo)
        {
            if (!matchInfo.success)
            {
                Debug.LogError("Join Failed:" + matchInfo);
                return;
            }
            NetworkClient.active = true;
            isNetworkActive = true;
        }

        public virtual void OnMatchList(ListMatchResponse matchList)
        {
            matches = matchList.matches;
        }
    }
}
