/*
 * Lists the user's facilities and moves the selected entity to whichever one is picked. Enabling
 * the menu clears the toggles, rebuilds the list from the current profile and subscribes the
 * selection handler; disabling unsubscribes it, so the handler fires only while the menu is open.
 * On selection the handler checks door fit for aircraft, writes a snapshot into the new facility,
 * drops the entity's snapshots for the old one, sends the update, removes the entity's view and
 * re-sorts the renderer before closing itself and its parent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Data.Json;
using Data.User;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Generic;
using ListBox = UserInterface.Generic.ListBox;
using Random = UnityEngine.Random;

public class ChangeHangarMenu : MonoBehaviour
{
    [SerializeField] private FacilityController _facilityController = null;
    [SerializeField] private FacilityRenderer _facilityRenderer = null;

    [SerializeField] private GameObject _facilityListBoxItem = null;
    [SerializeField] private ListBox _facilityList = null;

    [SerializeField]
    private Color _listBoxItemBackgroundColor = new Color(0.9411765f, 0.9411765f, 0.9882353f, 1f); //F0F0FC
    [SerializeField]
    private Color _listBoxHangarTextColor = new Color(0f, 0f, 0.5f, 1f);
    [SerializeField]
    private Color _listBoxRampTextColor = new Color(0.627451f, 0f, 0f, 1f); //A00000

    [SerializeField] private Toggle _changeHangarToggle;
    [SerializeField] private ToggleGroup _facilityListToggleGroup;

    void OnEnable()
    {
        _facilityListToggleGroup.SetAllTogglesOff(true);
        // fill list with facilities
        PopulateFacilitiesList();

        // Add UI listeners
        _facilityList.onSelectedItemCB += OnSelect_MoveToFacility;
    }

    void OnDisable()
    {
        _facilityListToggleGroup.SetAllTogglesOff(true);
        _facilityList.onSelectedItemCB -= OnSelect_MoveToFacility;
    }
    
    private void PopulateFacilitiesList()
    {
        // The list is cleared first, so reopening the menu never duplicates entries; items follow
        // the order of the profile's userFacilities.
        _facilityList.Clear();
        UserProfile currentUser = UserProfile.currentUser;
        for (int i = 0; i < currentUser.userFacilities.Count; ++i)
        {
            UserFacility userFacility = currentUser.userFacilities[i];
            _facilityList.AddItem(CreateFacilityItem(userFacility, i));
        }
    }

    private ListBoxItem CreateFacilityItem(UserFacility userFacility, int itemIndex)
    {
        string itemName = userFacility.nameA;
        string subDetails = userFacility.nameB;
        Sprite profileSprite = null;

        ListBoxItem listBoxItem = ListBoxItem.Create(_facilityListBoxItem, itemName, subDetails, profileSprite);
        // Every item uses the hangar text colour, and the facility itself is stored in userData so
        // the selection handler can read it back.
        Color textColor = _listBoxHangarTextColor;
        listBoxItem.SetColor(textColor, _listBoxItemBackgroundColor);
        listBoxItem.userData = userFacility;

        return listBoxItem;
    }

    private void OnSelect_MoveToFacility(ListBoxItem item)
    {
        // The move toggle is turned off without firing its callback, so OnClickMoveToggle does not
        // run; it is turned back on only when the current facility is picked.
        _changeHangarToggle.SetIsOnWithoutNotify(false);
        // Guard: Must have selected aircraft
        if (_facilityController.SelectedEntityView == null)
        {
            return;
        }

        //hide side panels
        _facilityController.CloseMenus();
      
        // Get new facility that should be updated
        var userEntity = _facilityController.SelectedEntityView != null
            ? _facilityController.SelectedEntityView.userEntity
            : _facilityController.CurrentUserFacility;
        var facility = item.userData as UserFacility;
        // Picking the facility the entity is already in changes nothing: the move toggle stays on
        // and the clicked item's toggle is cleared.
        if (facility == _facilityController.CurrentUserFacility)
        {
            _changeHangarToggle.SetIsOnWithoutNotify(true);
            item.GetComponent<Toggle>().SetIsOnWithoutNotify(false);
            return;
        }
        
        UserFacility currentFacility = _facilityController.CurrentUserFacility;
        // check to see if an aircraft can fit through entrance
        if (userEntity is UserAircraft aircraft)
        {
            // Only aircraft get the door check; other entity types move without it.
            AircraftModel model = aircraft.aircraftModel;
            
            // Check to see if aircraft will fit through door
            if (!facility.CanFitThroughDoor(new Vector3(model.wingspan, model.wingspan, model.tailHeight)))
            {
                InfoDialog.Create(AppConstants.infoPrefix +
                                  "Aircraft will not fit through the hangar door. Check wingspan and tail height.",
                    "OK");
                return;
            }
        }
       
        
        //added validation of permissions so that only those people that have the applicable rights can move aircraft during the day
        if (!UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
        {
            //if the user does not have the permission requested post change at 12am
            userEntity.SetSnapshot(DateTime.Today, facility.id, facility.GetBounds().center, 0.0f);
            // In both branches the new snapshot is written first and the entity's snapshots for
            // the old facility are removed afterwards.
            userEntity.RemoveSnapshotsForFacility(_facilityController.CurrentUserFacility.id);
        }
        else
        {
            //if the user has the permission requested move aircraft immediately and remove old snapshots
            DateTime thisHour = DateTime.Today + new System.TimeSpan(DateTime.Now.Hour, 0, 0);
            // With the permission the snapshot is stamped at the start of the current hour, so a
            // move at 15:40 is recorded at 15:00 today; without it the time is 00:00 today.
            userEntity.SetSnapshot(thisHour, facility.id, facility.GetBounds().center, 0.0f);
            userEntity.RemoveSnapshotsForFacility(_facilityController.CurrentUserFacility.id);
        }
        // Update server with new facility
        _facilityController.UpdateEntity(userEntity);

        // Update facility views and remove current selected entity
        if (_facilityController.SelectedEntityView != null)
        {
            // The view is destroyed and the selection cleared because the entity no longer belongs
            // to the displayed facility.
            Destroy(_facilityController.SelectedEntityView.gameObject);
            _facilityController.OnSelect_Entity(null);
        }

        // Refresh facility sorting
        if (!_facilityRenderer.Refresh())
        {
            // Refresh returns false when the facility hierarchy cannot be shown, and the dialog
            // tells the user a child facility contains this one.
            ShowError_InvalidHierarchy();
        }

        // Close
        gameObject.SetActive(false);
        // Hiding this object also triggers OnDisable, which unsubscribes the selection handler;
        // the parent panel is hidden as well.
        transform.parent.gameObject.SetActive(false);
    }

    private void ShowError_InvalidHierarchy()
    {
        InfoDialog.Create(AppConstants.errorPrefix + "Cannot view facility.\nA child facility contains this facility. Change this facility's parent to continue.", "OK");
    }

    public void OnClickMoveToggle()
    {
        // The facility list is shown exactly while the move toggle is on.
        if (_changeHangarToggle.isOn)
        {
            _facilityList.gameObject.SetActive(true);
        }
        else
        {
            _facilityList.gameObject.SetActive(false);
        }
    }
}
