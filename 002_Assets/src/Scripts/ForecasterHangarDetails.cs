/*
 * Shows one user facility's details in a form and saves edits to it. RefreshDetails fills names,
 * parent name, rate, area, revenue, wall lengths and main-door size from a facility, converting
 * feet and square feet to the user's preferred units and taking the selected date and current
 * facility from the hangar controller. OnClick_Save copies the four text fields back into the
 * controller's current facility and posts it to the server in a coroutine. On success the user's
 * cached facility list is patched and the facility list rebuilt. Clear empties most fields and
 * hides the dimensions panel until the next refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForecasterHangarDetails : MonoBehaviour
{
  
    #region SerializeFields

    [Header("General")]
    [SerializeField] private TMP_InputField _NameA;
    [SerializeField] private TMP_InputField _NameB;
    [SerializeField] private TMP_InputField _Owner;
    [SerializeField] private TMP_InputField _Notes;
    [SerializeField] private TMP_InputField _Parent;
    [Header("Rate")]
    [SerializeField] private TMP_InputField _rate;
    [SerializeField] private TMP_InputField _actualRate;
    [Header("Revenue")]
    [SerializeField] private TMP_InputField _aircraftRevenue;
    [SerializeField] private TMP_InputField _otherRevenue;
    [Header("Dimensions")]
    [SerializeField] private GameObject[] _wallContainers;
    [SerializeField] private GameObject[] _lineImages;
    [SerializeField] private TMP_Text[] _wallHeaders;
    /// <summary>
    /// Indexed by dimension together with _wallHeaders, so both need an entry for every value
    /// GetDimensions can return; LabelWalls names only the first eight.
    /// </summary>
    [SerializeField] private TMP_InputField[] _walls;
    [SerializeField] private TMP_InputField _mainDoor;
    [SerializeField] private TMP_InputField _mainDoorHeight;
    [SerializeField] private GameObject _panelDimensionDetails;
    [SerializeField] private TMP_InputField _areaUsed;
    [SerializeField] private TMP_InputField _areaAvailable;
    [SerializeField] private Toggle _detailsToggle;
    [SerializeField] private ForecasterHangarController _facilityController;

    [SerializeField] private UserInterface.Generic.ListBox _facilityList;
    [SerializeField] public Button _saveButton;

    #endregion
    /// <summary>
    /// Only nameA, nameB, owner and notes are taken from the form; rate, parent and dimensions are
    /// sent as the facility already holds them.
    /// </summary>
    public void OnClick_Save()
    {
        if (_facilityController.CurrentUserFacility == null)
            return;

        // The permission check comes before any field is copied, so a refused save leaves the
        // facility object untouched.
        if (!Data.User.UserProfile.currentUser.HasWriteAccess(Data.User.WritePermission.Facilities))
            {
                UserInterface.Dialogs.InfoDialog.Create($"{AppConstants.infoPrefix}" + "You do not have Facility Write Access", "OK", null);
                return;
            }

        // The edits are written into the shared facility object itself before the request goes
        // out, so they stay in memory whatever the server answers.
        _facilityController.CurrentUserFacility.nameA = _NameA.text;
        _facilityController.CurrentUserFacility.nameB = _NameB.text;
        _facilityController.CurrentUserFacility.owner = _Owner.text;
        _facilityController.CurrentUserFacility.generalNotes = _Notes.text;

        UpdateFacility(_facilityController.CurrentUserFacility);
        }
        private void UpdateFacility(Data.Json.UserFacility userFacility)
        {
            Debug.Log(userFacility.ToJson());
            // The request takes an array, here holding just this one facility.
            Data.Json.ModifyUserFacilityRequest request = new Data.Json.ModifyUserFacilityRequest(new Data.Json.UserFacility[] { userFacility });
            TeldelixWebRequest<Data.Json.UserDataResponse> webRequest = new TeldelixWebRequest<Data.Json.UserDataResponse>(WebConfig.webHostAPI + "updateFacility.php", request);
            // The reply is handled in a coroutine on this component, and Unity stops such
            // coroutines if the GameObject is deactivated before the reply arrives.
            StartCoroutine(OnUpdateFacilityResponse(webRequest));
        }

        private IEnumerator OnUpdateFacilityResponse(TeldelixWebRequest<Data.Json.UserDataResponse> request)
        {
            // Queued requests are flushed and the coroutine waits until the queue reports empty,
            // so this update is sent only after them.
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());

            // make the http update
            yield return request.SendWebRequest();

            // The parent canvas group is made interactable again as soon as any reply or failure
            // arrives, before the result is checked.
            transform.GetComponentInParent<CanvasGroup>().interactable = true;

            if (request.isError)
            {
                // A transport-level failure logs the user out and skips all response handling, so
                // the cached facility list is not patched.
                request.LogOut();
                yield break;
            }

            // Handle the response
            Data.Json.UserDataResponse response = request.response;

            switch (response.error.err_numb)
            {
                case 1: //no error
                    // Takes the first returned facility; it replaces the cached copy, so the cache
                    // ends up holding the server's version.
                    Data.Json.UserFacility updatedFacility = response.facilities[0];
                    // Every entry with the same id is replaced; the loop does not stop at the
                    // first match.
                    for (int i = 0; i < Data.User.UserProfile.currentUser.userFacilities.Count; i++)
                    {
                        if (Data.User.UserProfile.currentUser.userFacilities[i].id == updatedFacility.id)
                        {
                            Data.User.UserProfile.currentUser.userFacilities[i] = updatedFacility;
                        }
                    }

                    // The row index is saved before the rebuild and written back after it, so the
                    // same position stays selected; it restores a position, not a facility, so a
                    // reordered list would highlight another row.
                    int index = _facilityList.selectedIndex;

                    _facilityController.PopulateFacilitiesList();

                    _facilityList.selectedIndex = index;
                    break;
                // No cached data is changed here, though the rejected edits remain on the
                // in-memory facility.
                case 2: //Facility NameA already exists
                    UserInterface.Dialogs.InfoDialog.Create($"{AppConstants.errorPrefix}" + "Facility name already exists.", "OK", null);
                    break;
                default: // error
                    request.ShowError();
                    break;
            }
        }

        /// <summary>
        /// Revenue, actual rate, door and wall fields are not emptied here; RefreshDetails turns
        /// the dimensions panel back on.
        /// </summary>
        public void Clear()
        {
            _NameA.text = string.Empty;
            _NameB.text = string.Empty;
            _Owner.text = string.Empty;
            _Notes.text = string.Empty;
            _Parent.text = string.Empty;
            _rate.text = string.Empty;
            _areaAvailable.text = string.Empty;
            _areaUsed.text = string.Empty;

            //clear and turn off dimensions UI

            _panelDimensionDetails.SetActive(false);
        }
        public void RefreshDetails(Data.Json.UserFacility facility)
        {
            
            // A null facility leaves every field and the panel as they were.
            if (facility == null)
                return;

            _panelDimensionDetails.SetActive(true);
            _NameA.text = facility.nameA;
            _NameB.text = facility.nameB;
            _Owner.text = facility.owner;
            _Notes.text = facility.generalNotes;

            // This first pass measures used area as of today, while the later pass below uses the
            // controller's selected date.
            float totalAreaPreferred = Data.User.UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(facility.GetArea());
            float usedAreaPreferred = Data.User.UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(facility.GetUsedArea(DateTime.Today));
            // Example: 10,000 total and 2,500 used give 7,500 available, shown without decimals
            // and with group separators.
            float availableAreaPreferred = totalAreaPreferred - usedAreaPreferred;
            _areaAvailable.text = availableAreaPreferred.ToString("N0");
            _areaUsed.text = usedAreaPreferred.ToString("N0");

            // Both sums are taken for the controller's selected date; the obstacle sum is shown as
            // other revenue.
            decimal aircraftTransactionSum = facility.GetAircraftRevenue(_facilityController.SelectedDate);
            decimal obstacleTransactionSum = facility.GetObstacleRevenue(_facilityController.SelectedDate);
            decimal totalRevenue = aircraftTransactionSum + obstacleTransactionSum;

            _aircraftRevenue.text = aircraftTransactionSum.ToString("N0");
            _otherRevenue.text = obstacleTransactionSum.ToString("N0");
            // Total revenue per preferred area unit, e.g. 12,000 over 4,000 gives 3.00; a zero or
            // negative area shows 0.00 rather than dividing by zero.
            _actualRate.text = (totalAreaPreferred > 0f ? totalRevenue / (decimal) totalAreaPreferred : 0m).ToString("F2");

            _rate.text = facility.rate.ToString("N2");

            // Works from the controller's current facility rather than the facility passed in.
            SetParentFacilityName();

            // This replaces the N2 text set above with the rate's default string form.
            _rate.text = facility.rate.ToString();

            float[] dims = facility.GetDimensions();

            float area = facility.GetArea();
            // Used area here is taken at the selected date rather than today.
            float usedArea = facility.GetUsedArea(_facilityController.SelectedDate);
            
            SetWallFields(dims);

            // These replace the N0 area texts written earlier, using the selected-date used area
            // and the default string form of the converted values.
            _areaUsed.text = Data.User.UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(usedArea).ToString();
            _areaAvailable.text = Data.User.UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(area - usedArea).ToString();
        }

        /// <summary>
        /// Every wall element is hidden first, so a facility with fewer walls than the previous one
        /// shows no leftovers from it.
        /// </summary>
        private void SetWallFields(float[] dimensions)
        {
            for (int i = 0; i < _walls.Length; i++)
            {
                _walls[i].gameObject.SetActive(false);
                _wallHeaders[i].gameObject.SetActive(false);
            }
            foreach (GameObject g in _wallContainers)
            {
                g.gameObject.SetActive(false);
            }
            foreach (GameObject g in _lineImages)
            {
                g.gameObject.SetActive(false);
            }
            // Integer division: 4 dimensions show 2 containers, and 5 dimensions also show 2.
            for (int i = 0; i < dimensions.Length / 2; ++i)
            {
                _wallContainers[i].SetActive(true);
                _lineImages[i].SetActive(true);
            }

            // The main-door lookup sits inside this loop, so it runs once per dimension with the
            // same result; with no dimensions the door fields keep their previous text.
            for (int i = 0; i < dimensions.Length; i++)
            {

                bool doorFound = false;

                _wallHeaders[i].gameObject.SetActive(true);

                _walls[i].gameObject.SetActive(true);
                // Dimensions are held in feet and converted to the preferred unit for display.
                _walls[i].text = Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimensions[i]).ToString();
                LabelWalls(i);

                // Door details come from the controller's current facility, not from the
                // dimensions passed in.
                if (_facilityController.CurrentUserFacility.type == Data.Json.UserFacility.FacilityType.Hangar)
                {
                    foreach (Data.Json.UserFacility.Segment s in _facilityController.CurrentUserFacility.segments)
                    {
                        for (int j = 0; j < s.doors.Count; j++)
                        {
                            if (s.doors[j].isMainDoor == true)
                            {
                                _mainDoor.text = Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(s.doors[j].dimension).ToString();
                                _mainDoorHeight.text = Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(s.doors[j].height).ToString();
                                doorFound = true;
                            }
                            // This break leaves only the door loop; doorFound stays true, so each
                            // later segment checks just its first door, which overwrites the
                            // values if it is a main door.
                            if (doorFound)
                            {
                                break;
                            }
                        }
                    }
                    if (!doorFound)
                    {
                        _mainDoor.text = "NA";
                        _mainDoorHeight.text = "NA";
                    }
                }
                else //Is a ramp, not a hangar
                {
                    // Ramps and any other non-hangar type show NA for both door fields.
                    _mainDoor.text = "NA";
                    _mainDoorHeight.text = "NA";

                }
            }
        }
        /// <summary>
        /// Indices 0 to 7 map to Wall A through Wall H; any other index leaves the header text
        /// unchanged.
        /// </summary>
        private void LabelWalls(int wallNumber)
        {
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
        /// <summary>
        /// Writes the nameA of the first facility in the user's list that the current facility
        /// descends from at the current time, or an empty string when none match.
        /// </summary>
        private void SetParentFacilityName()
        {
            //Loop through the user's facilities to find this one's parent
            if (_facilityController.CurrentUserFacility.type == Data.Json.UserFacility.FacilityType.Ramp)
            {
                // With the details toggle on, a ramp shows its own nameA in the parent field.
                if (_detailsToggle.isOn)
                {
                    _Parent.text = _facilityController.CurrentUserFacility.nameA;
                    return;
                }

                foreach (var facility in Data.User.UserProfile.currentUser.userFacilities)
                {
                    if (_facilityController.CurrentUserFacility.IsDescendentOf(facility, DateTime.Now))
                    {
                            _Parent.text = facility.nameA;
                        return;
                    }
                }
            }
            else
            {
                foreach (var facility in Data.User.UserProfile.currentUser.userFacilities)
                {
                    if (_facilityController.CurrentUserFacility.IsDescendentOf(facility, DateTime.Now))
                    {
                        _Parent.text = facility.nameA;
                        return;
                    }
                }
            }
            _Parent.text = string.Empty;


        }
    }
