// Stand-in for Unity's UNET (UnityEngine.Networking): one process is server and client.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void ResponseDelegate<T>(T response);

        private class HostedMatch
        {
            public NetworkID networkId;
            public string name;
            public string password;
            public uint size;
            public bool advertise;
            public List<NodeID> nodes = new List<NodeID>();
        }

        /// <summary>
        /// Unlike Unity, whose NetworkMatch sends each request to the matchmaking service at
        /// baseUri and answers later from a coroutine, this stub keeps matches in a static list
        /// shared by every instance, ignores baseUri, runs the callback before returning and
        /// returns null in place of a coroutine.
        /// </summary>
        private static readonly List<HostedMatch> hosted = new List<HostedMatch>();
        private static ulong lastNetworkId;
        private static ushort lastNodeId;

        public Uri baseUri { get; set; } = new Uri("https://mm.unet.unity3d.com");

        public Coroutine CreateMatch(CreateMatchRequest req, ResponseDelegate<CreateMatchResponse> callback)
        {
            HostedMatch match = new HostedMatch();
            match.networkId = (NetworkID)(++lastNetworkId);
            match.name = req.name ?? string.Empty;
            match.password = req.password ?? string.Empty;
            match.size = req.size;
            match.advertise = req.advertise;
            match.nodes.Add(NewNode());
            hosted.Add(match);

            CreateMatchResponse response = new CreateMatchResponse();
            response.success = true;
            response.networkId = match.networkId;
            Answer(callback, response);
            return null;
        }

        public Coroutine ListMatches(ListMatchRequest req, ResponseDelegate<ListMatchResponse> callback)
        {
            List<MatchDesc> found = new List<MatchDesc>();
            foreach (HostedMatch match in hosted)
            {
                if (!match.advertise)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(req.nameFilter) && match.name.IndexOf(req.nameFilter, StringComparison.Ordinal) < 0)
                {
                    continue;
                }
                if (!req.includePasswordMatches && match.password.Length > 0)
                {
                    continue;
                }
                MatchDesc desc = new MatchDesc();
                desc.networkId = match.networkId;
                desc.name = match.name;
                desc.currentSize = match.nodes.Count;
                found.Add(desc);
            }
            if (req.pageSize > 0)
            {
                int skip = Math.Min(found.Count, Math.Max(0, req.pageNum) * req.pageSize);
                found = found.GetRange(skip, Math.Min(req.pageSize, found.Count - skip));
            }

            ListMatchResponse response = new ListMatchResponse();
            response.success = true;
            response.matches = found;
            Answer(callback, response);
            return null;
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, ResponseDelegate<JoinMatchResponse> callback)
        {
            JoinMatchResponse response = new JoinMatchResponse();
            response.networkId = NetworkID.Invalid;
            response.nodeId = NodeID.Invalid;
            HostedMatch match = Find(netId);
            if (match != null && match.nodes.Count < match.size
                && (match.password.Length == 0 || match.password == matchPassword))
            {
                NodeID node = NewNode();
                match.nodes.Add(node);
                response.success = true;
                response.networkId = match.networkId;
                response.nodeId = node;
            }
            Answer(callback, response);
            return null;
        }

        public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, ResponseDelegate<BasicResponse> callback)
        {
            HostedMatch match = Find(netId);
            BasicResponse response = new BasicResponse();
            response.success = match != null && match.nodes.Remove(dropNodeId);
            if (match != null && match.nodes.Count == 0)
            {
                hosted.Remove(match);
            }
            Answer(callback, response);
            return null;
        }

        public Coroutine DestroyMatch(NetworkID netId, ResponseDelegate<BasicResponse> callback)
        {
            BasicResponse response = new BasicResponse();
            response.success = hosted.Remove(Find(netId));
            Answer(callback, response);
            return null;
        }

        private static HostedMatch Find(NetworkID netId)
        {
            return hosted.Find(m => m.networkId == netId);
        }

        private static NodeID NewNode()
        {
            if (++lastNodeId == (ushort)NodeID.Invalid)
            {
                ++lastNodeId;
            }
            return (NodeID)lastNodeId;
        }

        private static void Answer<T>(ResponseDelegate<T> callback, T response)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback(response);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
