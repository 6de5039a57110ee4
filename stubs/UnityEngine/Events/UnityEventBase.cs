// Stand-in of the Unity engine: UnityEngine.Events.UnityEventBase, the list of listeners of a UnityEvent.
// Only runtime listeners exist here: the Inspector's persistent ones are not loaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Not serialized, as in Unity: a copy made by Instantiate starts without runtime listeners.
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        internal void AddCall(Delegate call)
        {
            m_Calls.Add(call);
        }

        internal void RemoveCall(Delegate call)
        {
            m_Calls.RemoveAll(c => c.Equals(call));
        }

        /// <summary>The listeners as they are when the event is invoked: a listener added during Invoke waits for the next one.</summary>
        internal Delegate[] PrepareInvoke()
        {
            return m_Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }
    }
}
