/*
 * Handles the delete toggle for whatever is selected in the FacilityController. With nothing
 * selected, the toggle is just reset. A selected facility is opened in the facility list rather
 * than deleted. A selected aircraft or obstacle is removed from the current facility after a
 * confirmation dialog, which clears the selection, notifies the controller and flags the fleet
 * view for refresh.
 */
using Data;
using Data.Json;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Order66;


// <summary>
// This script add's functionality to the 'Delete Aircraft' tab in the 'Aircraft' panel.
// This script has behaviour for when the delete aircraft toggle is enabled.
// </summary>
public class AircraftDeleteButton : MonoBehaviour
{
    [SerializeField] private FacilityController _facilityController = null;
    [SerializeField] private Toggle _aircraftDeleteToggle = null;
    [SerializeField] private ListBox _facilityList = null;

    [SerializeField] private FleetController _fleetController = null;


    // <summary>
    // Called when the 'Delete Aircraft' toggle is enabled.
    // </summary>
    public void OnClick_Remove_Entity()
    {
        if (_facilityController.SelectedEntityView == null)
        {
            // SetIsOnWithoutNotify switches the toggle off without calling this handler again, so
            // the toggle behaves like a momentary button.
            _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
            return;
        }

        if (_facilityController.SelectedEntityView.userEntity is UserFacility)
        {
            OpenFacility();
            return;
        }

        
        if (_facilityController.SelectedEntityView.userEntity is UserAircraft)
        {
            bool isInOtherFacility = ((UserAircraft)_facilityController.SelectedEntityView.userEntity).GetFacilityIDs().Any(fid => fid != _facilityController.CurrentUserFacility.id);
            ConfirmDialog.Create("Confirm:  Remove selected aircraft from hangar?", "Remove", (didConfirm) =>
            {
                if (didConfirm)
                {
                    RemoveSelectedEntity();
                    _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
                }
            });
            // The toggle is reset as soon as the dialog is shown, whatever the answer turns out to
            // be.
            _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
            return;
        }

        if (_facilityController.SelectedEntityView.userEntity is UserObstacle)
        {
            UserObstacle obs = (UserObstacle)_facilityController.SelectedEntityView.userEntity;
            ConfirmDialog.Create("Confirm:  Remove selected obstacle from hangar?", "Remove", (didConfirm) =>
            {
                if (didConfirm)
                {
                    RemoveSelectedEntity();
                    _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
                }
            });
            _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
            return;
        }
        _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
    }


    // <summary>
    // Remove the aircraft from the facility
    // </summary>
    private void RemoveSelectedEntity()
    {
        // First drops every snapshot tied to the current facility.
        _facilityController.SelectedEntityView.userEntity.RemoveSnapshotsForFacility(_facilityController.CurrentUserFacility.id);
        // Also drops snapshots with facility id 0 that have a TimeOut; FindAll returns a separate
        // list, so removing from m_Snapshots inside this loop does not disturb the enumeration.
        foreach (UserEntitySnapshot snapshot in _facilityController.SelectedEntityView.userEntity.m_Snapshots.FindAll(x => x.FacilityID == 0 && x.TimeOut != null))
        {
            _facilityController.SelectedEntityView.userEntity.RemoveSnapshot(snapshot);
        }
        // OnChanged_Entity receives the view before SelectedEntityView is cleared, so it still
        // gets the edited entity.
        _facilityController.OnChanged_Entity(_facilityController.SelectedEntityView);
        _facilityController.SelectedEntityView = null;
        // Marks the fleet view for a rebuild; the panel two levels above this object is then
        // hidden.
        _fleetController.RefreshNeeded = true;
        ((transform.parent).transform.parent).gameObject.SetActive(false);
    }

    // <summary>
    // Open the facility
    // </summary>
    private void OpenFacility()
    {
        // Finds the list item whose UserFacility id equals the selected entity's id and selects it
        // through the controller. It then turns all toggles off and the found one on without
        // notifications, so the list matches the selection.
        ListBoxItem[] items = _facilityList.GetItems();
        int selectedFacilityIndex = -1;
        for (int i = 0; i < items.Length; i++)
        {
            UserFacility userFacility = items[i].userData as UserFacility;
            if (userFacility.id == _facilityController.SelectedEntityView.userEntity.id)
            {
                selectedFacilityIndex = i;
                break;
            }
        }
        _facilityController.OnSelect_Facility(items[selectedFacilityIndex]);
        _facilityList.m_ToggleGroup.SetAllTogglesOff(false);
        items[selectedFacilityIndex].GetComponent<Toggle>().SetIsOnWithoutNotify(true);
    }
}
