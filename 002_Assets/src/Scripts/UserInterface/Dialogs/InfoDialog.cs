/*
 * A one-button message box built from a prefab. Create sets the message and button label and
 * stores an optional callback, and clicking the button destroys the dialog and then invokes the
 * callback. The second overload loads any prefab path and writes the message into the legacy Text
 * label, the TextMeshPro label, or both, whichever the prefab has.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Dialogs
{
    public class InfoDialog : MonoBehaviour
    {
        /////////////////////////////
        //       Variables         //
        /////////////////////////////

        [SerializeField] private Text m_txtMessage = null;
        /// <summary>
        /// Set only by the prefab-path overload, and only when the prefab assigns it.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_txtMessagePro;
        [SerializeField] private Text m_txtButtonName = null;

        private Action m_OnButtonClickedCB = null;

        public void OnClick_Button()
        {
            // Destroy is deferred to the end of the frame, so the callback still runs.
            Destroy(gameObject);

            // Fire callback
            if (m_OnButtonClickedCB != null)
            {
                m_OnButtonClickedCB();
            }
        }

        /// <summary>
        /// This overload expects the default prefab to have the legacy message label.
        /// </summary>
        public static InfoDialog Create(string message, string buttonName = "OK", Action onButtonClickedCB = null)
        {
            // Instantiate our prefab
            GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Dialogs/InfoDialog"));

            // Get component and init
            InfoDialog compInfoDialog = go.GetComponent<InfoDialog>();
            compInfoDialog.m_txtMessage.text = message;
            compInfoDialog.m_txtButtonName.text = buttonName;
            compInfoDialog.m_OnButtonClickedCB = onButtonClickedCB;
            return compInfoDialog;
        }

        public static InfoDialog Create(string prefabPath, string message, string buttonName, Action onButtonClickedCB = null)
        {
            // Instantiate our prefab
            GameObject go = GameObject.Instantiate(Resources.Load<GameObject>(prefabPath));

            // Get component and init
            InfoDialog compInfoDialog = go.GetComponent<InfoDialog>();

            // Each label is null-checked because a custom prefab may provide only one of the two.
            if (compInfoDialog.m_txtMessage != null)
            {
                compInfoDialog.m_txtMessage.text = message;
            }

            if (compInfoDialog.m_txtMessagePro != null)
            {
                compInfoDialog.m_txtMessagePro.text = message;
            }

            compInfoDialog.m_txtButtonName.text = buttonName;
            compInfoDialog.m_OnButtonClickedCB = onButtonClickedCB;
            return compInfoDialog;
        }
    }
}
