/*
 * Shows one facility's details in a panel of input fields and sends edits to its name, owner and
 * notes back to the server. RefreshDetails fills the fields from a facility. It converts stored
 * square feet and feet into the user's preferred unit, computes available area and a
 * revenue-per-area rate, and shows as many wall inputs as the facility has dimensions.
 * OnClick_Save writes the text fields into the facility controller's current facility and posts
 * it. A coroutine then puts the server's copy into the signed-in user's facility list and rebuilds
 * the list box while keeping the selection.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using Data.User;
using UserInterface.Generic;
using Data.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays hangar data.
/// </summary>
public class HangarDetailsPanel : MonoBehaviour
{
    [Header("General")]
    [SerializeField] private TMP_InputField _NameA;
    [SerializeField] private TMP_InputField _NameB;
    [SerializeField] private TMP_InputField _Owner;
    [SerializeField] private TMP_InputField _Notes;
    [SerializeField] private TMP_InputField _Parent;

    [Header("Rate")]
    [SerializeField] private TMP_InputField _rate;
    [SerializeField] private TMP_InputField _actualRate;

    [Header("Dimensions")]
    [SerializeField] private GameObject[] _wallContainers; //containers for inputs and labels
    [SerializeField] private GameObject[] _lineImages; //images between inputs
    [SerializeField] private TMP_Text[] _wallHeaders; //labels for wall inputs
    [SerializeField] private TMP_InputField[] _walls; //wall dimension input
    [SerializeField] private TMP_InputField _mainDoor; //width of main door
    [SerializeField] private TMP_InputField _mainDoorHeight; //height of main door

    [Header("Revenue")]
    [SerializeField] private TMP_InputField _aircraftRevenue;
    [SerializeField] private TMP_InputField _otherRevenue;
    [SerializeField] private TMP_InputField _areaUsed;
    [SerializeField] private TMP_InputField _areaAvailable;

    [SerializeField] private Toggle _detailsToggle;
    [SerializeField] private FacilityController _facilityController; //used to access facility values
    [SerializeField] private ListBox _facilityList;
    [SerializeField] public Button _saveButton;

    /// <summary>
    /// when user has edited a hangar, this saves their changes
    /// </summary>
    public void OnClick_Save()
    {
        // Verify user has permission to do this action.
        if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities))
        {
            // The permission check comes before any field is copied, so a user without write
            // access leaves the current facility untouched.
            UserInterface.Dialogs.InfoDialog.Create(AppConstants.infoPrefix + "You do not have Facility Write Access", "OK");
            return;
        }
        // These assignments change the controller's current facility object in place before the
        // server answers. Only these four text fields are copied from the panel into it.
        _facilityController.CurrentUserFacility.nameA = _NameA.text;
        _facilityController.CurrentUserFacility.nameB = _NameB.text;
        _facilityController.CurrentUserFacility.owner = _Owner.text;
        _facilityController.CurrentUserFacility.generalNotes = _Notes.text;
        UpdateFacility(_facilityController.CurrentUserFacility);
    }

    /// <summary>
    /// sends the edited facility to the web server updateFacility.php
    /// </summary>
    void UpdateFacility(UserFacility userFacility)
    {
        Debug.Log(userFacility.ToJson());
        // The facility is wrapped in a one-element array, and the response handler reads back the
        // first facility the server returns.
        var updateFacilityJSON = new ModifyUserFacilityRequest(new[] { userFacility });
        var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateFacility.php", updateFacilityJSON);
        StartCoroutine(OnUpdateFacilityResponse(request));
    }

    /// <summary>
    /// handles the web query response for the facility update
    /// </summary>
    IEnumerator OnUpdateFacilityResponse(TeldelixWebRequest<UserDataResponse> request)
    {
        // Flushes the shared request queue and waits until it reports empty, so this request is
        // sent only once no queued request remains.
        RequestQueue.Flush();
        yield return new WaitUntil(RequestQueue.IsEmpty);

        yield return request.SendWebRequest();

        // Enable the controller after response.
        GetComponentInParent<CanvasGroup>().interactable = true;

        // On a transport error the request's LogOut is called and no local data is updated.
        if (request.isError)
        {
            request.LogOut();
            yield break;
        }

        var updateFacilityResponse = request.response;

        // The server's error number picks the outcome: 1 is success, 2 means another facility
        // already has this name, and any other value goes to the request's own error display.
        switch (updateFacilityResponse.error.err_numb)
        {
            case 1: // Success
                var updatedFacility = updateFacilityResponse.facilities[0];

                // Update the local user facility list with new edits.
                for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
                {
                    // Every entry in the user's facility list whose id matches the returned
                    // facility is replaced by the server's copy, so later reads see the saved
                    // values.
                    if (UserProfile.currentUser.userFacilities[i].id == updatedFacility.id)
                    {
                        UserProfile.currentUser.userFacilities[i] = updatedFacility;
                    }
                }

                // The list box selection is saved before the facility list is rebuilt and restored
                // afterwards, so the same row stays selected.
                int selectedItemIndex = _facilityList.selectedIndex;
                _facilityController.PopulateFacilitiesList();
                _facilityList.selectedIndex = selectedItemIndex;

                break;
            case 2: // Duplicate name found
                UserInterface.Dialogs.InfoDialog.Create(AppConstants.errorPrefix + "Facility name already exists.","OK");
                break;
            default:
                request.ShowError();
                break;
        }
    }

    /// <summary>
    /// fills the panel with the details of the given facility
    /// </summary>
    public void RefreshDetails(UserFacility facility)
    {
        // A null facility leaves every field showing whatever it showed before.
        if (facility == null) return;

        _NameA.text = facility.nameA;
        _NameB.text = facility.nameB;
        _Owner.text = facility.owner;
        _Notes.text = facility.generalNotes;

        // Total and used area are converted from square feet to the preferred unit before
        // subtracting, and used area is taken for today.
        float floatArea = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(facility.GetArea());
        float floatAreaUsed = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(facility.GetUsedArea(DateTime.Today));
        float floatAreaAvailable = floatArea - floatAreaUsed;
        // N0 rounds to a whole number with group separators, for example 1234.6 becomes 1,235 in
        // an English culture.
        _areaAvailable.text = floatAreaAvailable.ToString("N0");
        _areaUsed.text = floatAreaUsed.ToString("N0");

        decimal revenueAircraft = facility.GetAircraftRevenue(DateTime.Today);
        decimal revenueOther = facility.GetObstacleRevenue(DateTime.Today);
        decimal revenueCombined = revenueAircraft + revenueOther;
        _aircraftRevenue.text = revenueAircraft.ToString("N0");
        _otherRevenue.text = revenueOther.ToString("N0");

        // The actual rate is combined aircraft and other revenue divided by total area in the
        // preferred unit. For example, 12000 over 4000 gives 3.00. An area of zero or less gives
        // 0.00 instead of a decimal division by zero.
        _actualRate.text = (floatArea > 0f ? revenueCombined / (decimal) floatArea : 0m).ToString("F2");
        // The stored rate is shown with two decimals, separately from the computed actual rate
        // above.
        _rate.text = facility.rate.ToString("N2");

        SetParentFacilityName();

        float[] hangarDimensions = facility.GetDimensions();
        float hangarArea = facility.GetArea();
        float hangarAreaUsed = facility.GetUsedArea(DateTime.Now);

        // The length of the dimension array decides how many wall inputs are shown, one per entry.
        SetWallFields(hangarDimensions);

        _areaUsed.text = UserProfile.currentUser.userPrefs
            .ConvertSquareFeetToPreferredUnit(hangarAreaUsed).ToString();

        _areaAvailable.text = UserProfile.currentUser.userPrefs
            .ConvertSquareFeetToPreferredUnit(hangarArea - hangarAreaUsed).ToString();
    }

    /// <summary>
    /// manipulates the wall fields and labels in the panel for when there are more or less walls than normal
    /// </summary>
    void SetWallFields(float[] dimensions)
    {
        //disable all wall inputs, labels and image components, then activate them on a need to have basis
        for (int i = 0; i < _walls.Length; i++)
        {
            // Every wall input and header is hidden first, so walls from a previously shown
            // facility do not stay visible. _wallHeaders needs at least as many entries as _walls.
            _walls[i].gameObject.SetActive(false);
            _wallHeaders[i].gameObject.SetActive(false);
        }

        foreach (GameObject g in _wallContainers)
        {
            g.gameObject.SetActive(false);
        }
        foreach (GameObject lineImage in _lineImages)
        {
            lineImage.gameObject.SetActive(false);
        }
        // One container and one line image are enabled per pair of dimensions, rounded down. Four
        // dimensions enable indices 0 and 1, and five dimensions still enable only 0 and 1.
        for (int i = 0; i < dimensions.Length / 2; i++)
        {
            _wallContainers[i].SetActive(true);
            _lineImages[i].SetActive(true);
        }
        // _walls and _wallHeaders must each have at least as many entries as there are dimensions,
        // or indexing throws.
        for (int i = 0; i < dimensions.Length; i++)
        {
            bool foundMainDoor = false;
            _wallHeaders[i].gameObject.SetActive(true);
            _walls[i].gameObject.SetActive(true); //active all necessary walls

            _walls[i].text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimensions[i]).ToString();

            // Indices above 7 get no new header text from LabelWalls.
            LabelWalls(i);

            // Only hangars are searched for a main door. The first door flagged isMainDoor in a
            // segment fills both door fields. When none is found, or the facility is not a hangar,
            // both fields show NA.
            if (_facilityController.CurrentUserFacility.type == UserFacility.FacilityType.Hangar)
            {
                foreach (var segment in _facilityController.CurrentUserFacility.segments)
                {
                    for (int j = 0; j < segment.doors.Count; j++)
                    {
                        if (segment.doors[j].isMainDoor == true)
                        {
                            _mainDoor.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(segment.doors[j].dimension).ToString();
                            _mainDoorHeight.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(segment.doors[j].height).ToString();
                            foundMainDoor = true;
                        }

                        if (foundMainDoor)
                        {
                            break;
                        }
                    }
                }
                if (!foundMainDoor)
                {
                    _mainDoor.text = "NA";
                    _mainDoorHeight.text = "NA";
                }
            }
            else
            {
                _mainDoor.text = "NA";
                _mainDoorHeight.text = "NA";
            }
        }
    }

    /// <summary>
    /// labels the wall headers
    /// </summary>

    void LabelWalls(int wallNumber)
    {
        // Indices 0 to 7 map to Wall A through Wall H, and any other index leaves the header text
        // unchanged.
        switch (wallNumber)
        {
            case 0:
                _wallHeaders[wallNumber].text = "Wall A";
                break;
            case 1:
                _wallHeaders[wallNumber].text = "Wall B";
                break;
            case 2:
                _wallHeaders[wallNumber].text = "Wall C";
                break;
            case 3:
                _wallHeaders[wallNumber].text = "Wall D";
                break;
            case 4:
                _wallHeaders[wallNumber].text = "Wall E";
                break;
            case 5:
                _wallHeaders[wallNumber].text = "Wall F";
                break;
            case 6:
                _wallHeaders[wallNumber].text = "Wall G";
                break;
            case 7:
                _wallHeaders[wallNumber].text = "Wall H";
                break;
        }
    }

    void SetParentFacilityName()
    {
        // A ramp shows its own nameA as the parent while the details toggle is on. Otherwise, for
        // any type, the parent is the first facility in the user's list that the current facility
        // descends from as of now.
        if (_facilityController.CurrentUserFacility.type == UserFacility.FacilityType.Ramp)
        {
            if (_detailsToggle.isOn)
            {
                _Parent.text = _facilityController.CurrentUserFacility.nameA;
                return;
            }

            foreach (var potentialParent in UserProfile.currentUser.userFacilities)
            {
                if (_facilityController.CurrentUserFacility.IsDescendentOf(potentialParent, DateTime.Now))
                {
                    _Parent.text = potentialParent.nameA;
                    return;
                }
            }
        }
        else
        {
            foreach (var potentialParent in UserProfile.currentUser.userFacilities)
            {
                if (_facilityController.CurrentUserFacility.IsDescendentOf(potentialParent, DateTime.Now))
                {
                    _Parent.text = potentialParent.nameA;
                    return;
                }
            }
        }

        // Reached only when no ancestor is found, clearing a parent name left from a previous
        // facility.
        _Parent.text = string.Empty;
    }
}
