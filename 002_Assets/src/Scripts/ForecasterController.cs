/*
 * Builds a day-by-day Gantt forecast of the aircraft staying in the selected facility, with one
 * row per aircraft and one column per day centred on CurrentDate. Initialize records each tail's
 * latest arrival time in this facility and the matching departure time in two dictionaries, using
 * DateTime.MinValue and MaxValue for missing ends. It then calls SetColumnDates, which labels the
 * day columns, resyncs the hangar controller and calls UpdateBars to draw each row's caps,
 * extenders, handles, bars and tail label. The day buttons, drag handler and date picker move
 * CurrentDate and rerun that chain. Start must run before Initialize, because it creates the
 * dictionaries that Initialize checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Data;
using Data.Json;
using Data.User;

using Lorderen.DateTimePicker;

using UnityEngine;
using UnityEngine.UI;
using UserInterface.Facility;
using UserInterface.Generic;
using UserInterface.Help;
using Order66;

using Debug = UnityEngine.Debug;
using Toggle = UnityEngine.UI.Toggle;
using TMP_InputField = TMPro.TMP_InputField;

/// <summary>
/// Module that provides interaction of GANTT chart data models for forecast views in home ui.
/// </summary>
public class ForecasterController : MonoBehaviour
{
    [Header("Colors")]
    [SerializeField] private Color _listBoxHangarTextColor = new Color(0, 0, 0.5f, 1.0f);
    enum BARTYPE { IN, OUT, INOUT, NEITHER }
    /// <summary>
    /// Width that ResetTailTextFields gives back to each tail label, undoing the extra 50 units
    /// that UpdateBars adds to short-stay labels.
    /// </summary>
    private const int TAILTEXTFIELDWIDTH = 38;
    /// <summary>
    /// Cap on drawn rows: UpdateBars returns once this many aircraft have a row, so later aircraft
    /// in the list get no bar.
    /// </summary>
    private const int MAXAIRCRAFTBARS = 25;
    [Space(10)]
    [Header("Toggles")]
    [SerializeField] private ToggleGroup _facilitiesToggleGroup;
    [SerializeField] private GameObject m_PrefabDayDateColumn;
    [SerializeField] private GameObject m_PrefabGanttPill;
    [Space(10)]
    [Header("Prefabs")]
    [SerializeField] private GameObject _prefabListBoxTextItem = null;
    [SerializeField] private ListBox _listBoxFacilities;
    [SerializeField] private Image[] _imageControllers;
    [Space(10)]
    [Header("Date Headers")]
    [SerializeField] private TMPro.TMP_Text _leftHeader;
    [SerializeField] private TMPro.TMP_Text _rightHeader;
    [SerializeField] private TMPro.TMP_Text _currentDayText;
    [Space(10)]
    [Header("Text Fields")]
    [SerializeField] private TMPro.TMP_Text[] _tailTextFields;
    [Space(10)]
    [Header("Columns")]
    [SerializeField] private ForecasterDaySetter[] _columnDates;
    [SerializeField] private ForecasterColumnColor _columnColor;
    [Space(10)]
    [Header("Controllers")]
    [SerializeField] private FacilityRenderer _facilityRenderer;
    /// <summary>
    /// One controller per visible day; UpdateBars indexes them by whole days after LeftMostDate, so
    /// index 0 is the first visible day.
    /// </summary>
    [SerializeField] private ColumnController[] _columnControllers;
    [SerializeField] public ForecasterHangarController _facilityController;
    [Space(10)]
    [Header("Buttons")]
    [SerializeField] private Button _calendarButton;
    [Space(5)]
    [SerializeField] private ForecasterFacilityActionsMenu _forecasterActionsMenu;
    [SerializeField] private DateTimePicker _dateTimePicker;
    [SerializeField] private FacilitiesTopPanel _facilityTopPanel = null;

    [SerializeField] private RectTransform[] _initialTextRects;

    /// <summary>
    /// Arrival time into the current facility, keyed by tail; DateTime.MinValue marks an arrival
    /// snapshot that has no TimeIn.
    /// </summary>
    private Dictionary<string, DateTime> _inDates;
    /// <summary>
    /// Departure time paired with that arrival, keyed by tail; DateTime.MaxValue marks a missing
    /// departure snapshot, which UpdateBars draws as a stay running past the window.
    /// </summary>
    private Dictionary<string, DateTime> _outDates;
    /// <summary>
    /// Aircraft with an arrival in the current facility, in UserProfile order; UpdateBars hands out
    /// rows in this order.
    /// </summary>
    private List<UserAircraft> _aircraftInFacility;
    /// <summary>
    /// Used by ResetColumns and ResetTailTextFields. Initialize updates it only at its end, so the
    /// resets at its start still clear the rows of the facility shown before.
    /// </summary>
    private int _aircraftCountInCurrentFacility;
    private bool _facilityVisibleInRenderer;
    /// <summary>
    /// CurrentDate is the middle column's day; LeftMostDate and RightMostDate bound the visible
    /// window and are recomputed whenever CurrentDate moves.
    /// </summary>
    public DateTime CurrentDate;
    public DateTime LeftMostDate;
    public DateTime RightMostDate;
    private BARTYPE _barType;
    public float InitialTextX;

    private void Awake()
    {
        // Example: with 15 header cells Length / 2 is 7, so the window runs from 7 days before
        // today to 7 days after, both cut to midnight here.
        CurrentDate = DateTime.Now;
        // Keeps the hangar controller on the same day as the forecast.
        _facilityController.SelectedDate = CurrentDate;
        LeftMostDate = CurrentDate.AddDays(-_columnDates.Length / 2).Date;
        RightMostDate = CurrentDate.AddDays(_columnDates.Length / 2).Date;
    }

    // Use this for initialization
    public void Start()
    {
        InitialTextX = _tailTextFields[0].transform.parent.localPosition.x;
        // Initialize returns early while _outDates is null, so nothing is charted before Start has
        // run.
        _inDates = new Dictionary<string, DateTime>();
        _outDates = new Dictionary<string, DateTime>();
        _aircraftInFacility = new List<UserAircraft>();
        _currentDayText.text = CurrentDate.ToString("MMM dd yyyy");
     // The side headers name the months before and after CurrentDate's month.
     _leftHeader.text = CurrentDate.AddMonths(-1).Date.ToString("MMM yyyy");
        _rightHeader.text = CurrentDate.AddMonths(1).Date.ToString("MMM yyyy");
    }

    // this should be called after new facility is selected from the list box
    public void Initialize()
    {
        // There is nothing to chart without a selected facility; in both early returns the chart
        // is left as it was.
        if(_facilityController.CurrentUserFacility == null)
        {
            return;
        }
        if(_outDates == null)
        {
            return;
        }
        // These run before _aircraftCountInCurrentFacility is recounted below, so they clear the
        // previous facility's rows.
        ResetTailTextFields();
        ResetColumns();
        _outDates.Clear();
        _inDates.Clear();
        _aircraftInFacility.Clear();

        // Every user aircraft is scanned and only those with an arrival snapshot for this facility
        // are kept; a repeated tail overwrites its dictionary entries but is added to the list
        // again.
        foreach (var userAircraft in UserProfile.currentUser.userAircraft)
        {
            // GetDateIn takes the last matching ARRIVED snapshot, so an aircraft that arrived here
            // several times is charted by its latest visit.
            var dateInSnapshot = GetDateIn(userAircraft, _facilityController.CurrentUserFacility.id);
            if (dateInSnapshot != null)
            {
               _aircraftInFacility.Add(userAircraft);
                if(dateInSnapshot.TimeIn != null)
                {
                    _inDates[userAircraft.tail] = dateInSnapshot.TimeIn.Value;
                }
                else
                {
                    // UpdateBars tests for exactly this value to detect a missing arrival time.
                    _inDates[userAircraft.tail] = DateTime.MinValue;
                }
               

                // The departure snapshot is looked up by the arrival snapshot's date, which ties
                // the out time to this visit.
                var dateOutSnapshot = userAircraft.GetDateOutSnapshotForDate(dateInSnapshot.date);
                if (dateOutSnapshot != null)
                {
                    if (dateOutSnapshot.TimeOut != null)
                    {
                        if (userAircraft.tail == "AUGUSTA2")
                        {
                            Debug.Log("Setting Out Date");
                        }
                        _outDates[userAircraft.tail] = dateOutSnapshot.TimeOut.Value;
                    }
                    else
                    {
                        if (userAircraft.tail == "AUGUSTA2")
                        {
                            Debug.Log("Setting Out Date to max value");
                        }
                        // Without a TimeOut, the departure snapshot's ConsolidatedDateTime is used
                        // as the out time instead.
                        _outDates[userAircraft.tail] = dateOutSnapshot.ConsolidatedDateTime;
                    }
                }
                else
                {
                    Debug.Log("No Out");
                    // MaxValue makes UpdateBars extend the bar to the right edge.
                    _outDates[userAircraft.tail] = DateTime.MaxValue;
                } 
            }
        }
  
        _aircraftCountInCurrentFacility = _aircraftInFacility.Count;
        // SetColumnDates ends in UpdateBars, so a call to Initialize redraws the whole chart.
        SetColumnDates();
    }

    //draw the bars and tail text of the aircraft in the facility
    public void UpdateBars()
    {
        // column is the bar's first column and lastColumn its last; each branch below sets both,
        // and the label step centres the tail between them.
        bool shouldDrawTail = true;
        int column = 0;
        int lastColumn = _columnControllers.Length -1;
        int firstColumn = 0;
        int row = 0;
        int count = 0;
        foreach (var aircraft in _aircraftInFacility)
        {
            // Ends the whole pass after MAXAIRCRAFTBARS rows; count grows only for aircraft that
            // were given a row.
            if(count >= MAXAIRCRAFTBARS)
            {
                return;
            }
            // status indexes the user's statusCategories, and that category's backgroundColor
            // colours every shape in this row.
            int status = aircraft.status;
            //If dates are null flag 
            if(_inDates[aircraft.tail] == DateTime.MinValue)
            {
                if(_outDates[aircraft.tail] == DateTime.MaxValue || _outDates[aircraft.tail] >= RightMostDate)
                {
                    for (int k = 0; k < _columnControllers.Length; k++)
                    {
                        _columnControllers[k].DrawBarAtRow(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                    }
                    _barType = BARTYPE.NEITHER;
                    SetTailText((_columnControllers.Length - 1) / 2, row, aircraft.tail, 0f);
                }
            }


            // Only stays that overlap the window get a row: the arrival day is no later than the
            // last visible day and the departure is no earlier than LeftMostDate. Aircraft that
            // fail the test leave row unchanged, so the drawn rows stay packed.
            if (_inDates[aircraft.tail].Date <= RightMostDate.Date && _outDates[aircraft.tail] >= LeftMostDate)
            {
                // Arrived before the window: the bar starts at column 0 and its left cap is off
                // screen.
                if(_inDates[aircraft.tail].Date < LeftMostDate.Date)
                {
                    column = 0;

                    // Departure open or past the window: the row is filled edge to edge, then end
                    // shapes are added where an end lies just outside the window.
                    if (_outDates[aircraft.tail] == DateTime.MaxValue || _outDates[aircraft.tail] > RightMostDate)
                    {
                        _barType |= BARTYPE.NEITHER;
                        for (int i = 0; i < _columnControllers.Length; i++)
                        {
                            _columnControllers[i].DrawBarAtRow(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                        // Example: if the last visible day is day 14 and the out time is day 15 at
                        // 10:00, AddDays(-1).Date is day 14, so this block runs; AddDays(-2) is
                        // day 13 at 10:00, so the next block runs too.
                        if(_outDates[aircraft.tail].AddDays(-1).Date <= RightMostDate.Date)
                        {
                            _columnControllers[_columnControllers.Length - 1].SetRightHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                            _columnControllers[_columnControllers.Length - 1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                            _columnControllers[_columnControllers.Length - 2].SetRightHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                        if(_outDates[aircraft.tail].AddDays(-2) <= RightMostDate.Date)
                        {
                            shouldDrawTail = true;
                            _columnControllers[_columnControllers.Length - 1].SetRightHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                        lastColumn = _columnControllers.Length - 1;

                        // difference is the whole days from the arrival day to LeftMostDate. A
                        // value of 1 or 2 means the left cap falls just off screen, so the handle
                        // and extender that would follow the cap are drawn in columns 1 and 0.
                        var difference = (LeftMostDate.Date - _inDates[aircraft.tail].Date).Days;
                        //if difference == 1, initial in day was 1 day before left bar date  
                        if (difference == 1)
                        {
                            shouldDrawTail = true;
                            _columnControllers[1].SetLeftHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                            _columnControllers[0].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                        else if(difference == 2)
                        {
                            _columnControllers[0].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                    }

                    //Okay, out date is filled, check that out date is not before leftmost date
                    else if (_outDates[aircraft.tail] <= RightMostDate)
                    {
                        if( _outDates[aircraft.tail] < LeftMostDate)
                        {
                            return;
                        }

                        // Example: an out time 4.5 days after LeftMostDate gives Days = 4, so bars
                        // fill columns 0 to 2, column 2 also gets the right handle, column 3 the
                        // cap extender and column 4 the right cap.
                        var timeSpan = _outDates[aircraft.tail] - LeftMostDate;
                        var numberDaysToDraw = timeSpan.Days;
                        for (int i = 0; i <= numberDaysToDraw - 2; i++)
                        {
                            status = aircraft.status;
                            _columnControllers[i].DrawBarAtRow(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                        // Each end shape is drawn only when its column is not left of column 0, so
                        // a departure in the first two visible days shows a shorter end.
                        if(timeSpan.Days >= 0)
                        {
                            if(_outDates[aircraft.tail].Date <= RightMostDate.Date)
                            {
                                _columnControllers[timeSpan.Days].SetRightCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                            }
                        }
                        if(timeSpan.Days -1 >= 0)
                        {
                            _columnControllers[timeSpan.Days - 1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                        if(timeSpan.Days - 2 >= 0)
                        {
                            _columnControllers[timeSpan.Days - 2].SetRightHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                        }
                        column = 0;
                        lastColumn = column + numberDaysToDraw;
                     
                    }
                }
                else
                {
                    //If out date is before right most bar, there is an exit date still and we need to modify the columns for this
                    if (_inDates[aircraft.tail].Date >= LeftMostDate.Date)
                    {
                        if (_inDates[aircraft.tail].Date <= RightMostDate.Date)
                        {
                            // Arrival inside the window: shapes start at the arrival's column
                            // offset from LeftMostDate.
                            _barType = BARTYPE.INOUT;
                            //get the date out, subtract date in. this is how many columns to extend, starting at "(indate - leftmostdate index)"
                            if (_outDates[aircraft.tail] <= RightMostDate)
                            {
                                //take the different, find the start date etc
                                if (_inDates[aircraft.tail].Date == _outDates[aircraft.tail].Date)
                                {
                                    var diff = _outDates[aircraft.tail].Date - _inDates[aircraft.tail].Date;
                                    var numberOfDays = diff.Days;
                                    column = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    firstColumn = column;
                                    lastColumn = column + numberOfDays;
                                    _columnControllers[(_inDates[aircraft.tail].Date - LeftMostDate.Date).Days].DrawOneDayStay(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }
                                else if (_inDates[aircraft.tail].Date + TimeSpan.FromDays(1) == _outDates[aircraft.tail].Date)
                                {
                                    Debug.Log(string.Format("2 day stay, indate: {0}  Outdate: {1}", _inDates[aircraft.tail].Date.Day, _outDates[aircraft.tail].Date.Day));
                                    var diff = _outDates[aircraft.tail].Date - _inDates[aircraft.tail].Date;
                                    var numberOfDays = diff.Days;
                                    column = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    firstColumn = column;
                                    lastColumn = column + numberOfDays;
                                    var c = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    _columnControllers[c].SetLeftCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 1].SetRightCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }
                                else if (_inDates[aircraft.tail].Date + TimeSpan.FromDays(2)  == _outDates[aircraft.tail].Date)
                                {
                                    var diff = _outDates[aircraft.tail].Date - _inDates[aircraft.tail].Date;
                                    var numberOfDays = diff.Days ;
                                    column = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    firstColumn = column;
                                    lastColumn = column + numberOfDays;
                                    Debug.Log(string.Format("START COLUMN: {0} ", (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days));
                                    var c = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    _columnControllers[c].SetLeftCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c+1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c+ 2].SetRightCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }
                                else if (_inDates[aircraft.tail].Date + TimeSpan.FromDays(3) == _outDates[aircraft.tail].Date)
                                {
                                    var diff = _outDates[aircraft.tail].Date - _inDates[aircraft.tail].Date;
                                    var numberOfDays = diff.Days;
                                    column = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    firstColumn = column;
                                    lastColumn = column + numberOfDays;
                                    Debug.Log(string.Format("START COLUMN: {0} ", (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days));
                                    var c = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    _columnControllers[c].SetLeftCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 2].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 3].SetRightCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }
                                else if (_inDates[aircraft.tail].Date + TimeSpan.FromDays(4) == _outDates[aircraft.tail].Date)
                                {
                                    var diff = _outDates[aircraft.tail].Date - _inDates[aircraft.tail].Date;
                                    var numberOfDays = diff.Days;
                                    column = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    firstColumn = column;
                                    lastColumn = column + numberOfDays;
                                    var c = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    _columnControllers[c].SetLeftCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 2].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 3].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[c + 4].SetRightCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }
                                else
                                {
                                    // Example: an arrival on day 2 and a departure on day 9 after
                                    // LeftMostDate give inDateColumnIndex 2 and numberOfDays 7.
                                    // Column 2 gets the left cap, 3 an extender and 4 the left
                                    // handle; bars cover 5 to 9; then 7 gets the right handle, 8
                                    // an extender and 9 the right cap, and those later calls are
                                    // the last ones made on those columns.
                                    var inDateColumnIndex = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                    var numberOfDays = (_outDates[aircraft.tail].Date - _inDates[aircraft.tail].Date).Days;
                                    var daysfromplusone = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days + 1;
                                    column = inDateColumnIndex;
                                    firstColumn = column;

                                    _columnControllers[inDateColumnIndex].SetLeftCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[inDateColumnIndex + 1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[inDateColumnIndex + 2].SetLeftHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    // The bound works out so that i + 3 runs from
                                    // inDateColumnIndex + 3 to inDateColumnIndex + numberOfDays,
                                    // the departure column.
                                    for (int i = inDateColumnIndex; i < numberOfDays + daysfromplusone - 3; i++)
                                    {
                                        _columnControllers[i + 3].DrawBarAtRow(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    }
                                    _columnControllers[inDateColumnIndex + numberOfDays - 2].SetRightHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[inDateColumnIndex + numberOfDays - 1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    _columnControllers[inDateColumnIndex + numberOfDays].SetRightCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                    column = inDateColumnIndex;
                                    lastColumn = column + numberOfDays;
                                }
                            }

                            else
                            {
                                // Departure past the window: the left-end shapes go at the arrival
                                // column, each one checked against the last column index, and bars
                                // then fill to the right edge.
                                _barType = BARTYPE.IN;
                                if( _inDates[aircraft.tail].Date == LeftMostDate.Date)
                                {
                                    column = 0;
                                }
                                else
                                {
                                    column = (_inDates[aircraft.tail].Date - LeftMostDate.Date).Days;
                                }
                                firstColumn = column;
                                _columnControllers[column].SetLeftCap(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                if (column + 1 < _columnControllers.Length)
                                {
                                    _columnControllers[column + 1].DrawCapExtender(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }

                                if (column + 2 < _columnControllers.Length)
                                {
                                    _columnControllers[column + 2].SetLeftHandle(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }

                                for (int i = column + 3; i < _columnControllers.Length; i++)
                                {
                                    _columnControllers[i].DrawBarAtRow(row, UserProfile.currentUser.userPrefs.statusCategories[status].backgroundColor);
                                }
                                lastColumn = _columnControllers.Length - 1;
                            }
                        }
                    }
                }

                // barCenter is half the bar's length in columns, rounded down, and column +
                // barCenter is the label's column; for columns 2 to 9 it is 3, putting the label
                // at column 5.
                var barCenter = (lastColumn - column) / 2;
                var stayDays = 0;
                // stayDays uses full timestamps, so a MinValue arrival or a MaxValue departure
                // gives a long stay that shows its label.
                stayDays = (_outDates[aircraft.tail] - _inDates[aircraft.tail]).Days;
                // The pointer handler gets the tail even when the label text is left empty below.
                _tailTextFields[row].GetComponent<TailTextPointerEvents>().TailText = aircraft.tail;
                // Stays under 5 whole days get no visible label; the tooltip button is enabled for
                // them instead.
                if (stayDays < 5)
                {
                    shouldDrawTail = false;
                    _tailTextFields[row].GetComponent<TooltipButton>().enabled = true;
                }
                else
                {
                    shouldDrawTail = true;
                    _tailTextFields[row].GetComponent<TooltipButton>().enabled = false;
                }
                if (shouldDrawTail)
                {
                    SetTailText(column + barCenter, row, aircraft.tail, -_tailTextFields[row].rectTransform.rect.width / 2);
                }
                else
                {
                    // The empty label is widened by 25 on each side and moved 20 right.
                    // ResetTailTextFields restores the width and SetTailText resets x on the next
                    // redraw.
                    var tailRect = _tailTextFields[row].rectTransform;
                    SetTailText(column + barCenter, row, string.Empty,-_tailTextFields[row].rectTransform.rect.width / 2);

                    Debug.Log(string.Format("INCOLUM: {0} TAiLTEXTCOLUM: {1} ", column, barCenter));
                    tailRect.offsetMin = new Vector2(tailRect.offsetMin.x - 25, tailRect.offsetMin.y);
                    tailRect.offsetMax = new Vector2(tailRect.offsetMax.x + 25, tailRect.offsetMax.y);
                    tailRect.anchoredPosition = new Vector2(_tailTextFields[row].rectTransform.anchoredPosition.x + 20, _tailTextFields[row].rectTransform.anchoredPosition.y);
                }
                // row and count advance together, and only for aircraft that were drawn.
                row++;
                count++;
            }
               
        }
    }

    public void AdjustColumnDates()
    {
        // Stepping back a day and then forward ends on the same CurrentDate but, with a facility
        // selected, runs the full refresh twice.
        OnClickDateLeft();
        OnClickDateRight();
    }
  
    //attach Dates from top of ui to correct column rows
    private void SetColumnDates()
    {
        // LeftMostDate is cut to midnight, but RightMostDate keeps CurrentDate's time of day; this
        // matters where UpdateBars compares against it without .Date.
        LeftMostDate = CurrentDate.AddDays(-_columnDates.Length / 2).Date;
        RightMostDate = CurrentDate.AddDays(_columnDates.Length / 2);

        // With 15 cells, index 7 shows CurrentDate, indices 0 to 6 show 7 to 1 days earlier, and 8
        // to 14 show 1 to 7 days later.
        _columnDates[_columnDates.Length / 2].Initialize(CurrentDate);

        for (var i = _columnDates.Length / 2; i > 0; i--)
        {
            _columnDates[_columnDates.Length / 2 - i].Initialize(CurrentDate.AddDays(-i));
        }

        for (var i = 1; i < (_columnDates.Length / 2) +1; i++)
        {
            _columnDates[_columnDates.Length / 2 + i].Initialize(CurrentDate.AddDays(i));
        }

        _columnColor.SetColumnColor();

        // The hangar controller is resynced to the new day only while a facility is selected.
        if (_facilityController.CurrentUserFacility != null)
        {
            _facilityController.SelectedDate = CurrentDate;
            _facilityController.InitializeFacility();
            _facilityController.SelectPriorAircraft();
        }

        _currentDayText.text = CurrentDate.ToString("MMM dd yyyy");
        _leftHeader.text = CurrentDate.AddMonths(-1).Date.ToString("MMM yyyy");
        _rightHeader.text = CurrentDate.AddMonths(1).Date.ToString("MMM yyyy");

        // The resets come before UpdateBars so that shapes and labels from the previous draw are
        // cleared first.
        ResetTailTextFields();
        ResetColumns();
        UpdateBars();
    }

    public void OnClickToday()
    {
        CurrentDate = DateTime.Now;
        _facilityController.SelectedDate = CurrentDate;
        // With a facility selected, Initialize already ends in SetColumnDates. Without one it
        // returns early, and the call below still refreshes the header cells and texts.
        Initialize();
        SetColumnDates();
    }

    public void OnClickDateRight()
    {
        _forecasterActionsMenu.CloseMenu();
        _forecasterActionsMenu.gameObject.SetActive(false);
        CurrentDate = CurrentDate.AddDays(1);
        _facilityController.SelectedDate = CurrentDate;
        // These skip the cut to midnight, but Initialize recomputes both bounds through
        // SetColumnDates. Without a facility only the header texts change, and the day cells and
        // bars stay as they were.
        LeftMostDate = CurrentDate.AddDays(-_columnDates.Length / 2);
        RightMostDate = CurrentDate.AddDays(_columnDates.Length / 2);
        _currentDayText.text = CurrentDate.ToString("MMM dd yyyy");
        _leftHeader.text = CurrentDate.AddMonths(-1).ToString("MMM yyyy");
        _rightHeader.text = CurrentDate.AddMonths(1).ToString("MMM yyyy");
        if (_facilityController.CurrentUserFacility == null)
        {
            return;
        }
        Initialize();
        SetColumnDates();
    }

    public void OnClickDateLeft()
    {
        _forecasterActionsMenu.CloseMenu();
        _forecasterActionsMenu.gameObject.SetActive(false);
        CurrentDate = CurrentDate.AddDays(-1);
        _facilityController.SelectedDate = CurrentDate;
        LeftMostDate = CurrentDate.AddDays(-_columnDates.Length / 2);
        RightMostDate = CurrentDate.AddDays(_columnDates.Length / 2);
        _currentDayText.text = CurrentDate.ToString("MMM dd yyyy");
        _leftHeader.text = CurrentDate.AddMonths(-1).ToString("MMM yyyy");
        _rightHeader.text = CurrentDate.AddMonths(1).ToString("MMM yyyy");
        if (_facilityController.CurrentUserFacility == null)
        {
            return;
        }
        Initialize();
        SetColumnDates();
    }

    private UserEntitySnapshot GetDateOut(UserEntity plane)
    {
        // Only the first DEPARTED snapshot is checked: if it has no TimeOut the result is null,
        // even when a later one has a TimeOut.
        var userSnapshot = plane.snapshots.Find(x => x.actionType == (int)EUserAircraftActions.DEPARTED);
        if (userSnapshot != null)
        {
            if (userSnapshot.TimeOut != null)
            {
                return userSnapshot;
            }
        }
        return null;
    }

    public UserEntitySnapshot GetDateIn(UserEntity plane, uint facilityID)
    {
        // Returns the last ARRIVED snapshot for this facility in list order, or null when there is
        // none; Initialize then leaves the aircraft out.
        var userSnapshot = plane.m_Snapshots.FindLast(x => (x.actionType == (int)EUserAircraftActions.ARRIVED) && (x.FacilityID == facilityID));

        return userSnapshot;
    }

    //reset pill Graphics to new array of visual Graphic pills for tail aircraft in hangar
    public void ClearGant()
    {
        foreach (var column in _columnControllers)
        {
            // Every column is reset to a fixed 24 rows, however many aircraft the facility holds.
            column.ResetColumns(24);
        }
    }

    //reset the columns to the count of tails in hangar
    private void ResetColumns()
    {
        foreach (var column in _columnControllers)
        {
            column.ResetColumns(_aircraftCountInCurrentFacility);
        }
    }

    //hide the tail text of tails in hangar and set its field back to its width
    public void ResetTailTextFields()
    {
        // Only the first _aircraftCountInCurrentFacility labels are hidden and resized; UpdateBars
        // shows them again as it labels rows.
        for (int k = 0; k < _aircraftCountInCurrentFacility; k++)
        {
            _tailTextFields[k].gameObject.SetActive(false);
            _tailTextFields[k].rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, TAILTEXTFIELDWIDTH);
        }
    }

    //attach the tail text to the correct Gant row
    //also color the text to a readable contrast based on gant row hit and color
    private void SetTailText(int column, int row, string tail, float xOffset)
    {
        float xInit = 0;

        // The row's foreground width in this column is used as the width of one column.
        var rowWidth = _columnControllers[column]._columnImages[row]._foreground.GetComponent<RectTransform>().rect.width;
        _tailTextFields[row].gameObject.SetActive(true);
        // Example: column 5, a 40-unit foreground and an xOffset of -19 put the label at x = 181.
        xInit = (column * rowWidth) + xOffset;
     _tailTextFields[row].rectTransform.anchoredPosition = new Vector2(xInit, _tailTextFields[row].rectTransform.anchoredPosition.y);
        _tailTextFields[row].text = tail;
        ColorText(row, column);
    }

    private void ColorText(int row, int column)
    {
        // Reads the background of the cell under the label, which UpdateBars has already coloured
        // for this row.
        Color selectedColor = _columnControllers[column]._columnImages[row]._background.color;


        // Counting the perceptive luminance - human eye favors green color...
        float luminance = (0.299f * selectedColor.r + 0.587f * selectedColor.g + 0.114f * selectedColor.b);

        // Example: pure red gives 0.299 and white text; yellow gives 0.886 and black text.
        if (luminance > 0.5f)
        {
            _tailTextFields[row].color = Color.black;
        }
        else
        {
            _tailTextFields[row].color = Color.white;
        }
    }

    public void OnNewDatePicked()
    {
        CurrentDate = _dateTimePicker.SelectedDateTime;
        _facilityController.SelectedDate = CurrentDate;
        // Initialize redraws only while a facility is selected; otherwise the picked date is kept
        // in CurrentDate and used by the next redraw.
        Initialize();
        Debug.Log("DATE PICKED");
    }
}
