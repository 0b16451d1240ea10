// Stand-in for Unity events (UnityEngine.Events): runtime listener lists, no persistent (inspector) calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                m_Calls.Add(call);
            }
        }

        internal void RemoveCall(Delegate call)
        {
            m_Calls.RemoveAll(c => c.Equals(call));
        }

        // A copy, so that a listener may add or remove listeners while the event runs. As in Unity,
        // a listener whose target is a destroyed UnityEngine.Object is skipped.
        internal List<Delegate> GetLiveCalls()
        {
            List<Delegate> calls = new List<Delegate>(m_Calls.Count);
            foreach (Delegate call in m_Calls)
            {
                UnityEngine.Object target = call.Target as UnityEngine.Object;
                if (!ReferenceEquals(target, null) && target == null)
                {
                    continue;
                }
                calls.Add(call);
            }
            return calls;
        }
    }
}
