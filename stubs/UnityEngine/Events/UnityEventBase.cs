// Stand-in of the Unity engine: UnityEngine.Events.UnityEventBase, the list of listeners of a UnityEvent.
// The persistent listeners are those wired in the Inspector (here: declared in a view file); they are
// called first, then the runtime listeners, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>An Inspector call: a method of a target object, with no argument, a fixed one, or
        /// (dynamic) the event's own arguments.</summary>
        internal sealed class PersistentCall
        {
            internal Object m_Target;
            internal MethodInfo m_Method;
            internal bool m_Dynamic;
            internal object[] m_Arguments = new object[0];
        }

        // Kept by Instantiate (targets inside the copy go to their copies), as the Inspector's wiring is.
        internal readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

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

        /// <summary>The listeners as they are when the event is invoked: a listener added during Invoke waits
        /// for the next one. The persistent calls run first; one whose target is destroyed is skipped.</summary>
        internal Delegate[] PrepareInvoke(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (!call.m_Target)
                    continue;
                try
                {
                    call.m_Method.Invoke(call.m_Target, call.m_Dynamic ? args : call.m_Arguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            return m_Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }
    }
}
