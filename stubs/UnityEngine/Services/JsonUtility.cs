// Stand-in of the Unity engine: UnityEngine.JsonUtility with Unity's rules, on Newtonsoft.Json:
// only the fields Unity serializes (public or [SerializeField], not [NonSerialized], inherited ones
// too, of serializable types), no properties; enums as numbers; a null string is written "" and a null
// array or list []; fields missing from the JSON keep the values the constructor gave them;
// ISerializationCallbackReceiver is called.
using System;
using Newtonsoft.Json;
using UnityStandIn;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
        };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, s_Settings);
        }

        public static T FromJson<T>(string json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));
            return JsonConvert.DeserializeObject<T>(json, s_Settings);
        }
    }
}
