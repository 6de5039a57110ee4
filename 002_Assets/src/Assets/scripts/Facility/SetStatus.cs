/*
 * Writes a chosen status index onto the facility controller's selected entity, recolors that
 * entity's view, then reports the change back to the controller.
 */
using Data;
using Data.User;
using UnityEngine;
using UserInterface.Dialogs;

public class SetStatus : MonoBehaviour
{
    [SerializeField] private FacilityController _facilityController;
    
    public void OnSelect_Status(int index) {
        Debug.Log("SET STATUS");
        // With nothing selected, no status is written and no change is reported.
        if (_facilityController.SelectedEntityView == null) {
            return;
        }
        int newStatus = index;
        _facilityController.SelectedEntityView.userEntity.status = newStatus;
        _facilityController.SelectedEntityView.RefreshColor();
        _facilityController.OnChanged_Entity(_facilityController.SelectedEntityView);
    }
}
