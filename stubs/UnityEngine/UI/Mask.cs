// Stand-in of the Unity engine: UnityEngine.UI.Mask, which clips its children to its Graphic.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set => m_ShowMaskGraphic = value;
        }
    }
}
