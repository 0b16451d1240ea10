// Stand-in for Unity's UNET (UnityEngine.Networking): one process is server and client.
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public abstract class Request
    {
    }

    public class CreateMatchRequest : Request
    {
        public string name { get; set; }
        public uint size { get; set; }
        public bool advertise { get; set; }
        public string password { get; set; }
        public int eloScore { get; set; }
    }

    public class ListMatchRequest : Request
    {
        public int pageSize { get; set; }
        public int pageNum { get; set; }
        public string nameFilter { get; set; }
        public bool includePasswordMatches { get; set; }
        public int eloScore { get; set; }
    }

    public abstract class Response
    {
        public bool success { get; set; }
    }

    public class BasicResponse : Response
    {
    }

    public class CreateMatchResponse : BasicResponse
    {
        public NetworkID networkId { get; set; }
    }

    public class JoinMatchResponse : BasicResponse
    {
        public NetworkID networkId { get; set; }
        public NodeID nodeId { get; set; }
    }

    public class ListMatchResponse : BasicResponse
    {
        internal List<MatchDesc> matches;
    }

    public class MatchDesc
    {
        public NetworkID networkId { get; set; }
        public string name { get; set; }
        public int currentSize { get; set; }
    }
}
