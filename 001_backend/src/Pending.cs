// Scaffolding: the project's own classes that are still missing, declared with the members their callers use. Each body throws until the class is written for real (DESIGN.md "Whole build first").
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class PogsManager : NetworkBehaviour
{
    public class ReconnectData
    {
        public string matchType;
        public string matchId;
        public string roomName;
        public string password;
        public string hostId;
        public string clientId;
        public bool isHost;
        public bool clientStart;
        public List<GameplayStats.PogDetail> remainingPogs;
        public List<GameplayStats.PogDetail> hostFlippedPogs;
        public List<GameplayStats.PogDetail> clientFlippedPogs;
    }

    public bool IsClientPogsManagerReady;
    public bool IsPlayingWithAI;
    public bool ClientWaitingForNotifyFlip;
    public bool RematchRequestSent;
    public bool RematchRequestReceived;
    public string OpponentId;
    public ReconnectData DataToReconnect;

    public static void ClientCachedPogsExchange() { throw new NotImplementedException("pending"); }
    public void StartMultiplayer() { throw new NotImplementedException("pending"); }
    public void StartMultiplayerAsClient() { throw new NotImplementedException("pending"); }
    public void StartMultiplayerWithAI() { throw new NotImplementedException("pending"); }
    public void OnReceivedOpponentCancel() { throw new NotImplementedException("pending"); }
    public void PlayNetworkedSound(string soundName) { throw new NotImplementedException("pending"); }
    public void SendTaunt(int id) { throw new NotImplementedException("pending"); }
    public void WantRematch() { throw new NotImplementedException("pending"); }
}

namespace backend
{
}
