using Data;
using Data.Json;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Data.User;
using UserFacilityType = Data.Json.UserFacility.FacilityType;


// <summary>
// This script ties functionality to the List Of Facility Items in the 'Add to Facility' sub-menu in the Aircrafts Panel.
// This allows the user to move an aircraft from one hangar/ramp/spot to another
// </summary>
public class AircraftMoveToFacility : MonoBehaviour
{
    [SerializeField] private AircraftController _aircraftController      = null;
    [SerializeField] private GameObject         _facilityListBoxItem     = null;  //creates list box of facilities user can assign an aircraft to
    [SerializeField] private ListBox            _facilityList            = null;
    [SerializeField] private ToggleGroup        _listToggleGroup         = null;
    [SerializeField] private TMP_InputField     _tailText                = null;
    [SerializeField] private FacilityAircraftDetailsPanel _detailsPanel  = null;
    [SerializeField] private TMP_InputField     _dateInText              = null;
    [SerializeField] private TMP_InputField     _timeInText              = null;
    [SerializeField] private TMP_Text           _locationText            = null;
    


    /// <summary>
    /// F0F0FC, the shared background for hangar and ramp items.
    /// </summary>
    [SerializeField] private Color _listBoxItemBackgroundColor = new Color(240f / 255f, 240f / 255f, 252f / 255f, 1); // F0F0FC //HangarRampCombinedList
    [SerializeField] private Color _listBoxHangarTextColor = new Color(0f, 0f, 0.5f, 1);
    [SerializeField] private Color _listBoxRampTextColor = new Color(160f / 255f, 0f / 255f, 0f / 255f, 1);

    private UserEntity _currentEntity;


    void Awake()
    {
        // Adds the on click listener
        _facilityList.onSelectedItemCB += OnSelect_MoveToFacility;
    }


    /// <summary>
    /// Clears and Re-Populates the facility list box-item
    /// </summary>
    public void PopulateFacilitiesList()
    {
        _facilityList.Clear();

        // Add a no-entry for the facility-list
        UserFacility facNoEntry = new UserFacility();
        facNoEntry.id = 0;
        ListBoxItem noEntryItem = ListBoxItem.Create(_facilityListBoxItem, "None");
        noEntryItem.SetColor(_listBoxHangarTextColor, _listBoxItemBackgroundColor);
        noEntryItem.userData = facNoEntry;
        _facilityList.AddItem(noEntryItem);

        // Add the existing user facilities
        for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
        {
            UserFacility uf = UserProfile.currentUser.userFacilities[i];
            ListBoxItem item = ListBoxItem.Create(_facilityListBoxItem, uf.nameA, uf.nameB);

            // The facility map color. Blue is hangar. Red is ramp.
            if(uf.type == UserFacilityType.Hangar)
                item.SetColor(_listBoxHangarTextColor, _listBoxItemBackgroundColor);
            else
                item.SetColor(_listBoxRampTextColor, _listBoxItemBackgroundColor);

            item.userData = uf;
            _facilityList.AddItem(item);
        }
    }

    /// <summary>
    /// Creates a new facility list-box-item.
    /// </summary>
    private ListBoxItem CreateFacilityItem(UserFacility userFacility, int itemIndex)
    {
        // Create the facility list-box-item.
        ListBoxItem item = ListBoxItem.Create(_facilityListBoxItem, userFacility.nameA, userFacility.nameB);
        item.SetColor(_listBoxHangarTextColor, _listBoxItemBackgroundColor);
        item.userData = userFacility;

        return item;
    }


    /// <summary>
    /// Switches the selected aircraft from one facility to another
    /// and creates and sets a new snapshot based on the facility clicked, which is the item parameter
    /// </summary>
    private void OnSelect_MoveToFacility(ListBoxItem item)
    {
        // The list is closed before any checks, so it is hidden even when the move is rejected.
        _listToggleGroup.SetAllTogglesOff(true);
        _facilityListBoxItem.GetComponent<Toggle>().SetIsOnWithoutNotify(false);
        _facilityList.gameObject.SetActive(false);


        UserFacility userFacility = item.userData as UserFacility;
        

        // If None is selected... stop
        if (userFacility.id == 0)
        {
            return;
        }


        // First check if this aircraft will fit in the requested facility.
        AircraftModel am = _aircraftController.CurrentAircraft.aircraftModel;
        // The fit check gets wingspan as the first two components and tail height as the third.
        if (!userFacility.CanFitThroughDoor(new Vector3(am.wingspan, am.wingspan, am.tailHeight)))
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.", "OK");
            return;
        }


        // Must run before OnClick_Save so the saved details include the new snapshot.
        SetNewFacility(userFacility);
        _locationText.gameObject.SetActive(true);
        _detailsPanel.OnClick_Save();
    }

    private void SetNewFacility(UserFacility newFacility)
    {
        // An empty date defaults to today as MM-dd-yyyy. The time defaults to HHmm, for example
        // 2:05 PM gives "1405", but only when the date was also empty.
        if(_dateInText.text == string.Empty)
        {
            _dateInText.text = DateTime.Now.ToString("MM-dd-yyyy");
            if(_timeInText.text == string.Empty)
            {
                _timeInText.text = DateTime.Now.ToString("HHmm");
            }
        }

        // Falls back to now when CreateDateTime returns null, so snapStart.Value below never
        // throws.
        DateTime? snapStart = _aircraftController.CurrentAircraft.CreateDateTime(_dateInText.text, _timeInText.text) ?? DateTime.Now;

        // Fetch the current snapshot and its facility in order to delete it:
        if(_aircraftController.CurrentAircraft.GetFacilityID(DateTime.Now) != 0)
        {
            uint preFac = _aircraftController.CurrentAircraft.GetFacilityID(DateTime.Now);
            _aircraftController.CurrentAircraft.RemoveSnapshotsForFacility(preFac);
            _aircraftController.CurrentAircraft.SetFacilityIDForNewAircraft(snapStart.Value, newFacility, ((int)UserEntitySnapshot.SnapshotType.Aircraft));
        }
        else
        {
            _aircraftController.CurrentAircraft.SetFacilityIDForNewAircraft(snapStart.Value, newFacility, ((int)UserEntitySnapshot.SnapshotType.Aircraft)); 
        }
        

        // A start time later than now is labelled as a future facility.
        if(DateTime.Now < snapStart)
        {
            _aircraftController._locationText.text = ("Future Facility: " + newFacility.nameA);
        }
        else
        {
            _aircraftController._locationText.text = ("Current Facility: " + newFacility.nameA);
        }
    }

    private void ShowError_InvalidHierarchy()
    {
        InfoDialog.Create(AppConstants.errorPrefix + "Cannot view facility.\nA child facility contains this facility. Change this facility's parent to continue.", "OK");
    }

    // <summary>
    // Close the add to facility panel
    // </summary>
    public void CloseAddToFacilityMenu()
    {
        _facilityList.gameObject.SetActive(false);
    }

    
    /// <summary>
    /// This Button opens the full list of facilities under the aircraft set general parameters panel (left side of UI)
    /// </summary>
    public void OnClick_AddToFacility()
    {
        // A selected model and a non-empty tail number are required before the facility list
        // opens.
        if (_aircraftController.CurrentAircraft == null)
        {
            InfoDialog.Create("No aircraft model selected.  Aircraft not saved", "OK");
            return;
        }

        if (_tailText.text == string.Empty)
        {
            InfoDialog.Create("Aircraft must have a tail number.  Aircraft not saved", "OK");
            return;
        }

        // A second click while the list is open closes it.
        if (_facilityList.gameObject.activeInHierarchy)
        { 
            _facilityList.gameObject.SetActive(false);
            return;
        }

        _facilityList.gameObject.SetActive(true);
    }
}
