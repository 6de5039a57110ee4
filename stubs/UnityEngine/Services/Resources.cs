// Stand-in of the Unity engine: UnityEngine.Resources. A GameObject asset is a prefab view file
// (Resources/<path>.json), loaded once and kept: an inactive template, not in the scene, never awake.
using UnityStandIn;

namespace UnityEngine
{
    public class Resources
    {
        /// <summary>The prefab at path, or null when there is none (or T is not GameObject).</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Only GameObject prefabs load here and any other T gives null, while Unity loads any
            // asset type kept under Resources.
            return typeof(T) == typeof(GameObject) ? Views.LoadPrefab(path) as T : null;
        }
    }
}
