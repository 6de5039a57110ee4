/*
 * Lets the user edit a status text and its color, and is built with starting values and a callback
 * by Create. The callback gets the current text and picker color on every frame through Update,
 * and again whenever the text field reports a change. The receiver therefore sees edits as they
 * happen, not only when the dialog closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Data.Json;

namespace UserInterface.Dialogs
{
    public class StatusPickerDialog : MonoBehaviour
    {
        [SerializeField] private FlexibleColorPicker m_FlexibleColorPicker	= null;
        [SerializeField] private InputField m_InputStatusText				= null;

        public delegate void OnStatusChangedCallback(string status, Color statusColor);
        private OnStatusChangedCallback m_OnUpdateCB = null;

        void Update()
        {
            m_OnUpdateCB?.Invoke(m_InputStatusText.text, m_FlexibleColorPicker.color);
        }

        public void OnChanged_StatusText()
        {
            m_OnUpdateCB?.Invoke(m_InputStatusText.text, m_FlexibleColorPicker.color);
        }

        public void OnClick_Close()
        {
            Destroy(gameObject);
        }

        public static StatusPickerDialog Create(string status, Color statusColor, OnStatusChangedCallback onUpdateCB)
        {
            StatusPickerDialog dialog = Instantiate(Resources.Load<GameObject>("Dialogs/StatusPickerDialog")).GetComponent<StatusPickerDialog>();

            dialog.m_InputStatusText.text = status;
            // Both the starting color and the current color are set, so the picker opens on the
            // given color.
            dialog.m_FlexibleColorPicker.startingColor = statusColor;
            dialog.m_FlexibleColorPicker.color = statusColor;
            dialog.m_OnUpdateCB = onUpdateCB;

            return dialog;
        }
    }   //  END Class StatusPickerDialog

}   //  END Namespace UserInterface.Dialogs
