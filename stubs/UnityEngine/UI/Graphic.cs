// Stand-in of the Unity engine: UnityEngine.UI.Graphic, the base of the drawn UI components.
// Nothing is drawn headless: the colour and the other properties are held, and the dirty calls
// have no mesh to rebuild.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The texture the graphic is drawn with; Unity's is plain white, none is drawn headless.</summary>
        public virtual Texture mainTexture => null;

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        public virtual void SetVerticesDirty()
        {
        }

        /// <summary>Fills the mesh of the graphic; a subclass draws its own shape here.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            // Unity then adds a coloured quad of the rect; here the mesh stays empty.
            vh.Clear();
        }
    }
}
