// Stand-in of the Unity engine: UnityEngine.UI.RawImage, a Graphic showing a texture.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture == value)
                    return;
                m_Texture = value;
                SetAllDirty();
            }
        }

        /// <summary>Sizes the rect to the texture's pixel size.</summary>
        public void SetNativeSize()
        {
            if (m_Texture == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Unity also scales this size by uvRect.
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }
}
