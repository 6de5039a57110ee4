// Stand-in of the Unity engine: TMPro.TMP_Text (TextMeshPro), the base of the TextMeshPro texts.
// The text and its settings are held; no mesh is generated.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeMin = 18;
        [SerializeField] protected float m_fontSizeMax = 72;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;

        /// <summary>
        /// Unlike TextMeshPro, a change here only calls SetVerticesDirty, which is empty in this
        /// stub, so the text is never re-parsed and no layout is rebuilt.
        /// </summary>
        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value)
                    return;
                m_text = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// This setter and those below only store the value; in TextMeshPro, changing the font,
        /// size, style, alignment or wrapping also marks the text for a new layout and mesh.
        /// </summary>
        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public Material fontSharedMaterial
        {
            get => m_sharedMaterial;
            set => m_sharedMaterial = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public float fontSizeMin
        {
            get => m_fontSizeMin;
            set => m_fontSizeMin = value;
        }

        public float fontSizeMax
        {
            get => m_fontSizeMax;
            set => m_fontSizeMax = value;
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set => m_enableAutoSizing = value;
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set => m_enableWordWrapping = value;
        }

        /// <summary>Regenerates the text mesh at once; there is none headless.</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }
    }
}
