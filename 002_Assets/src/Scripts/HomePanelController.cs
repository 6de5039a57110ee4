using System.Collections;
using System;
using System.Collections.Generic;
using Data.Json;
using Data.User;
using TMPro;
using UnityEngine;


/// <summary>
/// Assigns data to the home panel, including greeting, current user.
/// </summary>
public class HomePanelController : MonoBehaviour
{
    [SerializeField] private TMP_Text _usernameText;
    [SerializeField] private OperationalActivity _operationalActivity;
    [SerializeField] private HomePanelMessageBox _messages;
    private string _username;
    
    private List<UserFacility>facilities = new List<UserFacility>();
    private List<UserFacility>hangars = new List<UserFacility>();
    private List<UserFacility>ramps = new List<UserFacility>();

    [SerializeField]public TMP_Text _moves30;
    [SerializeField]public TMP_Text _movesYOY;
    [SerializeField]public TMP_Text _occupancyRate;
    [SerializeField]public TMP_Text _revenueRunRate;
    [SerializeField]public TMP_Text _aircraftInHangars;
    [SerializeField]public TMP_Text _aircraftOnRamps;
    
    private List<UserAircraft>hangarAC = new List<UserAircraft>();
    private List<UserAircraft>rampAC = new List<UserAircraft>();



    void Start()
    {
        _username = UserProfile.currentUser.aliasName;
        _usernameText.text = "Hello " + _username;

        // This holds the profile's own list, not a copy.
        facilities = UserProfile.currentUser.userFacilities;

        updateHomeDashboard();
    }
    /// <summary>
    /// parent method to update the metrics on the home dashboard
    /// </summary>
    private void updateHomeDashboard()
    {
        // Counting runs first because it fills hangars and ramps, which the occupancy step reads.
        countAircraftInFacilities();
        calculateOccupancy();
        calculateRevenue();
        countMovements();
    }
    public void Open()
    {
        _operationalActivity.Open();
        _messages.LoadMessages();
    }

    /// <summary>
    /// requests the organisation's movement totals from the server
    /// </summary>
    private void countMovements()
    {
        var url = WebConfig.webHostAPI + "populateDash.php?orgID=" + UserProfile.currentUser.orgID;
        var request = new TeldelixWebRequest<MovesResponse>(url, new JsonRequest());
        StartCoroutine(OnMovesResponse(request));
    }
    /// <summary>
    /// shows the current and previous movement totals returned by the server
    /// </summary>
    IEnumerator OnMovesResponse(TeldelixWebRequest<MovesResponse> request)
    {
        // Wait for any current requests to complete
        yield return new WaitUntil(RequestQueue.IsEmpty);

        // Wait for this request to complete
        yield return request.SendWebRequest();

        var response = request.response;
        _moves30.text = response.currentTotal.ToString();
        _movesYOY.text = response.previousTotal.ToString();

        yield break;
    }

    /// <summary>
    /// sums the revenue for all of the users facilities on the current day
    /// </summary>
    void calculateRevenue()
    {
        decimal total = 0;

        foreach (var fac in facilities)
        {
            // Only aircraft revenue is summed here; obstacle revenue is not included.
            total += fac.GetAircraftRevenue(DateTime.Today);
        }

        _revenueRunRate.text = total.ToString("N0");
    }

    /// <summary>
    /// calculates the average area efficiency of all the user's hangars on the current day
    /// </summary>
    void calculateOccupancy()
    {
        float total = 0;

        if (hangars.Count == 0)
        {
            _occupancyRate.text = "0";
            return;
        }
        
        foreach (var fac in hangars)
        {
            total += fac.GetAreaEfficiency(DateTime.Today);
        }

        // Takes the mean of the per-hangar efficiencies, so 80 and 60 show "70".
        _occupancyRate.text = (total / hangars.Count).ToString("F0");
    }
    
    /// <summary>
    /// counts the aircraft in the user's hangars and on the user's ramps
    /// </summary>
    void countAircraftInFacilities()
    {
        hangarAC.Clear();
        rampAC.Clear();
        
        // With no facilities, the move counters show 0 until the server reply overwrites them.
        if (facilities.Count == 0)
        {
            _moves30.text = "0";
            _movesYOY.text = "0";
        }
        else
        {
            foreach (var fac in facilities)
            {
                // Every type other than Hangar is counted as a ramp.
                if(fac.type == UserFacility.FacilityType.Hangar) hangars.Add(fac);
                else ramps.Add(fac);
            }
        }

        foreach (var fac in hangars)
        {
            // The lists are not deduplicated, so an aircraft returned for two facilities is
            // counted twice.
            hangarAC.AddRange(UserProfile.currentUser.GetAircraftInFacilityOnAnyDate(fac.id));
        }

        foreach (var fac in ramps)
        {
            rampAC.AddRange(UserProfile.currentUser.GetAircraftInFacilityOnAnyDate(fac.id));
        }

        _aircraftInHangars.text = hangarAC.Count.ToString();
        _aircraftOnRamps.text = rampAC.Count.ToString();
    }

    public class ScreenDebug : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {

        }
    }
}
