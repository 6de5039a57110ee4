/*
 * Shows a spinning indicator with a cancel button, built by Create with a cancel callback that
 * runs after the dialog is destroyed.
 */
using UnityEngine;
using UserInterface.Dialogs;

namespace UserInterface.Dialogs
{
    public class WaitingDialog : MonoBehaviour
    {
        [SerializeField] private RectTransform m_WaitingIndicator = null;
        private System.Action m_OnCancelCB = null;

        private void Update()
        {
            // 360 degrees times the frame time gives one full turn per second on the z axis at any
            // frame rate.
            m_WaitingIndicator.Rotate(0.0f, 0.0f, 360.0f * Time.deltaTime);
        }

        public void OnClick_Cancel()
        {
            Destroy(gameObject);
            m_OnCancelCB?.Invoke();
        }

        public static WaitingDialog Create(System.Action onCancelCB)
        {
            WaitingDialog dialog = Instantiate(Resources.Load<GameObject>("Dialogs/WaitingDialog")).GetComponent<WaitingDialog>();
            dialog.m_OnCancelCB = onCancelCB;
            return dialog;
        }
    }
}
