// Stand-in of the Unity engine: UnityEngine.UI.InputField, the legacy uGUI text field.
// Text set by code or typed by the user goes through onValidateInput character by character, as in uGUI;
// a change fires onValueChanged (not SetTextWithoutNotify), leaving the field after typing fires onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum InputType
        {
            Standard = 0,
            Password = 2
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] protected string m_Text = string.Empty;

        private OnValidateInput m_OnValidateInput;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public OnChangeEvent onValueChanged => m_OnValueChanged;

        public SubmitEvent onEndEdit => m_OnEndEdit;

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            if (m_Text == value)
                return;
            value = value ?? string.Empty;
            if (m_OnValidateInput != null)
            {
                m_Text = string.Empty;
                foreach (char c in value)
                {
                    char added = m_OnValidateInput(m_Text, m_Text.Length, c);
                    if (added != 0)
                        m_Text += added;
                }
            }
            else
            {
                m_Text = value;
            }
            UpdateLabel();
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Text);
        }

        public OnValidateInput onValidateInput
        {
            get => m_OnValidateInput;
            set => m_OnValidateInput = value;
        }

        public InputType inputType
        {
            get => m_InputType;
            set => m_InputType = value;
        }

        /// <summary>The graphic shown while the field is empty.</summary>
        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }

        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            if (m_Placeholder != null)
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        /// <summary>
        /// The user's typing, for the host's set command: when active and interactable, the field is selected
        /// with its whole text, the value is typed character by character through onValidateInput (the first
        /// accepted character replaces the selection, each fires onValueChanged; an empty value erases it) and
        /// the field is left, which fires onEndEdit.
        /// </summary>
        internal bool TypeText(string value)
        {
            if (!IsActive() || !IsInteractable())
                return false;
            Select();
            bool selectionReplaced = false;
            foreach (char c in value)
            {
                string current = selectionReplaced ? m_Text : string.Empty;
                char added = m_OnValidateInput != null ? m_OnValidateInput(current, current.Length, c) : c;
                if (added == 0)
                    continue;
                m_Text = current + added;
                selectionReplaced = true;
                m_OnValueChanged.Invoke(m_Text);
            }
            if (value.Length == 0 && m_Text.Length != 0)
            {
                m_Text = string.Empty;
                m_OnValueChanged.Invoke(m_Text);
            }
            UpdateLabel();
            EventSystem.current.SetSelectedGameObject(null);
            m_OnEndEdit.Invoke(m_Text);
            return true;
        }
    }
}
