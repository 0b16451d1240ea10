/*
 * Builds a parameterless request for the data version; both callbacks go straight to the base
 * class.
 */
using System;

namespace backend
{
    public class GetDataVersion : Request
    {
        public GetDataVersion(Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) { }

        public override MessageType Type
        {
            get
            {
                return MessageType.GetDataVersion;
            }
        }
    }
}
