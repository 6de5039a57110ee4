// Helper of the Unity engine stand-in (not Unity API): Newtonsoft.Json contracts with Unity's serialization
// rules, shared by JsonUtility and the views loader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>Newtonsoft contracts that follow Unity's serialization rules (see JsonUtility).</summary>
    internal class UnityContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return SerializedFields.Fields(objectType)
                .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType))
                .Cast<MemberInfo>()
                .ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            property.Ignored = false;
            FieldInfo field = (FieldInfo)member;
            if (!field.FieldType.IsValueType && field.FieldType != field.DeclaringType)
                property.ValueProvider = new EmptyForNull(field);
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            // Unity never calls a constructor with parameters: without a parameterless one the object is made uninitialized
            if (!objectType.IsValueType && !SerializedFields.HasParameterlessConstructor(objectType))
            {
                contract.CreatorParameters.Clear();
                contract.OverrideCreator = args => SerializedFields.Create(objectType);
            }
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
            {
                contract.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
            }
            return contract;
        }
    }

    /// <summary>Reads a null string as "", a null array or list as an empty one and a null [Serializable]
    /// object as a new one, as Unity writes them.</summary>
    class EmptyForNull : IValueProvider
    {
        readonly FieldInfo m_Field;

        public EmptyForNull(FieldInfo field) { m_Field = field; }

        public void SetValue(object target, object value) => m_Field.SetValue(target, value);

        public object GetValue(object target)
        {
            object value = m_Field.GetValue(target);
            if (value != null)
                return value;
            Type type = m_Field.FieldType;
            if (type == typeof(string))
                return "";
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            return SerializedFields.Create(type);
        }
    }
}
