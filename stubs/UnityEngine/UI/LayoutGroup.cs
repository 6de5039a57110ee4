// Stand-in of the Unity engine: UnityEngine.UI.LayoutGroup, the base of the layout groups.
// The children are not laid out headless; the settings are held.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding => m_Padding;
    }
}
