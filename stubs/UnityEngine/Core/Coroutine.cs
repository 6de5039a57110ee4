// Stand-in of the Unity engine: coroutines and what they can yield (YieldInstruction, Coroutine,
// WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, WaitUntil, WaitForSecondsRealtime).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running routine of a MonoBehaviour; its stack holds the nested IEnumerators.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_Frame;
        internal float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }
    }

    /// <summary>Waits for scaled game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Resumes after the frame's LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield that waits while keepWaiting is true (checked once per frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>Waits for real time, whatever the time scale.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Seconds;
        float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time) { m_Seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f)
                    m_WaitUntil = Time.realtimeSinceStartup + m_Seconds;
                if (Time.realtimeSinceStartup < m_WaitUntil)
                    return true;
                m_WaitUntil = -1f;
                return false;
            }
        }
    }

    /// <summary>An operation that runs over frames; a coroutine yielding it resumes once it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
    }
}
