/*
 * Collects an aircraft's tail, in and out dates and times, and a chosen facility from a details
 * form, then sends the current aircraft to the server to be added or updated. Picking a facility
 * in the list box drives the flow. OnClick_Facility checks the door fit and the date order, writes
 * a snapshot and the in and out dates onto the controller's current aircraft, locks the parent
 * CanvasGroup and starts a coroutine. That coroutine waits for the request queue to drain, sends
 * the request, unlocks the form and merges the server's aircraft into the user profile before
 * refreshing the facility and fleet views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.AccessControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Data.User;
using Data.Json;
using UserInterface.Dialogs;
using Order66;

public class AircraftScreenDetailsPanel : MonoBehaviour
{
    [SerializeField] private TMP_InputField _tail;
    [SerializeField] private TMP_InputField _owner;
    [SerializeField] private TMP_InputField _customerType;
    [SerializeField] private TMP_InputField _purpose;
    [SerializeField] private TMP_InputField _generalNotes;
    [SerializeField] private Button _addToFacilityBtn;
    [SerializeField] private Lorderen.DateTimePicker.DateTimePicker _inDateTimePicker;
    [SerializeField] private Lorderen.DateTimePicker.DateTimePicker _outDateTimePicker;
    [SerializeField] private TMP_InputField _inputInDate;
    [SerializeField] private TMP_InputField _inputInTime;
    [SerializeField] private TMP_InputField _inputOutDate;
    [SerializeField] private TMP_InputField _inputOutTime;
    [SerializeField] private UserInterface.Generic.ListBox _listBoxFacilities;
    [SerializeField] private AircraftController _aircraftController;
    [SerializeField] private ToggleGroup _facilityListToggleGroup;
    [SerializeField] private FleetController _fleetController;
    [SerializeField] private FacilityController _facilityController;
    
    /// <summary>
    /// Set by OnTailValueChanged when the tail text is non-empty and reset after a facility is
    /// submitted; Update reads it each frame to enable or disable the add button.
    /// </summary>
    public bool RequiredFieldComplete = false;

    void Awake()
    {
        // Selecting a facility in the list box is what submits the aircraft, so this subscription
        // is the entry point for the whole add or update flow.
        _listBoxFacilities.onSelectedItemCB += OnClick_Facility;
    }
    
    void Update()
    {
        if (RequiredFieldComplete)
            _addToFacilityBtn.interactable = true;
        else
            _addToFacilityBtn.interactable = false;
        
        // Without an aircraft model the tail stays locked, since the facility step reads the
        // model's wingspan and tail height for the door check.
        if ( _aircraftController.CurrentAircraft.aircraftModel == null)
        {
            _tail.interactable = false;
            return;
        }
        _tail.interactable = true;
    }
    
    public void OnTailValueChanged()
    {
        string tail = _tail.text;

        // An empty tail clears the flag, so the add button disables on the next frame; a non-empty
        // tail is written straight onto the current aircraft on every change.
        if (tail != string.Empty)
        {
            RequiredFieldComplete = true;
            _aircraftController.CurrentAircraft.tail = tail;
        }
        else RequiredFieldComplete = false;
    }
    
    public void NewDateTimePicked(DateTime newDate)
    {
        // Whichever picker is active decides the target: the in fields when the in picker is
        // showing, otherwise the out fields. Times use a four-digit 24-hour HHmm form, so 2:05 pm
        // becomes "1405".
        if (_inDateTimePicker.isActiveAndEnabled)
        {
            _inputInDate.text = newDate.ToString("MM-dd-yyyy");
            _inputInTime.text = newDate.ToString("HHmm");
        }
        else
        {
            _inputOutDate.text = newDate.ToString("MM-dd-yyyy");
            _inputOutTime.text = newDate.ToString("HHmm");
        }
    }

    private void OnClick_Facility(UserInterface.Generic.ListBoxItem item)
    {
        UserFacility facility = item.userData as UserFacility;

        Debug.Log("Chose facility: " + facility.nameA);

        // The list is hidden and its toggles cleared before any check, so a rejected choice leaves
        // no facility selected and the list must be reopened.
        _facilityListToggleGroup.SetAllTogglesOff(true);
        _listBoxFacilities.gameObject.SetActive(false);
      

        // If no facility ID selected ("None" = id 0), then do nothing
        if (facility.id == 0)
        {
            return;
        }

        // Check to see if aircraft will fit through door
        AircraftModel model = _aircraftController.CurrentAircraft.aircraftModel;
        // The size vector passes wingspan as both width and depth and tail height as the height.
        if (!facility.CanFitThroughDoor(new Vector3(model.wingspan, model.wingspan, model.tailHeight)))
        {
            InfoDialog.Create(AppConstants.infoPrefix +
                              "Aircraft will not fit through the hangar door. Check wingspan and tail height.",
                "OK");
            _facilityListToggleGroup.SetAllTogglesOff(true);
            return;
        }

        // check to see if the times are valid
        DateTime? dateTimeIn = _aircraftController.CurrentAircraft.CreateDateTime(_inputInDate.text, _inputInTime.text);
        DateTime? dateTimeOut = _aircraftController.CurrentAircraft.CreateDateTime(_inputOutDate.text, _inputOutTime.text);

        // If CreateDateTime returns null for the in fields, the in time falls back to now; a null
        // out time is retried with the out date and the current clock time, so it can still be
        // null when the out date itself gives null.
        if (dateTimeIn == null)
            dateTimeIn = DateTime.Now;

        if (dateTimeOut == null)
            dateTimeOut = _aircraftController.CurrentAircraft.CreateDateTime(_inputOutDate.text, DateTime.Now.ToString("HHmm"));

        if (dateTimeIn != null && dateTimeOut != null)
        {
            // The order check runs only when both values exist; for example, in 1400 and out 0900
            // on the same date is rejected with a dialog, and nothing is saved.
            if (dateTimeOut < dateTimeIn)
            {
                InfoDialog.Create(AppConstants.infoPrefix + "Out date must be later than In date.", "OK");
                _facilityListToggleGroup.SetAllTogglesOff(true);
                return;
            }
        }

        // The snapshot is stamped with the in time and places the aircraft at the chosen
        // facility's centre point.
        _aircraftController.CurrentAircraft.SetSnapshot(dateTimeIn.Value, facility.id, facility.GetCenterPoint(), 0.0f);
        _aircraftController.CurrentAircraft.SetDateIn(dateTimeIn.Value, dateTimeIn, false);
        // The out date is written only when one was resolved; the in date always has a value here
        // because it was defaulted to now above.
        if (dateTimeOut != null)
        {
            _aircraftController.CurrentAircraft.SetDateOut(dateTimeIn.Value, dateTimeOut);
        }
            
        
        // Can't edit aircraft while making web request
        GetComponentInParent<CanvasGroup>().interactable = false;
        // The request runs as a coroutine, so the fields below are cleared and the flag reset
        // before the server answers, while the CanvasGroup stays locked until the response
        // arrives.
        AddOrUpdateAircraft(_aircraftController.CurrentAircraft);
        _facilityListToggleGroup.SetAllTogglesOff(true);
        RequiredFieldComplete = false;
        
        ClearAircraftDetails();
    }

    // If aircraft ID > 0, then call updateAircraft.php, else addAircraft.php
    private void AddOrUpdateAircraft(UserAircraft aircraft)
    {
        // A positive id takes the update path, and zero or negative takes the add path. Both paths
        // send the controller's current aircraft as a one-element array, and isAdding tells the
        // coroutine how to merge the reply.
        if (_aircraftController.CurrentAircraft.id > 0)
        {
            var requestContent = new ModifyUserAircraftRequest(new UserAircraft[] { _aircraftController.CurrentAircraft });
            var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateAircraft.php", requestContent);
            StartCoroutine(OnAddAircraftResponse(request, false));
        }
        else
        {
            Debug.Log("Adding Aircraft: " + _aircraftController.CurrentAircraft.tail);
            var requestContent = new ModifyUserAircraftRequest(new UserAircraft[] { _aircraftController.CurrentAircraft });
            var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addAircraft.php", requestContent);
            StartCoroutine(OnAddAircraftResponse(request, true));
        }
    }

    // Called when adding or updating an aircraft
    // Forces Flush to make sure all requests are sent before adding aircraft
    // For both Adding and Updating the Robust UserDataResponse is returned.
    // The aircraft Object in this response includes the detailed aircraftModel
    // For Updating we can use our GetUserAircraftByID
    private IEnumerator OnAddAircraftResponse(TeldelixWebRequest<UserDataResponse> request, bool isAdding)
    {
        RequestQueue.Flush();
        yield return new WaitUntil(() => RequestQueue.IsEmpty());

        yield return request.SendWebRequest();

        // Turn editing back on
        GetComponentInParent<CanvasGroup>().interactable = true;

        // The form was re-enabled just before this, so an error flagged on the request calls
        // LogOut and ends the coroutine without touching the profile.
        if (request.isError)
        {
            request.LogOut();
            yield break;
        }
      
        UserDataResponse resp = request.response;
        Debug.Log("Add Aircraft Response: " + request.response);

        // err_numb 1 is handled as success and 2 as a duplicate tail; any other value shows the
        // request's own error.
        switch (resp.error.err_numb)
        {
            case 1:
                UserAircraft newAircraft = null;
                // On add, each returned aircraft is appended to the profile; on update, each one's
                // data is copied onto the profile's aircraft with the same id. The last one
                // becomes the current aircraft, and an empty array leaves the current aircraft
                // null.
                for (int i = 0; i < resp.aircraft.Length; i++)
                {
                    newAircraft = resp.aircraft[i];  // Get (last) new aircraft added
                    if (isAdding)
                        UserProfile.currentUser.AddAircraft(newAircraft);
                    else
                    {
                        var userAircraft = UserProfile.currentUser.GetUserAircraftByID(newAircraft.id);
                        userAircraft.CopyFrom(newAircraft);
                    }
                }
                _aircraftController.CurrentAircraft = newAircraft;
                // The facility screen and fleet list are rebuilt from the updated profile, and
                // both date pickers are closed.
                _facilityController.RefreshFacilityScreen();
                _fleetController.PopulateAircraftList();
                _inDateTimePicker.gameObject.SetActive(false);
                _outDateTimePicker.gameObject.SetActive(false);
                break;
            case 2:
                InfoDialog.Create(AppConstants.infoPrefix + "Aircraft tail already exists.", "OK");

                // A rejected add takes the aircraft out of the fleet and passes today and two
                // zeros to SetFacilityID; a rejected update leaves the aircraft unchanged.
                if (isAdding)
                {
                    _aircraftController.CurrentAircraft.inFleet = false;
                    _aircraftController.CurrentAircraft.SetFacilityID(DateTime.Today,0, 0);
                }
                break;
            default:
                request.ShowError();
                break;
        }
    }

    /// <summary>
    /// Clears only the text fields and hides the facility list; the controller's current aircraft
    /// and the date pickers are left as they are.
    /// </summary>
    public void ClearAircraftDetails()
    {
        _tail.text = string.Empty;
        _owner.text = string.Empty;
        _customerType.text = string.Empty;
        _purpose.text = string.Empty;
        _generalNotes.text = string.Empty;
        _listBoxFacilities.gameObject.SetActive(false);
        _inputInDate.text = string.Empty;
        _inputInTime.text = string.Empty;
        _inputOutDate.text = string.Empty;
        _inputOutTime.text = string.Empty;
    }
}
