// Stand-in of the Unity engine: UnityEngine.Object, the base of every engine object.
// A destroyed object compares equal to null, as in Unity.
using System;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.m_GameObject, null) ? c.m_GameObject.m_Name : m_Name; }
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null))
                    c.m_GameObject.m_Name = value;
                else
                    m_Name = value;
            }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Clones the object (a GameObject with its subtree, or a component with its GameObject).</summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);

        /// <summary>Clones the object under a parent, keeping its local position.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
                World.DestroyLater(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
                World.DestroyNow(obj);
        }

        /// <summary>Keeps a root GameObject alive when a scene is loaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
                return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        /// <summary>The first component of type T on an active object of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in World.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_Components)
                    if (c is T t)
                        return t;
            }
            return null;
        }
    }
}
