// Helper of the Unity engine stand-in (not Unity API): Unity's rules for which fields are serialized.
// Used by Instantiate (copying), the views loader (setting) and JsonUtility (reading and writing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of a type, base classes first: public or [SerializeField] instance
        /// fields, not readonly, not [NonSerialized], of a type Unity serializes.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields))
                return fields;
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                chain.Insert(0, t);
            fields = chain
                .SelectMany(t => t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                            && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
                .ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        /// <summary>Primitives, enums, strings, engine structs, engine objects, UnityEvents, [Serializable]
        /// classes and structs of the app, and one-level arrays and List&lt;T&gt; of those.</summary>
        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            Type element = ElementType(t);
            if (element != null)
                return ElementType(element) == null && IsSerializable(element);
            if ((t.IsValueType && t.Namespace == "UnityEngine") || IsUnityEvent(t))
                return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly;
        }

        static bool IsUnityEvent(Type t) => typeof(UnityEventBase).IsAssignableFrom(t);

        /// <summary>The element type of an array or a List&lt;T&gt;, else null.</summary>
        internal static Type ElementType(Type t)
        {
            if (t.IsArray)
                return t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return t.GetGenericArguments()[0];
            return null;
        }

        static ConstructorInfo ParameterlessConstructor(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        }

        internal static bool HasParameterlessConstructor(Type type) => ParameterlessConstructor(type) != null;

        /// <summary>A new object by its parameterless constructor; a type without one is made uninitialized,
        /// as Unity makes it; a script among them (one that declares only constructors with parameters) still
        /// gets the engine's part: the constructor of its nearest base that has a parameterless one runs.</summary>
        internal static object Create(Type type)
        {
            if (HasParameterlessConstructor(type))
                return Activator.CreateInstance(type, true);
            object instance = RuntimeHelpers.GetUninitializedObject(type);
            for (Type t = type.BaseType; typeof(Object).IsAssignableFrom(t); t = t.BaseType)
            {
                ConstructorInfo baseConstructor = ParameterlessConstructor(t);
                if (baseConstructor != null)
                {
                    baseConstructor.Invoke(instance, null);
                    break;
                }
            }
            return instance;
        }

        /// <summary>Copies the serialized fields, references to objects in the map going to their copies;
        /// a UnityEvent keeps only its persistent calls (the Inspector's), not its runtime listeners.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is string || type.IsValueType)
                return value;
            if (IsUnityEvent(type))
            {
                UnityEventBase copy = (UnityEventBase)Create(value.GetType());
                foreach (UnityEventBase.PersistentCall call in ((UnityEventBase)value).m_PersistentCalls)
                    copy.m_PersistentCalls.Add(new UnityEventBase.PersistentCall
                    {
                        m_Target = map.TryGetValue(call.m_Target, out Object target) ? target : call.m_Target,
                        m_Method = call.m_Method,
                        m_Dynamic = call.m_Dynamic,
                        m_Arguments = Array.ConvertAll(call.m_Arguments, a => a is Object o && map.TryGetValue(o, out Object c) ? c : a),
                    });
                return copy;
            }
            Type element = ElementType(type);
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                    array.SetValue(CopyValue(source.GetValue(i), element, map), i);
                return array;
            }
            if (element != null)
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, element, map));
                return list;
            }
            object instance = Create(value.GetType());
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
