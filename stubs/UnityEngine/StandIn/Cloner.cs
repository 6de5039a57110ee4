// Helper of the Unity engine stand-in (not Unity API): Instantiate's deep copy of a GameObject subtree.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Cloner
    {
        /// <summary>Copies the subtree (names, active flags, transforms, components with their serialized
        /// fields, references inside the subtree going to the copies), puts it under the parent keeping
        /// its local values, then into the scene: Awake and OnEnable run if it is active.</summary>
        internal static Object Instantiate(Object original, Transform parent)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                throw new ArgumentException("Instantiate of " + original.GetType().Name + " is not supported by the stand-in.");

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CreateCopies(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component)
                    SerializedFields.CopyFields(pair.Key, pair.Value, map);
            clone.m_Name = source.m_Name + "(Clone)";
            clone.m_Transform.SetParent(parent, false);
            World.Adopt(clone);
            return map[original];
        }

        static GameObject CreateCopies(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.m_Name, true);
            copy.m_ActiveSelf = original.m_ActiveSelf;
            if (original.m_Transform is RectTransform)
                copy.m_Transform.ReplaceWithRectTransform();
            map[original] = copy;
            map[original.m_Transform] = copy.m_Transform;
            foreach (Component c in original.m_Components)
            {
                if (c is Transform)
                    continue;
                Component component = (Component)SerializedFields.Create(c.GetType());
                component.m_GameObject = copy;
                copy.m_Components.Add(component);
                map[c] = component;
            }
            foreach (Transform child in original.m_Transform.m_Children)
            {
                GameObject childCopy = CreateCopies(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = copy.m_Transform;
                copy.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return copy;
        }
    }
}
