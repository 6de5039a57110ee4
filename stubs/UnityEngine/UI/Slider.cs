// Stand-in of the Unity engine: UnityEngine.UI.Slider; its value stays between minValue and maxValue,
// and a change fires onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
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

        public SliderEvent onValueChanged => m_OnValueChanged;

        /// <summary>
        /// Unlike Unity, which also rounds to whole numbers when set and updates the visuals, this
        /// stub only clamps, stores and fires the event.
        /// </summary>
        private void Set(float input)
        {
            float value = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == value)
                return;
            m_Value = value;
            m_OnValueChanged.Invoke(value);
        }
    }
}
