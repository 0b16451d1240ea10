/*
 * Builds a parameterless KeepAlive request that carries only its callback and its MessageType.
 */
using System;

namespace backend
{

    public class KeepAlive : Request
    {
        public KeepAlive(Action<Response> response) : base(response) { }

        public override MessageType Type
        {
            get
            {
                return MessageType.KeepAlive;
            }
        }
    }
}
