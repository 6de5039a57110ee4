// Helper of the Unity engine stand-in (not Unity API): the loaded scene's objects and their life.
// Keeps the root objects, the live MonoBehaviours, the running coroutines and what waits for the
// end of the frame (destroys, a scene load); sends the messages found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>
    /// Tracks the scene's root transforms, live scripts, running coroutines and queued destroys,
    /// and drives the script life cycle by sending messages found by reflection. Adopt and
    /// ComponentAdded register MonoBehaviours and send Awake and OnEnable only when their objects
    /// are active in the hierarchy. Deactivation and destroys walk whole subtrees, sending
    /// OnDisable and OnDestroy and stopping coroutines. Each RunFrame call runs one frame in this
    /// order: Start, Update, the coroutines that are ready, LateUpdate, the end-of-frame
    /// coroutines, the queued destroys, and then any queued scene load, which keeps only
    /// DontDestroyOnLoad roots.
    /// </summary>
    internal static class World
    {
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_ToDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string s_SceneToLoad;
        internal static int s_Frame;

        #region Hierarchy

        internal static void AddRoot(GameObject go)
        {
            if (!s_Roots.Contains(go.m_Transform))
                s_Roots.Add(go.m_Transform);
        }

        internal static void RemoveRoot(GameObject go) => s_Roots.Remove(go.m_Transform);

        internal static List<Transform> RootsOf(Transform t) => s_Roots.Contains(t) ? s_Roots : new List<Transform> { t };

        /// <summary>Every object of the scene, depth first from the roots in order.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (Transform root in s_Roots.ToArray())
                foreach (GameObject go in Subtree(root.m_GameObject))
                    yield return go;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                foreach (GameObject below in Subtree(child.m_GameObject))
                    yield return below;
        }

        /// <summary>Puts built or cloned assets into the scene, then runs Awake and OnEnable on those active.</summary>
        internal static void Adopt(params GameObject[] roots)
        {
            foreach (GameObject root in roots)
            {
                foreach (GameObject go in Subtree(root))
                {
                    go.m_IsAsset = false;
                    foreach (Component c in go.m_Components)
                        if (c is MonoBehaviour mb)
                            s_Behaviours.Add(mb);
                }
                if (root.m_Transform.m_Parent == null)
                    AddRoot(root);
            }
            foreach (GameObject root in roots)
                if (root.activeInHierarchy)
                    Activate(root);
        }

        #endregion

        #region Messages

        internal static void ComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour mb) || mb.m_GameObject.m_IsAsset)
                return;
            s_Behaviours.Add(mb);
            if (mb.m_GameObject.activeInHierarchy)
            {
                Awake(mb);
                if (mb.m_Enabled && mb.m_GameObject.activeInHierarchy)
                    Enable(mb);
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (active)
                Activate(go);
            else
                Deactivate(go);
        }

        /// <summary>Awake (first time) and OnEnable down the subtree, while the objects stay active.</summary>
        static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                    return;
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (!mb.m_Awoken)
                        Awake(mb);
                    if (mb.m_Enabled && go.activeInHierarchy)
                        Enable(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.activeInHierarchy)
                    Activate(child.m_GameObject);
        }

        /// <summary>OnDisable down the subtree; the coroutines of its scripts stop.</summary>
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopAllCoroutines(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                Deactivate(child.m_GameObject);
        }

        static void Awake(MonoBehaviour mb)
        {
            mb.m_Awoken = true;
            Send(mb, "Awake");
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
                return;
            mb.m_OnEnableCalled = true;
            Send(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled)
                return;
            mb.m_OnEnableCalled = false;
            Send(mb, "OnDisable");
        }

        /// <summary>Calls a parameterless message method (also private, also of a base class); an exception is logged.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo method = FindMessage(mb.GetType(), message);
            if (method == null)
                return;
            try
            {
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            if (s_Messages.TryGetValue((type, message), out MethodInfo method))
                return method;
            for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            s_Messages[(type, message)] = method;
            return method;
        }

        #endregion

        #region Destroy

        internal static void DestroyLater(Object obj)
        {
            if (!s_ToDestroy.Contains(obj))
                s_ToDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
                DestroyGameObject(go);
            else if (obj is Transform t)
                Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c)
                DestroyComponent(c);
            else
                obj.m_Destroyed = true;
        }

        /// <summary>OnDisable then OnDestroy down the subtree; the object leaves its parent and becomes null.</summary>
        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed)
                return;
            Deactivate(go);
            Transform t = go.m_Transform;
            if (t.m_Parent != null)
                t.m_Parent.m_Children.Remove(t);
            else
                RemoveRoot(go);
            foreach (GameObject below in Subtree(go))
            {
                foreach (Component c in below.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.m_Awoken)
                            Send(mb, "OnDestroy");
                        s_Behaviours.Remove(mb);
                    }
                    c.m_Destroyed = true;
                }
                below.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                StopAllCoroutines(mb);
                if (mb.m_Awoken)
                    Send(mb, "OnDestroy");
                s_Behaviours.Remove(mb);
            }
            c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null)
                return;
            coroutine.m_Done = true;
            s_Coroutines.Remove(coroutine);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.m_Owner == owner)
                    StopCoroutine(c);
        }

        /// <summary>Runs the coroutine to its next yield; a nested IEnumerator runs inside it.</summary>
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(c);
                    return;
                }
                if (c.m_Done)
                    return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                        StopCoroutine(c);
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Wait = yielded;
                c.m_Frame = s_Frame;
                if (yielded is WaitForSeconds seconds)
                    c.m_ResumeTime = Time.time + seconds.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case WaitForSeconds _:
                    return Time.time >= c.m_ResumeTime;
                case AsyncOperation operation:
                    return operation.isDone;
                case WaitForEndOfFrame _:
                    return false;
                case Coroutine other:
                    return other.m_Done;
                default:
                    return true;
            }
        }

        #endregion

        #region Frame

        /// <summary>Destroys to do, or coroutines waiting on time or on an operation.</summary>
        internal static bool HasPendingWork()
        {
            if (s_ToDestroy.Count > 0)
                return true;
            foreach (Coroutine c in s_Coroutines)
                if (!c.m_Done && (c.m_Wait is WaitForSeconds || c.m_Wait is AsyncOperation || c.m_Stack.Peek() is WaitForSecondsRealtime))
                    return true;
            return false;
        }

        /// <summary>Start for new scripts, Update, coroutines, LateUpdate, then the end of the frame.</summary>
        internal static void RunFrame()
        {
            // Unlike Unity, which also calls FixedUpdate on scripts, this frame sends only Start,
            // Update and LateUpdate.
            s_Frame++;
            MonoBehaviour[] behaviours = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours)
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
                    Send(mb, "Update");

            foreach (Coroutine c in s_Coroutines.ToArray())
                if (!c.m_Done && c.m_Frame != s_Frame && Ready(c))
                    Step(c);

            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
                    Send(mb, "LateUpdate");

            foreach (Coroutine c in s_Coroutines.ToArray())
                if (!c.m_Done && c.m_Wait is WaitForEndOfFrame)
                    Step(c);

            while (s_ToDestroy.Count > 0)
            {
                Object obj = s_ToDestroy[0];
                s_ToDestroy.RemoveAt(0);
                if (obj)
                    DestroyNow(obj);
            }

            if (s_SceneToLoad != null)
            {
                string scene = s_SceneToLoad;
                s_SceneToLoad = null;
                foreach (Transform root in s_Roots.ToArray())
                    if (!root.m_GameObject.m_DontDestroyOnLoad)
                        DestroyNow(root.m_GameObject);
                Views.LoadScene(scene);
            }
        }

        #endregion
    }
}
