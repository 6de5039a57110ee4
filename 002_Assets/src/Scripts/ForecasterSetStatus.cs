/*
 * Sets the selected entity's status from a picker index, recolours its view, reinitializes the
 * forecaster and reports the change to the hangar controller.
 */
using UnityEngine;

using UserInterface.Facility;

public class ForecasterSetStatus : MonoBehaviour
{
    #region SerializeFields

    [SerializeField] private ForecasterHangarController _facilityController;
    [SerializeField] private FacilityRenderer _facilityRenderer;
    [SerializeField] private ForecasterController _forecasterController;

    #endregion
    public void OnSelect_Status(int index)
        {
            if (_facilityController.SelectedEntityView == null)
                return;

            // The picker index is stored directly as the status value, so picker order must match
            // the status numbering.
            _facilityController.SelectedEntityView.userEntity.status = index;
            _facilityController.SelectedEntityView.RefreshColor();

            _forecasterController.Initialize();
            _facilityController.OnChanged_Entity(_facilityController.SelectedEntityView);
        }
}
