/*
 * A text prompt built from a prefab. Create sets the message, placeholder, button labels and
 * callback. Submit passes the typed text and cancel passes null, and both destroy the dialog
 * before calling back. The lock handlers in these dialogs treat null or empty input as cancelled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Dialogs
{
    public class InputDialog : MonoBehaviour
    {
        /////////////////////////////
        //       Callback          //
        /////////////////////////////

        public delegate void OnUserResponseCallback(string input);


        /////////////////////////////
        //       Variables         //
        /////////////////////////////

        [SerializeField] private Text m_txtMessage = null;
        /// <summary>
        /// Placeholder text shown while the input is empty.
        /// </summary>
        [SerializeField] private Text m_txtPlaceholder = null;
        [SerializeField] private Text m_txtButtonSubmit = null;
        [SerializeField] private Text m_txtButtonCancel = null;
        /// <summary>
        /// Its text is read only on submit.
        /// </summary>
        [SerializeField] private InputField m_InputText = null;

        private OnUserResponseCallback m_OnButtonClickedCB = null;


        /////////////////////////////
        //    Public Functions     //
        /////////////////////////////

        public void OnClick_Submit()
        {
            // Destroy is deferred to the end of the frame, so the input text is still readable
            // when the callback fires.
            Destroy(gameObject);

            // Fire callback
            if (m_OnButtonClickedCB != null)
            {
                // Submitting an empty field passes an empty string, which callers using
                // IsNullOrEmpty cannot tell apart from cancel.
                m_OnButtonClickedCB(m_InputText.text);
            }
        }

        public void OnClick_Cancel()
        {
            Destroy(gameObject);

            // Fire callback
            if (m_OnButtonClickedCB != null)
            {
                // Cancel is signalled by null.
                m_OnButtonClickedCB(null);
            }
        }

        /// <summary>
        /// The cancel label is optional in the prefab, so it is set only when assigned.
        /// </summary>
        public static InputDialog Create(string message, string placeholder, string btnSubmit = "Submit", string btnCancel = "Cancel", OnUserResponseCallback onButtonClickedCB = null)
        {
            // Instantiate our prefab
            GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Dialogs/InputDialog"));

            // Get component and init
            InputDialog compInputDialog = go.GetComponent<InputDialog>();
            compInputDialog.m_txtMessage.text = message;
            compInputDialog.m_txtPlaceholder.text = placeholder;
            compInputDialog.m_txtButtonSubmit.text = btnSubmit;

            if (compInputDialog.m_txtButtonCancel != null)
            {
                compInputDialog.m_txtButtonCancel.text = btnCancel;
            }

            compInputDialog.m_OnButtonClickedCB = onButtonClickedCB;
            return compInputDialog;
        }
    }
}
