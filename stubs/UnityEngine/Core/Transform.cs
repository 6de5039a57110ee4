// Stand-in of the Unity engine: UnityEngine.Transform, position, rotation and scale in a parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public Transform root => m_Parent == null ? this : m_Parent.root;

        public int childCount => m_Children.Count;

        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        /// <summary>Rotates by Euler angles in local space.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        /// <summary>A point from this transform's space to world space (scale, rotation, translation, then the parents').</summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, point) + localPosition;
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        /// <summary>A point from world space to this transform's space.</summary>
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            p = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
            return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
        }

        static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves under a new parent (at the end of its children); worldPositionStays keeps the world position.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent)
                return;
            for (Transform p = parent; p != null; p = p.m_Parent)
                if (p == this)
                    return;
            Vector3 world = position;
            Quaternion worldRotation = rotation;
            bool wasActive = m_GameObject.activeInHierarchy;

            if (m_Parent != null)
                m_Parent.m_Children.Remove(this);
            else
                World.RemoveRoot(m_GameObject);
            m_Parent = parent;
            if (parent != null)
                parent.m_Children.Add(this);
            else if (!m_GameObject.m_IsAsset)
                World.AddRoot(m_GameObject);

            // With worldPositionStays, this stub restores only the world position and rotation,
            // and localScale is left as it was, so the world scale changes under a scaled parent.
            // Unity also adjusts localScale so that the world scale stays the same.
            if (worldPositionStays)
            {
                rotation = worldRotation;
                position = world;
            }
            if (m_GameObject.activeInHierarchy != wasActive)
                World.ActivationChanged(m_GameObject, !wasActive);
        }

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>A child by name, or a descendant by a "/" path; inactive ones count.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.m_Name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : World.RootsOf(this);

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>The children in order; enumerated by index, as Unity does.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
                yield return m_Children[i];
        }

        /// <summary>Puts a RectTransform (with its default anchors and size) in this Transform's place,
        /// keeping the hierarchy, rotation and scale.</summary>
        internal RectTransform ReplaceWithRectTransform()
        {
            RectTransform rt = new RectTransform();
            rt.m_GameObject = m_GameObject;
            rt.m_Parent = m_Parent;
            rt.m_Children = m_Children;
            rt.m_LocalRotation = m_LocalRotation;
            rt.m_LocalScale = m_LocalScale;
            foreach (Transform child in m_Children)
                child.m_Parent = rt;
            List<Transform> siblings = Siblings;
            int index = siblings.IndexOf(this);
            if (index >= 0)
                siblings[index] = rt;
            m_GameObject.m_Components[0] = rt;
            m_GameObject.m_Transform = rt;
            m_Destroyed = true;
            rt.m_LocalPosition = new Vector3(0f, 0f, m_LocalPosition.z);
            return rt;
        }
    }
}
