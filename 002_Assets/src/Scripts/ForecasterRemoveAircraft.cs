/*
 * Removes the entity selected in the hangar view, or opens it in the facility list when it is a
 * facility. OnClick_Remove_Entity reacts to a toggle, asks for confirmation for aircraft and
 * obstacles, and resets the toggle on every path. A confirmed removal strips the entity's
 * snapshots, reports the change to the hangar controller, clears the selection, hides the right
 * panel and reinitializes the forecaster.
 */
using Data.Json;
using Data.User;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Generic;

public class ForecasterRemoveAircraft : MonoBehaviour
{
    #region SerializeFields

    [SerializeField] private ForecasterHangarController _facilityController;
    [SerializeField] private ForecasterController _forecasterController;
    [SerializeField] private Toggle _aircraftDeleteToggle;
    [SerializeField] private ListBox _facilityList;

    #endregion
    /// <summary>
    /// For aircraft and obstacles the toggle is reset right after the dialog is created, before the
    /// user answers, and again on confirm; a cancelled dialog changes nothing else.
    /// </summary>
    public void OnClick_Remove_Entity()
    {
        if (_facilityController.SelectedEntityView == null)
        {
            _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
            return;
        }
        if (_facilityController.SelectedEntityView.userEntity is UserFacility)
        {
            OpenFacility();
        }
        else if (_facilityController.SelectedEntityView.userEntity is UserAircraft)
        {
            ConfirmDialog.Create("Confirm:  Remove selected aircraft from hangar?", "Remove", (bool didConfirm) =>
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
        else if (_facilityController.SelectedEntityView.userEntity is UserObstacle)
        {
            ConfirmDialog.Create("Confirm:  Remove selected obstacle from hangar?", "Remove", (bool didConfirm) =>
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
        else
            _aircraftDeleteToggle.SetIsOnWithoutNotify(false);
    }
    
    private void RemoveSelectedEntity() //for Aircraft and Obstacles
    {
        // remove current facility snapshots first
        _facilityController.SelectedEntityView.userEntity.RemoveSnapshotsForFacility(_facilityController.CurrentUserFacility.id);

        // remove past historical snapshots
        List<UserEntitySnapshot> filtered = _facilityController.SelectedEntityView.userEntity.m_Snapshots.FindAll(x => x.FacilityID == 0 && x.TimeOut != null);
        
        // FindAll builds a separate list, so the loop does not enumerate m_Snapshots itself while
        // snapshots are removed.
        foreach (UserEntitySnapshot snapshot in filtered)
        {
            _facilityController.SelectedEntityView.userEntity.RemoveSnapshot(snapshot);
        }

        // The controller is notified while the view is still selected, and only then is the
        // selection cleared.
        _facilityController.OnChanged_Entity(_facilityController.SelectedEntityView);
        _facilityController.SelectedEntityView = null;
        
        //Turn off  RightPanel to nothing selected
        transform.parent.transform.parent.gameObject.SetActive(false);
        _forecasterController.Initialize();
        
    }
    /// <summary>
    /// Finds the list row whose facility id equals the selected entity's id; if none matches, index
    /// stays -1 and the array access below throws.
    /// </summary>
    private void OpenFacility()
    {
        ListBoxItem[] facilityItems = _facilityList.GetItems();
        int index = -1;
        for (int i = 0; i < facilityItems.Length; i++)
        {
            if ((facilityItems[i].userData as UserFacility).id == _facilityController.SelectedEntityView.userEntity.id)
            {
                index = i;
                break;
            }
        }
        _facilityController.OnSelect_Facility(facilityItems[index]);
        // All toggles are cleared and the matching one is set without notify, so the highlight
        // moves without firing the toggle callbacks again.
        _facilityList.m_ToggleGroup.SetAllTogglesOff(false);
        facilityItems[index].GetComponent<Toggle>().SetIsOnWithoutNotify(true);
    }

    
}
