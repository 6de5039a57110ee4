/*
 * A yes/no prompt built from a prefab. Create fills the message and button labels and stores an
 * optional callback. Either button destroys the dialog and reports true for submit or false for
 * cancel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Dialogs
{
    public class ConfirmDialog : MonoBehaviour
    {
        /////////////////////////////
        //       Callback          //
        /////////////////////////////

        public delegate void OnConfirmCallback(bool didConfirm);


        /////////////////////////////
        //       Variables         //
        /////////////////////////////

        [SerializeField] private Text m_txtMessage = null;
        /// <summary>
        /// The submit and cancel label texts, set by Create.
        /// </summary>
        [SerializeField] private Text m_txtButtonSubmit = null;
        [SerializeField] private Text m_txtButtonCancel = null;

        /// <summary>
        /// May be null, in which case clicks only close the dialog.
        /// </summary>
        private OnConfirmCallback m_OnButtonClickedCB = null;

        public void OnClick_Submit()
        {
            // Destroy is deferred to the end of the frame, so the callback below still runs after
            // it is called.
            Destroy(gameObject);

            // Fire callback
            if (m_OnButtonClickedCB != null)
            {
                m_OnButtonClickedCB(true);
            }
        }

        /// <summary>
        /// Cancel reports false to the callback.
        /// </summary>
        public void OnClick_Cancel()
        {
            Destroy(gameObject);

            // Fire callback
            if (m_OnButtonClickedCB != null)
            {
                m_OnButtonClickedCB(false);
            }
        }

        /// <summary>
        /// This overload always labels the cancel button "Cancel".
        /// </summary>
        public static ConfirmDialog Create(string message, string buttonSubmit = "OK", OnConfirmCallback onButtonClickedCB = null)
        {
            // Instantiate our prefab
            GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Dialogs/ConfirmDialog"));

            // Get component and init
            ConfirmDialog compConfirmDialog = go.GetComponent<ConfirmDialog>();
            compConfirmDialog.m_txtMessage.text = message;
            compConfirmDialog.m_txtButtonSubmit.text = buttonSubmit;
            compConfirmDialog.m_txtButtonCancel.text = "Cancel";
            compConfirmDialog.m_OnButtonClickedCB = onButtonClickedCB;
            return compConfirmDialog;
        }

        /// <summary>
        /// This overload takes an explicit cancel label.
        /// </summary>
        public static ConfirmDialog Create(string message, string buttonSubmit, string buttonCancel, OnConfirmCallback onButtonClickedCB = null)
        {
            // Instantiate our prefab
            GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Dialogs/ConfirmDialog"));

            // Get component and init
            ConfirmDialog compConfirmDialog = go.GetComponent<ConfirmDialog>();
            compConfirmDialog.m_txtMessage.text = message;
            compConfirmDialog.m_txtButtonSubmit.text = buttonSubmit;
            compConfirmDialog.m_txtButtonCancel.text = buttonCancel;
            compConfirmDialog.m_OnButtonClickedCB = onButtonClickedCB;
            return compConfirmDialog;
        }
    }
}
