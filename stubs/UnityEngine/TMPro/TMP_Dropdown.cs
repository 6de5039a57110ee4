// Stand-in of the Unity engine: TMPro.TMP_Dropdown (TextMeshPro), a list of options with one picked.
// Setting value clamps it to the options and fires onValueChanged when it changes; with no options it stays.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// TextMeshPro's dropdown also has a caption image; this stub only keeps the caption text, so
    /// the picked option's image is never shown.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            /// <summary>
            /// OptionData holds only a text here, while TextMeshPro's also holds an image sprite.
            /// </summary>
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text m_CaptionText = null;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged => m_OnValueChanged;

        public int value
        {
            get => m_Value;
            set => SetValue(value);
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0)
                return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>Shows the picked option's text in the caption.</summary>
        public void RefreshShownValue()
        {
            // TextMeshPro also sets the caption image's sprite from the picked option here; this
            // stub updates only the caption text.
            if (m_CaptionText == null)
                return;
            OptionData data = options.Count > 0 && m_Value >= 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
            m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
