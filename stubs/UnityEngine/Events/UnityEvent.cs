// Stand-in of the Unity engine: UnityEngine.Events.UnityEvent with zero, one and two arguments.
// Invoke calls the listeners in the order they were added; an exception goes to the caller, as in Unity.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in PrepareInvoke())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in PrepareInvoke(arg0))
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in PrepareInvoke(arg0, arg1))
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }
}
