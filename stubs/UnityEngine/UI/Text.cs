// Stand-in of the Unity engine: UnityEngine.UI.Text, the legacy uGUI text.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MaxSize = 40;

        /// <summary>The text shown; null reads back as empty.</summary>
        public virtual string text
        {
            get => m_Text;
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get => m_FontSize;
            // Unlike Unity, which marks vertices and layout dirty when the size, style, alignment
            // or best fit changes, these setters only store the value.
            set => m_FontSize = value;
        }

        public FontStyle fontStyle
        {
            get => m_FontStyle;
            set => m_FontStyle = value;
        }

        public TextAnchor alignment
        {
            get => m_Alignment;
            set => m_Alignment = value;
        }

        public bool resizeTextForBestFit
        {
            get => m_BestFit;
            set => m_BestFit = value;
        }

        public int resizeTextMaxSize
        {
            get => m_MaxSize;
            set => m_MaxSize = value;
        }
    }
}
