// Stand-in of the Unity engine: UnityEngine.GameObject, an object of the scene holding components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>Part of an asset (a loaded prefab or a file being built): never active, never awake.</summary>
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool isAsset)
        {
            m_Name = name;
            m_IsAsset = isAsset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!isAsset)
                World.AddRoot(this);
        }

        public GameObject gameObject => this;

        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object reads as inactive here, whereas Unity throws a
                // MissingReferenceException when a destroyed GameObject is accessed.
                if (m_IsAsset || m_Destroyed)
                    return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf)
                        return false;
                return true;
            }
        }

        /// <summary>Activates or deactivates the object; OnEnable/OnDisable (and Awake on first activation) follow.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (activeInHierarchy != was)
                World.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component (and those it requires); a RectTransform replaces the Transform.</summary>
        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
                if (typeof(Component).IsAssignableFrom(require.m_Type0) && !require.m_Type0.IsAbstract && GetComponent(require.m_Type0) == null)
                    AddComponent(require.m_Type0);

            if (type == typeof(RectTransform))
                return m_Transform as RectTransform ?? m_Transform.ReplaceWithRectTransform();
            if (type == typeof(Transform))
                return m_Transform;

            Component component = (Component)SerializedFields.Create(type);
            component.m_GameObject = this;
            m_Components.Add(component);
            World.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t)
                    return t;
            return default;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_Components)
                if (c is T t)
                    found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        /// <summary>The first T on this object or below it, depth first.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>The first T on this object or above it; only active objects count.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy)
                    continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(m_Transform, includeInactive, found, true);
            return found.ToArray();
        }

        // As in Unity, the object's own components count even when it is inactive.
        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found, bool self = false)
        {
            if (!self && !includeInactive && !t.m_GameObject.activeInHierarchy)
                return;
            foreach (Component c in t.m_GameObject.m_Components)
                if (c is T match)
                    found.Add(match);
            foreach (Transform child in t.m_Children.ToArray())
                CollectInChildren(child, includeInactive, found);
        }

        /// <summary>An active object by name, or by a "/" path ("A/B" ends with A then B; "/A/B" starts at a root).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool fromRoot = name.StartsWith("/");
            foreach (GameObject go in World.SceneObjects())
            {
                if (go.activeInHierarchy && MatchesPath(go.m_Transform, parts, fromRoot))
                    return go;
            }
            return null;
        }

        static bool MatchesPath(Transform t, string[] parts, bool fromRoot)
        {
            int i = parts.Length - 1;
            for (; i >= 0 && parts[i].Length > 0; i--)
            {
                if (t == null || t.m_GameObject.m_Name != parts[i])
                    return false;
                t = t.m_Parent;
            }
            return !fromRoot || t == null;
        }
    }
}
