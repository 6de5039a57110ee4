using Data;
using Data.AdminPanelRequests;
using Data.AirportData;
using Data.User;
using SFB;
using UnityEngine;
using UserInterface.Dialogs;
using Utils;

public class SetStatus : MonoBehaviour
{
    [SerializeField] private FacilityController _facilityController;
    
    public void OnSelect_Status(int index) {
        Debug.Log("SET STATUS");
        if (_facilityController.SelectedEntityView == null) {
            return;
        }
        int newStatus = index;
        _facilityController.SelectedEntityView.userEntity.status = newStatus;
        _facilityController.SelectedEntityView.RefreshColor();
        _facilityController.OnChanged_Entity(_facilityController.SelectedEntityView);
    }
}
