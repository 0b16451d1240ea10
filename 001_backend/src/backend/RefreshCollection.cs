/*
 * Builds the RefreshCollection request for one player id and hands its two callbacks, the second
 * named for the worker thread, to the base class.
 */
using System;

namespace backend
{
    public class RefreshCollection : Request
    {
        public struct Params
        {
            public string playerID;
        }

        public RefreshCollection(RefreshCollection.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) 
        {
            this.apiParameters["player_id"] = args.playerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.RefreshCollection;
            }
        }
    }
}
