// Stand-in of the Unity engine: UnityEngine.UI.Slider; its value stays between minValue and maxValue.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public float value
        {
            get => m_Value;
            set => Set(value);
        }

        private void Set(float input)
        {
            m_Value = Mathf.Clamp(input, m_MinValue, m_MaxValue);
        }
    }
}
