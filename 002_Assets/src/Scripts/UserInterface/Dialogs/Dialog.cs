using UnityEngine;

using UserInterface.Facility.Timeline;

namespace UserInterface.Dialogs
{
    public class Dialog : MonoBehaviour
    {
        public delegate void OnCloseDialogCallback(Dialog dialog);
        // Called when the dialog box is closed
        public event OnCloseDialogCallback onCloseDialogCB;

        // Closes the dialog box
        public virtual void Close()
        {
            // Fire off close callback
            if (onCloseDialogCB != null)
            {
                // Runs before Destroy, so handlers still receive a live dialog they can read.
                onCloseDialogCB(this);
            }

            // Refresh Timeline
            GameObject objTimeline = GameObject.Find("Timeline");
            // A scene with no Timeline object is allowed; only the date refresh is skipped.
            if (objTimeline != null)
            {
                TimelineController compTimeline = objTimeline.GetComponent<TimelineController>();
                compTimeline.RefreshDate();
            }

            // Destroy this dialog
            GameObject.Destroy(gameObject);
        }
    }
}
