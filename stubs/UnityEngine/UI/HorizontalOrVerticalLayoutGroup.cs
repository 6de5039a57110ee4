// Stand-in of the Unity engine: UnityEngine.UI.HorizontalOrVerticalLayoutGroup.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }
}
