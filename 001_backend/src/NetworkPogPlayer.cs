/*
 * Keeps a static registry of the networked player objects: each one joins Players when it starts
 * on a client, this client's own becomes LocalPlayer, and destroying it removes it from both.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>
/// The player object the network manager spawns for each connection (NetworkManager.playerPrefab).
/// </summary>
public class NetworkPogPlayer : NetworkBehaviour
{
    public static NetworkPogPlayer LocalPlayer;
    public static List<NetworkPogPlayer> Players = new List<NetworkPogPlayer>();

    public override void OnStartClient()
    {
        base.OnStartClient();
        // PogsManager ends a match when fewer than two of these remain.
        Players.Add(this);
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        LocalPlayer = this;
    }

    void OnDestroy()
    {
        Players.Remove(this);
        if (LocalPlayer == this)
        {
            LocalPlayer = null;
        }
    }
}
