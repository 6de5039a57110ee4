/*
 * Runs the facility view's bottom panel. It has a toggleable list box of the user's aircraft,
 * filtered by tail text, and picking an entry places that aircraft into the current facility on
 * the controller's selected date. A confirmed "Remove All" strips the facility's snapshots from
 * its aircraft, queues a server update, and refreshes the renderer and fleet list. The selection
 * callback is wired in Awake, so every list item created later routes back to
 * OnSelect_AddFleetAircraft. Most actions bail out when no facility is loaded or its id is 0, and
 * aircraft changes also need aircraft write access.
 */
using Systems.Analytics;
using Data.Json;
using Data.User;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Generic;
using Order66;

public class FacilitiesBottomPanelController : MonoBehaviour
{
    [SerializeField]
    private FleetController _fleetController;
    [SerializeField]
    private FacilityController _facilityController;
    [SerializeField]
    private FacilityRenderer _facilityRenderer;

    [Space]
    [SerializeField]
    private ListBox _listBoxFleetAircraft;

    [Header("Colors")]
    [SerializeField]
    private Color _itemColorAircraftText = new Color(0f, 0f, 0.5f, 1f);
    [SerializeField]
    private Color _itemColorAircraftBackground = new Color(0.9411765f, 0.9411765f, 0.9882353f, 1f);
    [SerializeField]
    private Color _itemColorBaseAircraftText = new Color(1f, 0f, 0f, 1f);

    [Header("Prefabs")]
    [SerializeField]
    private GameObject _prefabFleetAircraftListBox;

    [Header("Text Fields")]
    [SerializeField]
    private TMP_Text _tailParentText;

    void Awake()
    {
        // Subscribed once in Awake, so rebuilding the list with Clear/AddItem never needs to
        // rewire the selection handler.
        _listBoxFleetAircraft.onSelectedItemCB += OnSelect_AddFleetAircraft;
    }

    // Open/close fleet list
    public void OnClick_AddFromFleet()
    {
        // Id 0 is treated like no facility; elsewhere in this class a facility id of 0 means "not
        // in any facility".
        if (_facilityController.CurrentUserFacility == null)
        {
            return;
        }
        if (_facilityController.CurrentUserFacility.id == 0)
        {
            return;
        }

        // The list is rebuilt with an empty query on every press, including the press that closes
        // it, and then its active state is flipped.
        PopulateAircraftList();
        _listBoxFleetAircraft.gameObject.SetActive(!_listBoxFleetAircraft.gameObject.activeSelf);
    }

    private void PopulateFleetList()
    {
        _listBoxFleetAircraft.Clear();

        // Populate fleet list with all aircraft.
        for (var i = 0; i < UserProfile.currentUser.userAircraft.Count; i++)
        {
            var userAircraft = UserProfile.currentUser.userAircraft[i];
            // Skips aircraft whose facility on the selected date is already the current one, so
            // only aircraft that could be moved in are offered.
            if (userAircraft.GetFacilityID(_facilityController.SelectedDate) != _facilityController.CurrentUserFacility.id)
            {
                _listBoxFleetAircraft.AddItem(CreateFleetItem(userAircraft, i));
            }
        }
    }

    private ListBoxItem CreateFleetItem(UserAircraft userAircraft, int itemIndex)
    {
        var listBoxItem = ListBoxItem.Create(
            _prefabFleetAircraftListBox,
            userAircraft.tail,
            userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName);
        listBoxItem.SetColor(_itemColorAircraftText, _itemColorAircraftBackground);
        // Stores the aircraft itself so the selection handler can recover it with an `as` cast.
        listBoxItem.userData = userAircraft;
        return listBoxItem;
    }

    private void OnSelect_AddFleetAircraft(ListBoxItem item)
    {
        if (_facilityController.CurrentUserFacility == null)
        {
            return;
        }
        if (_facilityController.CurrentUserFacility.id == 0)
        {
            return;
        }

        // The `as` cast yields null for anything that is not a UserAircraft, and such a selection
        // is logged and ignored.
        var aircraft = item.userData as UserAircraft;
        Debug.Log(item.userData);
        if (aircraft == null)
        {
            Debug.Log("AIRCRAFT IS NULL");
            return;
        }

        aircraft.SetDateAndTimeStrings(_facilityController.SelectedDate);
        // The new snapshot places the aircraft at the centre of the facility's bounds for the
        // selected date. Both setters run before the renderer and controller receive the aircraft.
        aircraft.SetSnapshot(_facilityController.SelectedDate, _facilityController.CurrentUserFacility.id, _facilityController.CurrentUserFacility.GetBounds().center);
        _facilityRenderer.AddAircraft(aircraft);
        _facilityController.UpdateAircraft(aircraft);


        CloseMenus();
    }

    private void CloseMenus()
    {
        _listBoxFleetAircraft.gameObject.SetActive(false);

        var items = _listBoxFleetAircraft.GetItems();
        foreach (var item in items)
        {
            // Clears each item's Toggle so no entry still looks selected when the list reopens.
            // This requires every item to carry a Toggle component.
            item.GetComponent<Toggle>().isOn = false;
        }

    }

    // Remove all aircraft
    public void OnClickDump()
    {
        if (_facilityController.CurrentUserFacility == null)
        {
            return;
        }
        if (_facilityController.CurrentUserFacility.id == 0)
        {
            return;
        }

        var aircraftCount = 0;
        var canWriteAircraft = UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft);
        var canWriteObstacles = UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles);
        var aircraftPlural = aircraftCount == 1 ? "is" : "are";
        // The fleet sentence is appended only with aircraft write access and a positive count. For
        // example, a count of 1 reads "1 aircraft is not in the fleet…", and a count of 2 uses
        // "are".
        var fleetAircraftMessage = canWriteAircraft && aircraftCount > 0
            ? $" {aircraftCount} aircraft {aircraftPlural} not in the fleet and will be deleted." : "";
        ConfirmDialog.Create(
            $"All aircraft in this facility will be removed.{fleetAircraftMessage}", "Remove All", (bool didConfirm) =>
            {
                if (didConfirm)
                {
                    // Nothing is removed unless the dialog is confirmed.
                    RemoveAllEntities();
                }
            });
    }

    public void RemoveAllEntities()
    {
        // Without aircraft write access, the whole removal is skipped silently.
        if (UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
        {
            var aircraftMoved = UserProfile.currentUser.GetAircraftInFacilityOnAnyDate(
                _facilityController.CurrentUserFacility.id);
            foreach (var userAircraft in aircraftMoved)
            {
                userAircraft.RemoveSnapshotsForFacility(_facilityController.CurrentUserFacility.id);
            }

            foreach (var aircraftView in _facilityRenderer.aircraftViews)
            {
                // FindAll returns a new list, so RemoveSnapshot can change m_Snapshots while this
                // loop walks the copy. It also targets snapshots with FacilityID 0 and a non-null
                // TimeOut on every rendered view.
                var unsavedMoves = aircraftView.userEntity.m_Snapshots.FindAll(x => x.FacilityID == 0 && x.TimeOut != null);
                foreach (var unsavedMove in unsavedMoves)
                {
                    aircraftView.userEntity.RemoveSnapshot(unsavedMove);
                }
            }
            // Sends the changed aircraft to the server before clearing views. After that, the
            // fleet list is rebuilt so facility names reflect the removal.
            UpdateAircraft(aircraftMoved);
            _facilityRenderer.RemoveAllAircraft();
            _fleetController.PopulateAircraftList();
        }
    }

    public void OnValueChanged_SearchList(InputField searchField)
    {
        // Ignores edits while the field is not interactable.
        if (!searchField.interactable)
        {
            return;
        }
        PopulateAircraftList(searchField.text);
    }

    public void PopulateAircraftList(string searchQuery = "")
    {
        _listBoxFleetAircraft.Clear();

        // Populate fleet list with all aircraft that match the query.
        var publicAircraft = UserProfile.currentUser.userAircraft.Where(x => x.customerType == (int)CustomerType.Public).ToList();
        var privateAircraft = UserProfile.currentUser.userAircraft.Where(x => x.customerType != (int)CustomerType.Public).ToList();
        foreach (var userAircraft in publicAircraft)
        {
            if (userAircraft.tail.IndexOf(searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                // Location is taken at the current clock time, not the controller's selected date.
                // Id 0 yields an empty name, and otherwise nameA and nameB are joined with no
                // separator.
                var currentFacilityId = userAircraft.GetFacilityID(DateTime.Now);
                var currentFacility = UserProfile.currentUser.GetUserFacilityByID(currentFacilityId);
                var facilityName = currentFacilityId == 0 ? string.Empty : currentFacility.nameA + currentFacility.nameB;
                var listBoxItem = ListBoxItem.CreateFleetListItem(
                    _prefabFleetAircraftListBox,
                    userAircraft.tail,
                    userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName,
                    facilityName);
                listBoxItem.SetColor(_itemColorBaseAircraftText, _itemColorAircraftBackground);
                listBoxItem.userData = userAircraft;
                _listBoxFleetAircraft.AddItem(listBoxItem);
            }
        }
        foreach (var userAircraft in privateAircraft)
        {
            if (userAircraft.tail.IndexOf(searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                var currentFacilityId = userAircraft.GetFacilityID(DateTime.Now);
                var currentFacility = UserProfile.currentUser.GetUserFacilityByID(currentFacilityId);
                var facilityName = currentFacilityId == 0 ? string.Empty : currentFacility.nameA + currentFacility.nameB;
                var listBoxItem = ListBoxItem.CreateFleetListItem(
                    _prefabFleetAircraftListBox,
                    userAircraft.tail,
                    userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName,
                    facilityName);
                listBoxItem.SetColor(_itemColorAircraftText, _itemColorAircraftBackground);
                listBoxItem.userData = userAircraft;
                _listBoxFleetAircraft.AddItem(listBoxItem);
            }
        }
    }

    private void UpdateObstacles(UserObstacle[] userObstacles) {
        if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles)) {
            return;
        }
        // Queues the request for the RequestQueue to send rather than sending it here. The call
        // does nothing without obstacle write access.
        var req = new ModifyUserObstacleRequest(userObstacles);
        RequestQueue.AddRequest(
            new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateObstacle.php", req));
    }

    private void UpdateAircraft(UserAircraft[] userAircraft) {
        if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft)) {
            return;
        }
        // Same pattern as UpdateObstacles, but it needs aircraft write access and targets the
        // aircraft endpoint.
        var req = new ModifyUserAircraftRequest(userAircraft);
        RequestQueue.AddRequest(
            new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", req));
    }
    public void UpdateTailHangarTextField(string newValue)
    {
        _tailParentText.text = newValue;
    }
}
