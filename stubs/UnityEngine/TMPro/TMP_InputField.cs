// Stand-in of the Unity engine: TMPro.TMP_InputField (TextMeshPro), a text field.
// Changing the text fires onValueChanged; selecting the field fires its onSelect (m_OnSelect); leaving the
// field after editing (deselecting it, disabling it) fires onEndEdit, as in TextMeshPro.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();

        // Whether the field is being edited.
        private bool m_AllowInput;
        private int m_CaretPosition;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            if (m_Text == value)
                return;
            m_Text = value ?? string.Empty;
            if (m_CaretPosition > m_Text.Length)
                m_CaretPosition = m_Text.Length;
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Text);
        }

        public OnChangeEvent onValueChanged => m_OnValueChanged;

        public SubmitEvent onEndEdit => m_OnEndEdit;

        public int caretPosition
        {
            get => m_CaretPosition;
            set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        /// <summary>Starts editing: the field becomes the selected object.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_AllowInput = true;
            if (EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        private void DeactivateInputField()
        {
            if (!m_AllowInput)
                return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
            m_OnSelect.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            ActivateInputField();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>
        /// The user's typing, for the host's set command: when active and interactable, the field is selected
        /// with its whole text, the value is typed character by character (the first character replaces the
        /// selection, each one fires onValueChanged; an empty value erases the text) and the field is left,
        /// which fires onEndEdit.
        /// </summary>
        internal bool TypeText(string value)
        {
            if (!IsActive() || !IsInteractable())
                return false;
            Select();
            ActivateInputField();
            bool selectionReplaced = false;
            foreach (char c in value)
            {
                m_Text = (selectionReplaced ? m_Text : string.Empty) + c;
                selectionReplaced = true;
                m_CaretPosition = m_Text.Length;
                m_OnValueChanged.Invoke(m_Text);
            }
            if (value.Length == 0 && m_Text.Length != 0)
            {
                m_Text = string.Empty;
                m_CaretPosition = 0;
                m_OnValueChanged.Invoke(m_Text);
            }
            EventSystem.current.SetSelectedGameObject(null);
            return true;
        }
    }
}
