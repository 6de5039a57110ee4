/*
 * Builds a daily operations panel for the current user from their aircraft snapshots and
 * facilities. Open first collects today's movements into two alert lists, writes the summary
 * counts and movement alerts, then appends facility capacity alerts, and finally fills the
 * movement table from the same lists. The two alert lists are shared state between GetMovements
 * and PopulateMovementTable, so GetMovements must run first. CheckFacilityCapacities appends to
 * the alerts list box without clearing it, so it has to run after GetMovements has cleared and
 * refilled that box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Json;
using Data.User;
using UnityEngine;
using UserInterface.Generic;

public class OperationalActivity : MonoBehaviour
{
    [SerializeField] private ListBox _operationsListbox;
    [SerializeField] private ListBox _alertsListBox;
    [SerializeField] private ListBox _movementsListBox;

    [SerializeField] private GameObject _operationsListBoxtMoveTableItem;
    [SerializeField] private GameObject _operationsListBoxTextItem;

    [SerializeField] private Color _itemColorOperationsText;
    [SerializeField] private Color _itemColorBackground;

    [SerializeField] private Sprite _arrivalSprite;
    [SerializeField] private Sprite _departureSprite;

    /// <summary>
    /// Rebuilt on every GetMovements call; PopulateMovementTable reads these lists, so they are
    /// null until GetMovements has run once.
    /// </summary>
    private List<ArrivalDepartureAlert> _arrivalAlerts;
    private List<ArrivalDepartureAlert> _departureAlerts;

    /// <summary>
    /// One row of movement data, used for both the alerts text and the movement table; time is kept
    /// as the snapshot's string and parsed only for sorting.
    /// </summary>
    struct ArrivalDepartureAlert
    {
        public string tail;
        public string make;
        public string model;
        public string time;
        public string facility;

        public ArrivalDepartureAlert(string make, string model, string time, string tail, string facility)
        {
            this.make = make;
            this.model = model;
            this.time = time;
            this.tail = tail;
            this.facility = facility;
        }
    }

    /// <summary>
    /// The call order matters: reversing the first two calls would wipe the capacity alerts when
    /// GetMovements clears the alerts box.
    /// </summary>
    public void Open()
    {
        GetMovements();
        CheckFacilityCapacities();
        PopulateMovementTable();
    }

    /// <summary>
    /// Counts and lists today's movements per aircraft. Find returns only the first matching
    /// snapshot of each action type, so an aircraft adds at most one arrival and one departure.
    /// Example: both snapshots dated today give 2 movements, 1 arrival, 1 departure.
    /// </summary>
    private void GetMovements()
    {
        var calls = 0;
        var callArrivals = 0;
        var rtos = 0;
        
        _arrivalAlerts = new List<ArrivalDepartureAlert>();
        _departureAlerts = new List<ArrivalDepartureAlert>();

        foreach (var currentAircraft in UserProfile.currentUser.userAircraft)
        {
            var arrival =
                currentAircraft.m_Snapshots.Find(x => x.actionType == (int) UserEntitySnapshot.ActionType.departureStart);
            var departure =
                currentAircraft.m_Snapshots.Find(x => x.actionType == (int) UserEntitySnapshot.ActionType.departureEnd);

            if (arrival != null)
            {
                // Only snapshots dated today are counted or listed.
                if (arrival.date.Date == DateTime.Today) /// ONLY IF DATE IS TODAY
                {
                    calls++;
                    callArrivals++;
                    
                    var currentArrivalFacilityId = arrival.FacilityID;
                    var currentArrivalFacility = UserProfile.currentUser.userFacilities.Find(x =>
                        x.id == currentArrivalFacilityId);

                    // Arrivals whose snapshot has FacilityID 0 still raise the counts but get no
                    // alert line or table row.
                    if (currentArrivalFacilityId != 0)
                        _arrivalAlerts.Add(new ArrivalDepartureAlert(currentAircraft.aircraftModel.make.makeName,
                            currentAircraft.aircraftModel.modelName, arrival.attime, currentAircraft.tail,
                            currentArrivalFacility.nameA));
                }
            }

            if (departure != null)
            {
                if (departure.date.Date == DateTime.Today) /// ONLY IF DATE IS TODAY
                {
                    calls++;
                    rtos++;

                    // The departure's facility comes from the departureStart snapshot held in
                    // arrival, even if that one is not dated today; with no such snapshot or an ID
                    // of 0 the facility is shown as "N/A".
                    var currentDepartureFacilityId = arrival != null ? arrival.FacilityID : 0;

                    if (currentDepartureFacilityId != 0)
                    {
                        var currentDepartureFacility = UserProfile.currentUser.userFacilities.Find(x =>
                            x.id == currentDepartureFacilityId);
                        _departureAlerts.Add(new ArrivalDepartureAlert(currentAircraft.aircraftModel.make.makeName,
                            currentAircraft.aircraftModel.modelName, departure.attime, currentAircraft.tail,
                            currentDepartureFacility.nameA));
                    }
                    else
                    {
                        _departureAlerts.Add(new ArrivalDepartureAlert(currentAircraft.aircraftModel.make.makeName,
                            currentAircraft.aircraftModel.modelName, departure.attime, currentAircraft.tail, "N/A"));
                    }
                }
            }
        }

        _operationsListbox.Clear();
        
        // Width 2 right-aligns the count, so 5 becomes " 5 Movements Today" and lines up with
        // two-digit counts.
        var calls_string = $"{calls,2} Movements Today"; /// Have to pad strings on left for whitespace, or pull each item from Listbox item
        var arrivals_string = $"{callArrivals,2} Arrivals";
        var rtos_string = $"{rtos,2} Departures";

        var item = ListBoxItem.Create(_operationsListBoxTextItem, calls_string);
        _operationsListbox.AddItem(item);
        
        item = ListBoxItem.Create(_operationsListBoxTextItem, arrivals_string);
        _operationsListbox.AddItem(item);

        item = ListBoxItem.Create(_operationsListBoxTextItem, rtos_string);
        _operationsListbox.AddItem(item);
        
        // Cleared here so that the capacity alerts added later by CheckFacilityCapacities follow
        // the movement alerts.
        _alertsListBox.Clear();
        
        var tail = "";
        foreach (var arrivalAlert in _arrivalAlerts)
        {
            // Tails are forced to exactly 8 characters for column alignment: "ABCDEFGHIJ" becomes
            // "ABCDEFGH" and "N12345" becomes "N12345" plus two spaces.
            if (arrivalAlert.tail.Length > 8)
                tail = arrivalAlert.tail.Substring(0, 8);
            else if (arrivalAlert.tail.Length <= 8)
                tail = arrivalAlert.tail.PadRight(8);

            var alert = tail + " Arrives " + arrivalAlert.time + " " + arrivalAlert.make + " " + arrivalAlert.model;
            var alertItem = ListBoxItem.Create(_operationsListBoxTextItem, alert);
            _alertsListBox.AddItem(alertItem);
        }

        foreach (var departureAlert in _departureAlerts)
        {
            if (departureAlert.tail.Length > 8)
                tail = departureAlert.tail.Substring(0, 8);
            else if (departureAlert.tail.Length <= 8)
                tail = departureAlert.tail.PadRight(8);
            
            var alert = tail + " Departs " + departureAlert.time + " " + departureAlert.make + " " + departureAlert.model;
            var alertItem = ListBoxItem.Create(_operationsListBoxTextItem, alert);
            _alertsListBox.AddItem(alertItem);
        }
    }

    /// <summary>
    /// Fills the table with all arrivals first, then all departures, each group sorted by its time
    /// string.
    /// </summary>
    private void PopulateMovementTable()
    {
        _movementsListBox.Clear();

        // Times that fail to parse sort as DateTime.MinValue and so come first; OrderBy is stable,
        // so ties keep their collection order.
        var orderedAlerts = _arrivalAlerts
            .OrderBy(a => DateTime.TryParse(a.time, out var parsedTime) ? parsedTime : DateTime.MinValue)
            .ToList();
        
        foreach (var arrivalAlert in orderedAlerts)
        {
            var item = ListBoxItem.Create(_operationsListBoxtMoveTableItem)
                .GetComponent<ListBoxItem>()
                .CreateMovementTableItem(_operationsListBoxtMoveTableItem, arrivalAlert.tail, arrivalAlert.time, arrivalAlert.facility, _arrivalSprite);
            
            _movementsListBox.AddItem(item);
        }
        
        orderedAlerts.Clear();
        orderedAlerts = _departureAlerts
            .OrderBy(a => DateTime.TryParse(a.time, out var parsedTime) ? parsedTime : DateTime.MinValue)
            .ToList();
        
        foreach (var departureAlert in orderedAlerts)
        {
            var item = ListBoxItem.Create(_operationsListBoxtMoveTableItem)
                .GetComponent<ListBoxItem>()
                .CreateMovementTableItem(_operationsListBoxtMoveTableItem, departureAlert.tail, departureAlert.time, departureAlert.facility, _departureSprite);
            
            _movementsListBox.AddItem(item);
        }
    }

    /// <summary>
    /// Lists facilities whose area use at the current time is under 50 or at least 90; facilities
    /// from 50 up to under 90 are left out.
    /// </summary>
    private void CheckFacilityCapacities()
    {
        var curUserFacilities = UserProfile.currentUser.userFacilities;

        var greenList = new List<FacilityEfficiency>();
        var yellowList = new List<FacilityEfficiency>();

        var orderedGreenYellowList = new List<FacilityEfficiency>();
    
        foreach (var currentFacility in curUserFacilities)
        {
            var areaFullness = currentFacility.GetAreaEfficiency(DateTime.Now);
            
            if (areaFullness < 50)
                greenList.Add(new FacilityEfficiency($"{currentFacility.nameA} {currentFacility.nameB}", areaFullness));
            else if (areaFullness >= 90)
                yellowList.Add(new FacilityEfficiency($"{currentFacility.nameA} {currentFacility.nameB}", areaFullness));

            // Rebuilt on each pass, so after the loop it holds every low-use facility by
            // descending fullness, then every high-use one the same way; with no facilities it
            // stays empty.
            orderedGreenYellowList = greenList
                .OrderByDescending(x => x.percentFull)
                .Concat(yellowList
                    .OrderByDescending(x => x.percentFull))
                .ToList();
        }

        
        foreach (var curFacility in orderedGreenYellowList)
        {
            // Fullness is rounded to a whole number and right-aligned in 3 places, so 7.4 gives "
            // 7% capacity  " followed by both name parts.
            var percentAndNameStr = $"{curFacility.percentFull,3:F0}% capacity  {curFacility.name}";
            var alert = ListBoxItem.Create(_operationsListBoxTextItem, percentAndNameStr);
            
            // Only entries under 50 or at least 90 reach here, so the else branch colours exactly
            // the high-use entries.
            if (curFacility.percentFull < 50)
                alert.SetColor(Color.green, _itemColorBackground);
            else
                alert.SetColor(new Color(1, 0.4117647f, 0),_itemColorBackground);
                
            _alertsListBox.AddItem(alert);
        }
    }

    /// <summary>
    /// Pairs a facility's display name, both name parts joined by a space, with its fullness for
    /// sorting and colouring.
    /// </summary>
    private struct FacilityEfficiency
    {
        public string name;
        public float percentFull;

        public FacilityEfficiency(string name, float percentFull)
        {
            this.name = name;
            this.percentFull = percentFull;
        }
    }
}
