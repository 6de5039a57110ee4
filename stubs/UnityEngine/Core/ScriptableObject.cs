// Stand-in of the Unity engine: UnityEngine.ScriptableObject, a data asset.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
