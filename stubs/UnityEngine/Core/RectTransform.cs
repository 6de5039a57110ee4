// Stand-in of the Unity engine: UnityEngine.RectTransform, the Transform of UI objects: a rectangle
// placed by anchors (fractions of the parent's rect), a pivot, an anchored position and a size delta.
// A RectTransform with no parent lies on the screen, whose rect is (0, 0, Screen.width, Screen.height).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] internal Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        Rect ParentRect
        {
            get
            {
                if (m_Parent is RectTransform parentRect)
                    return parentRect.rect;
                return m_Parent == null ? new Rect(0f, 0f, Screen.width, Screen.height) : new Rect();
            }
        }

        /// <summary>The rectangle in local space, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentRect.size;
                Vector2 size = parentSize * (m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where the anchors put the pivot, in the parent's space.</summary>
        Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = ParentRect;
                Vector2 anchor = m_AnchorMin + (m_AnchorMax - m_AnchorMin) * m_Pivot;
                return parentRect.min + parentRect.size * anchor;
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference + m_AnchoredPosition;
                return new Vector3(p.x, p.y, m_LocalPosition.z);
            }
            set
            {
                m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
                m_LocalPosition = new Vector3(0f, 0f, value.z);
            }
        }

        /// <summary>The lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - m_SizeDelta * m_Pivot;
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += offset * (Vector2.one - m_Pivot);
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += offset * m_Pivot;
            }
        }

        /// <summary>Sets the size along an axis, keeping the anchors.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentRect.size;
            if (axis == Axis.Horizontal)
                m_SizeDelta.x = size - parentSize.x * (m_AnchorMax.x - m_AnchorMin.x);
            else
                m_SizeDelta.y = size - parentSize.y * (m_AnchorMax.y - m_AnchorMin.y);
        }
    }
}
