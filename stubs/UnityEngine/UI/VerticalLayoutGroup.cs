// Stand-in of the Unity engine: UnityEngine.UI.VerticalLayoutGroup, which stacks its children.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
