// Stand-in of the Unity engine: UnityEngine.Serialization.FormerlySerializedAsAttribute (the namespace is imported).
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// The old name is ignored; Unity loads data saved under that name.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
