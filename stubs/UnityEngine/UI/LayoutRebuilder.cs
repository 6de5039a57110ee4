// Stand-in of the Unity engine: UnityEngine.UI.LayoutRebuilder. Nothing is laid out headless.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
