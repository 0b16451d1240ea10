/*
 * Runs PVP commands one at a time. Add enqueues a command. TryGet hands out the head without
 * removing it and sets the processing flag. Finish dequeues that head, runs its callback with the
 * outcome and clears the flag. Each successful TryGet must be paired with exactly one Finish,
 * since Finish always dequeues and TryGet refuses while the flag is set.
 */
namespace backend
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    internal class PVPCommandQueue
    {
        public enum Type
        {
            None,

            // EXTERNAL
            ClientInvite,
            ClientCancelInvite,
            ClientDeclineInvite,
            ClientAcceptInvite,
            ClientSlams,
            ClientEndMatch,
            ClientEndMatchDisconnected,

            // FROM SERVER (REMOTE)
            ServerMatchFound,
            ServerDeclineMatch,
            ServerAcceptMatch,
            ServerStartMatch,
            ServerCancelInvite,
        }

        public class Command
        {
            public Type type;
            public object param;
            /// <summary>
            /// Receives Finish's status and result; may be null.
            /// </summary>
            public Action<bool, object> callback;

            public Command()
            {
            }

            public void Reset()
            {
                this.type = Type.None;
                this.param = string.Empty;
                this.callback = null;
            }
        }

        private readonly Queue<Command> commands;
        private bool processing;

        public PVPCommandQueue()
        {
            this.commands = new Queue<Command>();
            this.processing = false;
        }

        public void Add(Type type, object param = null, Action<bool, object> callback = null)
        {
            commands.Enqueue(CreateCommand(type, param, callback));
        }

        public Command CreateCommand(Type type, object param = null, Action<bool, object> callback = null)
        {
            var command = new Command();
            command.type = type;
            command.param = param;
            command.callback = callback;
            return command;
        }

        public bool IsProcessing
        {
            get
            {
                return this.processing;
            }
        }

        /// <summary>
        /// Returns false while a command is already out or the queue is empty.
        /// </summary>
        public bool TryGet(out Command cmd)
        {
            if (this.processing || this.commands.Count == 0)
            {
                cmd = null;
                return false;
            }
            processing = true;

            // Peek leaves the command queued until Finish removes it.
            cmd = this.commands.Peek();

            return true;
        }

        public void Finish(bool status, object result = null)
        {
            // Finish on an empty queue makes Dequeue throw InvalidOperationException.
            var command = this.commands.Dequeue();
            if (command.callback != null) 
            {
                command.callback(status, result);
            }
            // Cleared after the callback, so a TryGet made inside the callback returns false.
            this.processing = false;
        }
    }
}
