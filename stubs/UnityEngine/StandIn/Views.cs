// Helper of the Unity engine stand-in (not Unity API): builds prefabs and scenes from their view files.
// A view file is JSON: one object, or (for a scene) an array of root objects:
//   { "name": "...", "active": true,
//     "components": [ { "type": "Namespace.Type", "fields": { "m_Field": value, ... } } ],
//     "children": [ ... ] }
// Every object gets a RectTransform stretched over its parent (anchors 0..1, no size delta); its
// m_AnchorMin, m_AnchorMax, m_AnchoredPosition, m_SizeDelta, m_Pivot can be set as fields of a
// "UnityEngine.RectTransform" component. A field of a GameObject or component type takes a path
// inside the file ("A/B" from the object's file root, "" for that root; in a scene also "Root/A/B"),
// or "@Path" for a Resources prefab; arrays and lists take JSON arrays; other values are plain JSON
// (enum names, colours and vectors as arrays of numbers; an AudioClip or a Texture2D as its name: a
// blank clip or a blank 1x1 texture).
// A UnityEvent takes its persistent calls, as the Inspector wires them: [{ "target": path, "method":
// "Component.Method" or "GameObject.SetActive", "arg": value }]; without "arg" a method with a
// parameter gets the event's own value. After the file is built, each serialized reference of an app
// script that the file leaves out (an explicit null stays null) gets a child named after the field
// holding a component of the field's type (an empty child for a GameObject), and so on inside it;
// arrays and lists left out stay empty, strings "". Awake and OnEnable run only once the whole file
// is built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Views
    {
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new NumberArrayConverter() },
        });

        /// <summary>The folder holding Resources/ and Scenes/: by default 002_Assets/src/Assets beside the
        /// program (where Teldelix.csproj copies the view files); tests may point it at the source tree.</summary>
        public static string root { get; set; } = Path.Combine(AppContext.BaseDirectory, "002_Assets", "src", "Assets");

        /// <summary>Builds Scenes/&lt;name&gt;.json into the scene.</summary>
        internal static void LoadScene(string name)
        {
            string file = Path.Combine(root, "Scenes", name + ".json");
            if (!File.Exists(file))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: there is no " + file);
                return;
            }
            World.Adopt(Build(file, null).ToArray());
        }

        /// <summary>The prefab Resources/&lt;path&gt;.json, built once and kept as an asset; null if there is none.</summary>
        internal static GameObject LoadPrefab(string path)
        {
            if (s_Prefabs.TryGetValue(path, out GameObject prefab))
                return prefab;
            string file = Path.Combine(root, "Resources", path + ".json");
            if (!File.Exists(file))
                return null;
            Build(file, path);
            return s_Prefabs[path];
        }

        static List<GameObject> Build(string file, string prefabPath)
        {
            JToken json;
            using (JsonTextReader reader = new JsonTextReader(File.OpenText(file)) { DateParseHandling = DateParseHandling.None })
                json = JToken.ReadFrom(reader);
            JToken[] nodes = json is JArray array ? array.ToArray() : new[] { json };
            List<(Component, JObject)> fields = new List<(Component, JObject)>();
            List<GameObject> roots = nodes.Select(node => BuildObject((JObject)node, null, fields)).ToList();
            if (prefabPath != null)
                s_Prefabs[prefabPath] = roots[0];

            foreach ((Component component, JObject values) in fields)
            {
                foreach (JProperty property in values.Properties())
                {
                    FieldInfo field = SerializedFields.Fields(component.GetType()).FirstOrDefault(f => f.Name == property.Name);
                    if (field == null)
                        throw new InvalidDataException(file + ": " + component.GetType().FullName + " has no serialized field " + property.Name);
                    field.SetValue(component, Convert(property.Value, field.FieldType, component.transform.root, roots, file));
                }
            }
            foreach ((Component component, JObject values) in fields.ToArray())
                FillDefaults(component, values, new HashSet<Type>());
            return roots;
        }

        static GameObject BuildObject(JObject node, Transform parent, List<(Component, JObject)> fields)
        {
            GameObject go = new GameObject((string)node["name"] ?? "GameObject", true);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            go.m_ActiveSelf = (bool?)node["active"] ?? true;
            go.m_Transform.SetParent(parent, false);
            foreach (JObject c in node["components"] ?? new JArray())
            {
                Component component = go.AddComponent(FindType((string)c["type"]));
                fields.Add((component, (JObject)c["fields"] ?? new JObject()));
            }
            foreach (JObject child in node["children"] ?? new JArray())
                BuildObject(child, rt, fields);
            return go;
        }

        /// <summary>Gives the null serialized fields of a component that the file leaves out their loaded
        /// value: "" for strings, empty arrays and lists, new [Serializable] objects, and for a reference
        /// held by an app script a new child named after the field with a component of its type.</summary>
        static void FillDefaults(Component component, JObject values, HashSet<Type> above)
        {
            Type type = component.GetType();
            above = new HashSet<Type>(above) { type };
            foreach (FieldInfo field in SerializedFields.Fields(type))
            {
                if (values[field.Name] != null || (field.GetValue(component) != null && !(field.GetValue(component) is Object o && !o)))
                    continue;
                Type fieldType = field.FieldType;
                if (fieldType == typeof(string))
                    field.SetValue(component, "");
                else if (SerializedFields.ElementType(fieldType) != null)
                    field.SetValue(component, fieldType.IsArray ? Array.CreateInstance(fieldType.GetElementType(), 0) : Activator.CreateInstance(fieldType));
                else if (!typeof(Object).IsAssignableFrom(fieldType))
                    field.SetValue(component, SerializedFields.Create(fieldType));
                else if (field.DeclaringType.Assembly != typeof(Object).Assembly && !above.Contains(fieldType))
                    field.SetValue(component, CreateChild(component.transform, field.Name, fieldType, above));
            }
        }

        static Object CreateChild(Transform parent, string name, Type type, HashSet<Type> above)
        {
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                return null;
            Type concrete = type.IsAbstract ? ConcreteType(type) : type;
            if (concrete == null)
                return null;
            GameObject go = new GameObject(name, true);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            go.m_Transform.SetParent(parent, false);
            if (type == typeof(GameObject))
                return go;
            Component component = go.AddComponent(concrete);
            FillDefaults(component, new JObject(), above);
            return component;
        }

        /// <summary>The only concrete type deriving from an abstract component type (e.g. TMP_Text).</summary>
        static Type ConcreteType(Type type)
        {
            Type[] concrete = type.Assembly.GetTypes().Where(t => !t.IsAbstract && type.IsAssignableFrom(t)).ToArray();
            return concrete.Length == 1 ? concrete[0] : null;
        }

        static object Convert(JToken value, Type type, Transform fileRoot, List<GameObject> roots, string file)
        {
            if (value.Type == JTokenType.Null)
                return null;
            if (typeof(UnityEventBase).IsAssignableFrom(type))
                return Listeners((JArray)value, type, fileRoot, roots, file);
            if (type == typeof(AudioClip))
                return new AudioClip { name = (string)value };
            if (type == typeof(Texture2D))
                return new Texture2D(1, 1) { name = (string)value };
            Type element = SerializedFields.ElementType(type);
            if (element != null)
            {
                object[] items = value.Select(item => Convert(item, element, fileRoot, roots, file)).ToArray();
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Length);
                    items.CopyTo(array, 0);
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
                return Reference((string)value, type, fileRoot, roots, file);
            if (value is JObject obj && !type.IsValueType)
            {
                object instance = SerializedFields.Create(type);
                foreach (JProperty property in obj.Properties())
                {
                    FieldInfo field = SerializedFields.Fields(type).FirstOrDefault(f => f.Name == property.Name);
                    if (field == null)
                        throw new InvalidDataException(file + ": " + type.FullName + " has no serialized field " + property.Name);
                    field.SetValue(instance, Convert(property.Value, field.FieldType, fileRoot, roots, file));
                }
                return instance;
            }
            return value.ToObject(type, s_Serializer);
        }

        /// <summary>A UnityEvent with its persistent calls: [{ "target": path, "method": "Component.Method" or
        /// "GameObject.SetActive", "arg": value }]; without "arg" a method with a parameter gets the event's own
        /// value (dynamic), with it that fixed value (a path for an object).</summary>
        static UnityEventBase Listeners(JArray calls, Type type, Transform fileRoot, List<GameObject> roots, string file)
        {
            UnityEventBase unityEvent = (UnityEventBase)SerializedFields.Create(type);
            Type eventArgs = type;
            while (eventArgs != null && !(eventArgs.IsGenericType && eventArgs.Namespace == "UnityEngine.Events"))
                eventArgs = eventArgs.BaseType;
            Type[] dynamicTypes = eventArgs == null ? Type.EmptyTypes : eventArgs.GetGenericArguments();
            foreach (JObject call in calls)
            {
                string method = (string)call["method"];
                int dot = method.LastIndexOf('.');
                string typeName = method.Substring(0, dot), methodName = method.Substring(dot + 1);
                GameObject go = (GameObject)Reference((string)call["target"], typeof(GameObject), fileRoot, roots, file);
                Object target = typeName == "GameObject" ? go : Commands.ComponentNamed(go, typeName);
                if (target == null)
                    throw new InvalidDataException(file + ": no " + typeName + " at \"" + (string)call["target"] + "\"");
                JToken arg = call["arg"];
                MethodInfo info = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == methodName &&
                    (arg != null ? m.GetParameters().Length == 1 : m.GetParameters().Select(p => p.ParameterType).SequenceEqual(dynamicTypes) || m.GetParameters().Length == 0));
                if (info == null)
                    throw new InvalidDataException(file + ": " + typeName + " has no public " + methodName + " for this event");
                unityEvent.m_PersistentCalls.Add(new UnityEventBase.PersistentCall
                {
                    m_Target = target,
                    m_Method = info,
                    m_Dynamic = arg == null && info.GetParameters().Length > 0,
                    m_Arguments = arg == null ? new object[0] : new[] { Convert(arg, info.GetParameters()[0].ParameterType, fileRoot, roots, file) },
                });
            }
            return unityEvent;
        }

        /// <summary>The GameObject or component at a path of the file, or of a prefab ("@Path").</summary>
        static Object Reference(string path, Type type, Transform fileRoot, List<GameObject> roots, string file)
        {
            Transform target;
            if (path.StartsWith("@"))
            {
                target = LoadPrefab(path.Substring(1))?.transform;
            }
            else
            {
                target = path.Length == 0 ? fileRoot : fileRoot.Find(path);
                if (target == null)
                {
                    string[] parts = path.Split(new[] { '/' }, 2);
                    Transform otherRoot = roots.FirstOrDefault(r => r.m_Name == parts[0])?.transform;
                    target = otherRoot == null || parts.Length == 1 ? otherRoot : otherRoot.Find(parts[1]);
                }
            }
            if (target == null)
                throw new InvalidDataException(file + ": nothing at path \"" + path + "\"");
            if (type == typeof(GameObject))
                return target.gameObject;
            Component component = target.gameObject.GetComponent(type);
            if (component == null)
                throw new InvalidDataException(file + ": no " + type.Name + " at path \"" + path + "\"");
            return component;
        }

        /// <summary>A type by full name, from the loaded assemblies or those beside the program.</summary>
        static Type FindType(string fullName)
        {
            if (s_Types.TryGetValue(fullName, out Type type))
                return type;
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        type = Assembly.Load(AssemblyName.GetAssemblyName(dll)).GetType(fullName);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (type != null)
                        break;
                }
            }
            if (type == null || !typeof(Component).IsAssignableFrom(type))
                throw new InvalidDataException("No component type " + fullName);
            s_Types[fullName] = type;
            return type;
        }

        /// <summary>Reads vectors and colours from arrays of numbers: [x, y], [x, y, z], [r, g, b] or [r, g, b, a].</summary>
        class NumberArrayConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Vector2) || objectType == typeof(Vector3) || objectType == typeof(Color) || objectType == typeof(Color32);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                float[] n = JArray.Load(reader).Select(t => (float)t).ToArray();
                float At(int i, float otherwise) => i < n.Length ? n[i] : otherwise;
                if (objectType == typeof(Vector2))
                    return new Vector2(At(0, 0f), At(1, 0f));
                if (objectType == typeof(Vector3))
                    return new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
                if (objectType == typeof(Color))
                    return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
                return new Color32((byte)At(0, 0f), (byte)At(1, 0f), (byte)At(2, 0f), (byte)At(3, 255f));
            }

            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}
