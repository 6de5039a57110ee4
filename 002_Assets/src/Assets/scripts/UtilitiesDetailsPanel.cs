/*
 * Edits the facility currently selected in the utilities tab: its two names, its preferred rate
 * and its doors, which are spread over the facility's wall segments. A door is either the single
 * main door or one of up to seven extra doors. The panel shows the main door in one row and the
 * extra doors in a fixed pool of rows. InitializePanel rebuilds the rows from the model. Each
 * input handler parses text in the user's preferred unit, converts it to feet, writes it into the
 * matching door and redraws the preview. Extra-door rows hold no reference to their door, so each
 * one is found again by its last known width, offset and height.
 */
using Data.Json;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Data.Config;
using UnityEngine.UI;
using UserInterface.Generic;
using static Data.Json.UserFacility.Segment;
using Data.User;
using UserInterface;
using static UserInterface.Generic.ListBox;

/// <summary>
/// Every handler reads _currentFacility and the per-row arrays that InitializePanel sets up, so
/// InitializePanel has to run before any input event reaches this panel.
/// </summary>
public class UtilitiesDetailsPanel : MonoBehaviour
{
    /// <summary>
    /// Size of the extra-door row pool. The inspector arrays of rows, fields and dropdowns are
    /// indexed up to this count.
    /// </summary>
    private const int MAXEXTRADOORS = 7;
    /// <summary>
    /// Handlers take a door index where 0 means the main door and n means extra row n-1.
    /// </summary>
    private const int MAINDOORINDEX = 0;

    #region FACILITY UI VARIABLES
    [Header("InputFields")]
    [SerializeField] private TMP_InputField _inputNameA = default;
    [SerializeField] private TMP_InputField _inputNameB = default;
    [SerializeField] private TMP_InputField _inputPreferredRate = default;
    [SerializeField] private TMP_InputField _mainDoorWidth = default;
    [SerializeField] private TMP_InputField _mainDoorHeight = default;
    [SerializeField] private TMP_InputField _mainDoorOffset = default;
    [SerializeField] private TMP_InputField[] _extraDoorsWidth = default;
    [SerializeField] private TMP_InputField[] _extraDoorsHeight = default;
    [SerializeField] private TMP_InputField[] _extraDoorsOffset = default;

    [Space]
    [Header("Dropdowns")]
    [SerializeField] private TMP_Dropdown _mainDoorDropdown = default;
    [SerializeField] private TMP_Dropdown[] _extraDoorsDropdowns = default;

    [SerializeField] private GameObject _mainDoor = default;
    [SerializeField] private GameObject[] _extraDoors = default;
    [SerializeField] private GameObject _allDoors = default;
    [SerializeField] private Button _addDoorButton = default;
    [SerializeField] private ListBox _doorListBox = default;
    [SerializeField] private GameObject _doorInfoPrefab = default;

    #endregion

    #region CONTROLLERS AND SCRIPTS
    [SerializeField] private UserInterface.Tab.UtilitiesTabController _utilitiesController = default;
    #endregion

    [SerializeField] private Scrollbar _scrollBar = default;
    [SerializeField] private Button _saveButton = default;
    

    /// <summary>
    /// The same object as _utilitiesController.CurrentFacility, edited in place, so every change is
    /// visible to the controller's preview at once.
    /// </summary>
    UserFacility _currentFacility;
    LineRendererUI.Line[] _currentFacilityWalls;
    /// <summary>
    /// Total doors in the model, main door included, recounted by SetMainDoor and SetExtraDoors and
    /// used by SetScrollBar.
    /// </summary>
    int _doorCount = 0;
    /// <summary>
    /// Count of extra rows in use, which is also the index of the next free row for OnClickAddDoor.
    /// </summary>
    private int _extraDoorsIndex = 0;
    /// <summary>
    /// Segment each extra row pointed at when last synced. OnValueChanged_Wall reads it to find the
    /// door's source segment before its dropdown changed.
    /// </summary>
    private int[] _oldSegments;
    /// <summary>
    /// Last known offset, width and height of each extra row's door in feet. FindDoorIndexInSegment
    /// compares against these to locate the door in its segment.
    /// </summary>
    private float[] _previousOffsets;
    private float[] _previousWidths;
    private float[] _previousHeights;

    /// <summary>
    /// Reloads the whole panel from the controller's current facility. It also runs after adding or
    /// deleting a door, so rows are rebuilt from the model each time.
    /// </summary>
    public void InitializePanel()
    {
        // Fresh arrays discard every stored match value; SetExtraDoors then refills them for the
        // rows it shows.
        _previousOffsets = new float[_extraDoorsOffset.Length];
        _previousWidths = new float[_extraDoorsWidth.Length];
        _previousHeights = new float[_extraDoorsHeight.Length];

        foreach (var item in _extraDoors)
            item.SetActive(false);
        _extraDoorsIndex = 0;
        _scrollBar.value = 0;

        _currentFacility = _utilitiesController.CurrentFacility;
        
        _inputNameA.text = _currentFacility.nameA;
        _inputNameB.text = _currentFacility.nameB;
       
        _inputPreferredRate.text = _currentFacility.rate.ToString("F2");

        // One main door plus seven extras makes eight, so the button is disabled once the facility
        // has eight or more doors. For example, 3 doors leave it enabled.
        if(GetAllDoorsInCurrentFacility().Length < 8)
        {
            _addDoorButton.interactable = true;
        }
        else
        {
            _addDoorButton.interactable = false;
        }

        _utilitiesController.ShowPreview(_currentFacility);

        


        // Ramps have no door editing, so the door section is hidden and the door setup below is
        // skipped.
        if (_currentFacility.type == UserFacility.FacilityType.Ramp)
        {
            _addDoorButton.gameObject.SetActive(false);
            _allDoors.SetActive(false);
        }
        else
        {
            _addDoorButton.gameObject.SetActive(true);
            _allDoors.SetActive(true);

            // Options must exist before SetMainDoor and SetExtraDoors set dropdown values, because
            // a dropdown value is a segment index into those options.
            ConfigureDropDowns();
 
            SetMainDoor();
            SetExtraDoors();
            // Runs after SetExtraDoors so that each row's recorded segment matches the dropdown
            // value just set.
            AssignSegmentIds();
            SetScrollBar();


        }

        // Reapplies the save-button rule for the loaded name and writes the name field back to the
        // model.
        OnValueChanged_NameA();
    }

    /// <summary>
    /// Resets the visible inputs and hides every extra row. It does not release _currentFacility or
    /// the stored match arrays.
    /// </summary>
    public void ClearPanel()
    {
        foreach (var item in _extraDoors)
            item.SetActive(false);

        _extraDoorsIndex = 0;

        _scrollBar.value = 0;
        _inputNameA.text = string.Empty;
        _inputNameB.text = string.Empty;
        _inputPreferredRate.text = string.Empty;
        _mainDoorHeight.text = string.Empty;
        _mainDoorOffset.text = string.Empty;
        _mainDoorWidth.text = string.Empty;
    }

    /// <summary>
    /// Records every extra dropdown's current value, hidden rows included, as the segment its door
    /// starts from.
    /// </summary>
    private void AssignSegmentIds()
    {
        _oldSegments = new int[_extraDoorsDropdowns.Length];
        for (int i = 0; i < _extraDoorsDropdowns.Length; i++)
        {
            _oldSegments[i] = _extraDoorsDropdowns[i].value;
        }
    }

    /// <summary>
    /// Fills the main-door row from the model. The SetWithoutNotify calls keep the input handlers
    /// from firing and writing these values back while the row is being filled.
    /// </summary>
    private void SetMainDoor()
    {
        UserFacility.Segment.Door[] allDoorsInFacility = GetAllDoorsInCurrentFacility();

        _doorCount = allDoorsInFacility.Length;

        // Only the first door flagged as main is shown, even if more than one door carries the
        // flag.
        UserFacility.Segment.Door mainDoor = allDoorsInFacility.FirstOrDefault(x => x.isMainDoor == true);

        // Stored values are in feet. The text shows them converted to the user's preferred unit.
        if (mainDoor != null)
        {
            _mainDoorHeight.SetTextWithoutNotify(UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(mainDoor.height).ToString());
            _mainDoorOffset.SetTextWithoutNotify(UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(mainDoor.offset).ToString());
            _mainDoorWidth.SetTextWithoutNotify(UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(mainDoor.dimension).ToString());

            _mainDoorDropdown.SetValueWithoutNotify(FindMainDoorInSegments());

        }
        else
        {
            // With no main door the row is blank and points at segment 0. The first valid edit
            // then creates a main door there.
            _mainDoorHeight.SetTextWithoutNotify(string.Empty);
            _mainDoorOffset.SetTextWithoutNotify(string.Empty);
            _mainDoorWidth.SetTextWithoutNotify(string.Empty);
            _mainDoorDropdown.SetValueWithoutNotify(0);
        }
    }

    /// <summary>
    /// Returns the index of the segment holding the main door. If no door is flagged, it first
    /// flags door 0 of the first segment that has doors, which changes the model. With no doors at
    /// all it returns 0.
    /// </summary>
    private int FindMainDoorInSegments()
    {
        if (_currentFacility.segments.All(s => s.doors.All(d => !d.isMainDoor)))
        {
            UserFacility.Segment firstSegmentWithDoors = _currentFacility.segments.FirstOrDefault(s => s.doors.Count > 0);

            if (firstSegmentWithDoors != null)
            {
                firstSegmentWithDoors.doors[0].isMainDoor = true;
                return System.Array.IndexOf(_currentFacility.segments, firstSegmentWithDoors);
            }
        }

        for (int i = 0; i < _currentFacility.segments.Count(); i++)
        {
            for (int j = 0; j < _currentFacility.segments[i].doors.Count; j++)
            {
                if (_currentFacility.segments[i].doors[j].isMainDoor)
                {
                    return i;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Gives every dropdown one lettered option per wall segment, so option index equals segment
    /// index: 4 for shape A, 8 for B, 6 for C and D. Any other shape keeps the options it already
    /// has.
    /// </summary>
    private void ConfigureDropDowns()
    {
        var shape = _currentFacility.shape;
        switch (shape)
        {
            case FacilityShape.ShapeID.A:
                _mainDoorDropdown.options = new List<TMP_Dropdown.OptionData>()
                {
                    new TMP_Dropdown.OptionData("A"),
                    new TMP_Dropdown.OptionData("B"),
                    new TMP_Dropdown.OptionData("C"),
                    new TMP_Dropdown.OptionData("D"),
                };

                foreach (var item in _extraDoorsDropdowns)
                {
                    item.options = new List<TMP_Dropdown.OptionData>()
                    {
                    new TMP_Dropdown.OptionData("A"),
                    new TMP_Dropdown.OptionData("B"),
                    new TMP_Dropdown.OptionData("C"),
                    new TMP_Dropdown.OptionData("D"),
                    };
                }
                break;

            case FacilityShape.ShapeID.B:

                _mainDoorDropdown.options = new List<TMP_Dropdown.OptionData>()
                {
                    new TMP_Dropdown.OptionData("A"),
                    new TMP_Dropdown.OptionData("B"),
                    new TMP_Dropdown.OptionData("C"),
                    new TMP_Dropdown.OptionData("D"),
                    new TMP_Dropdown.OptionData("E"),
                    new TMP_Dropdown.OptionData("F"),
                    new TMP_Dropdown.OptionData("G"),
                    new TMP_Dropdown.OptionData("H"),
                };

                foreach (var item in _extraDoorsDropdowns)
                {
                    item.options = new List<TMP_Dropdown.OptionData>()
                    {
                    new TMP_Dropdown.OptionData("A"),
                    new TMP_Dropdown.OptionData("B"),
                    new TMP_Dropdown.OptionData("C"),
                    new TMP_Dropdown.OptionData("D"),
                    new TMP_Dropdown.OptionData("E"),
                    new TMP_Dropdown.OptionData("F"),
                    new TMP_Dropdown.OptionData("G"),
                    new TMP_Dropdown.OptionData("H"),
                    };
                }
                break;

            case FacilityShape.ShapeID.C:
            case FacilityShape.ShapeID.D:
                _mainDoorDropdown.options = new List<TMP_Dropdown.OptionData>()
                {
                    new TMP_Dropdown.OptionData("A"),
                    new TMP_Dropdown.OptionData("B"),
                    new TMP_Dropdown.OptionData("C"),
                    new TMP_Dropdown.OptionData("D"),
                    new TMP_Dropdown.OptionData("E"),
                    new TMP_Dropdown.OptionData("F"),
                };

                foreach (var item in _extraDoorsDropdowns)
                {
                    item.options = new List<TMP_Dropdown.OptionData>()
                    {
                        new TMP_Dropdown.OptionData("A"),
                        new TMP_Dropdown.OptionData("B"),
                        new TMP_Dropdown.OptionData("C"),
                        new TMP_Dropdown.OptionData("D"),
                        new TMP_Dropdown.OptionData("E"),
                        new TMP_Dropdown.OptionData("F"),
                    };
                }
                break;
        }
    }

    /// <summary>
    /// Walks segments in order and fills one row per non-main door, so row order follows segment
    /// order and then door order within a segment.
    /// </summary>
    private void SetExtraDoors()
    {
        _extraDoorsIndex = 0;
        int extraDoorCounter = 0;
        for (int iSegment = 0; iSegment < _currentFacility.segments.Count(); iSegment++)
        {
            for (int iDoor = 0; iDoor < _currentFacility.segments[iSegment].doors.Count; iDoor++)
            {
                if (!_currentFacility.segments[iSegment].doors[iDoor].isMainDoor)
                {
                    // Once seven rows are filled, break leaves only the inner loop. The counter
                    // stays at seven, so the doors of later segments are skipped as well.
                    if (extraDoorCounter >= MAXEXTRADOORS)
                        break;

                    _extraDoors[extraDoorCounter].SetActive(true);
                    _extraDoorsHeight[extraDoorCounter].SetTextWithoutNotify(UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(_currentFacility.segments[iSegment].doors[iDoor].height).ToString());
                    // The match arrays hold raw feet values, not the converted text, because they
                    // are compared directly against door fields.
                    _previousHeights[extraDoorCounter] = _currentFacility.segments[iSegment].doors[iDoor].height;
                    _extraDoorsOffset[extraDoorCounter].SetTextWithoutNotify(UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(_currentFacility.segments[iSegment].doors[iDoor].offset).ToString());
                    _previousOffsets[extraDoorCounter] = _currentFacility.segments[iSegment].doors[iDoor].offset;
                    _extraDoorsWidth[extraDoorCounter].SetTextWithoutNotify(UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(_currentFacility.segments[iSegment].doors[iDoor].dimension).ToString());
                    _previousWidths[extraDoorCounter] = _currentFacility.segments[iSegment].doors[iDoor].dimension;
                    _extraDoorsDropdowns[extraDoorCounter].SetValueWithoutNotify(iSegment);
                    extraDoorCounter++;
                    _extraDoorsIndex++;
                }
            }
        }


        _doorCount = GetAllDoorsInCurrentFacility().Length;
        // Enables the button for 1 to 6 total doors. It never disables it here.
        if (_doorCount + 1 <= MAXEXTRADOORS && _doorCount !=0)
        {
            _addDoorButton.interactable = true;
        }
    }

    /// <summary>
    /// Appends a zero-sized extra door to segment 0 and then rebuilds the panel.
    /// </summary>
    public void OnClickAddDoor()
    {
        // A facility with id 0 is accepted only while the controller is creating a new facility.
        if (_currentFacility == null || _currentFacility.id == 0)
        {
            if(!_utilitiesController.IsCreatingNewFacility)
            {
                return;
            }
        }

        // The limit is checked against extra doors in the model, not against rows shown.
        if (GetExtraDoorsInCurrentFacility().Length < MAXEXTRADOORS)
        {
            _extraDoors[_extraDoorsIndex].SetActive(true);
            _extraDoorsHeight[_extraDoorsIndex].SetTextWithoutNotify(string.Empty);
            _extraDoorsOffset[_extraDoorsIndex].SetTextWithoutNotify(string.Empty);
            _extraDoorsWidth[_extraDoorsIndex].SetTextWithoutNotify(string.Empty);

            _extraDoorsDropdowns[_extraDoorsIndex].SetValueWithoutNotify(0);
            // The new row starts on segment 0, matching the segment the door is added to below.
            _oldSegments[_extraDoorsIndex] = 0;

            SetScrollBar();
            _extraDoorsIndex++;
            UserFacility.Segment.Door door = new UserFacility.Segment.Door();
            door.dimension = 0;
            door.offset = 0;
            door.height = 0;
            door.isMainDoor = false;
           
            var segments = _currentFacility.segments.Length;

            // The door has all three values at 0. Because the match values for its row are zeroed
            // below, a later lookup on 0, 0, 0 finds it.
            _currentFacility.segments[0].doors.Add(door);
             Debug.Log($"Doors in facility: {GetExtraDoorsInCurrentFacility().Length}");

            _previousHeights[_extraDoorsIndex - 1] = 0;
            _previousOffsets[_extraDoorsIndex - 1] = 0;
            _previousWidths[_extraDoorsIndex - 1] = 0;
        }
        else
        {
            _addDoorButton.interactable = false;
        }

        // Seven rows in use means the pool is full.
        if (_extraDoorsIndex >= MAXEXTRADOORS)
        {
            _addDoorButton.interactable = false;
        }

        Debug.Log($"Extra door count {GetExtraDoorsInCurrentFacility().Length}");
        // Rebuilds the rows from the model, so the new door's row position follows its place in
        // segment 0 rather than the row activated above.
        InitializePanel();
    }

    /// <summary>
    /// Scrolls to show the rows. With seven rows it goes to 0. With 5 or 6 rows it uses 1 - 0.14 ×
    /// total doors; for example, 6 doors give 0.16. Otherwise it goes to 1.
    /// </summary>
    public void SetScrollBar()
    {
        if (_extraDoorsIndex == MAXEXTRADOORS)
        {
            _scrollBar.value = 0;
        }
        else if (_extraDoorsIndex > 4)
        {
            _scrollBar.value = 1.0f - 0.14f * _doorCount;
        }
        else
        {
            _scrollBar.value = 1;
        }
    }

    struct DoorLocation
    {
        public int segment;
        public int index;
    }

    /// <summary>
    /// Width handler. It parses the row's width field. On failure nothing changes. On success it
    /// stores the width in feet on the matching door and redraws.
    /// </summary>
    public void OnValueChanged_DoorDimenion(int doorIndex)
    {
        int segment;
        int index;
        bool isMainDoor = false;

        bool success = false;

        var extraDoorsInCurrentFacility = GetExtraDoorsInCurrentFacility();


        if (doorIndex == MAINDOORINDEX)
        {
            // The main row's segment is read from the first dropdown found under the main-door
            // object.
            segment = _mainDoor.GetComponentInChildren<TMP_Dropdown>().value;
            isMainDoor = true;
        }
        else
        {
            segment = _extraDoors[doorIndex - 1].GetComponentInChildren<TMP_Dropdown>().value;
            isMainDoor = false;
        }

        float dimen;
        if (isMainDoor)
        {
            success = float.TryParse(_mainDoorWidth.text, out dimen);
        }
        else
        {
            success = float.TryParse(_extraDoorsWidth[doorIndex - 1].text, out dimen);
        }


        if (success)
        {
            dimen = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(dimen);


            if (doorIndex == MAINDOORINDEX)
            {
                int doorIndexInSeg = 0;

                // If the facility has no main door yet, a new one is created in the selected
                // segment with only its width set. Height and offset keep the Door defaults.
                if (!GetAllDoorsInCurrentFacility().Any(d => d.isMainDoor))
                {
                    Door newDoor = new Door();
                    newDoor.isMainDoor = true;
                    newDoor.dimension = dimen;
                    _currentFacility.segments[segment].doors.Add(newDoor);
                    _addDoorButton.interactable = true;
                }
                else
                {
                    // Finds the main door in the selected segment. doorIndexInSeg stays 0 if none
                    // is flagged there.
                    for (int i = 0; i < _currentFacility.segments[segment].doors.Count; i++)
                    {
                        if (_currentFacility.segments[segment].doors[i].isMainDoor)
                        {
                            doorIndexInSeg = i;
                            break;
                        }
                    }

                    _currentFacility.segments[segment].doors[doorIndexInSeg].dimension = dimen;
                }

            }
            else
            {
                // Extra doors are located by their row's stored previous values. Those values are
                // then updated, so the next edit on this row still finds the door.
                index = FindDoorIndexInSegment(segment, doorIndex - 1);
                if (index == -1)
                    return;
                _currentFacility.segments[segment].doors[index].dimension = dimen;
                _previousWidths[doorIndex - 1] = dimen;
            }

            _utilitiesController.ShowPreview(_currentFacility);
        }



    }

    /// <summary>
    /// Offset handler, with the same flow as the width handler: parse, convert to feet, create or
    /// update the main door, or update the matching extra door and its stored offset.
    /// </summary>
    public void OnValueChanged_DoorOffset(int doorIndex)
    {
        int index;
        int doorIndexInSeg = 0;
        int segment;
        float offset;
        bool isMainDoor = false;
        bool success = false;

        if (doorIndex == MAINDOORINDEX)
        {
            segment = _mainDoorDropdown.value;
            isMainDoor = true;
        }
        else
        {
            segment = _extraDoorsDropdowns[doorIndex - 1].value;
            isMainDoor = false;
        }

        if (isMainDoor)
        {
            success = float.TryParse(_mainDoorOffset.text, out offset);
        }
        else
        {
            success = float.TryParse(_extraDoorsOffset[doorIndex - 1].text, out offset);
        }

        if (success)
        {
            offset = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(offset);
            if (doorIndex == MAINDOORINDEX)
            {
                if (!GetAllDoorsInCurrentFacility().Any(d => d.isMainDoor))
                {
                    Door newDoor = new Door();
                    newDoor.isMainDoor = true;
                    newDoor.offset = offset;
                    _currentFacility.segments[segment].doors.Add(newDoor);
                    _addDoorButton.interactable = true;
                }
                else
                {
                    for (int i = 0; i < _currentFacility.segments[segment].doors.Count; i++)
                    {
                        if (_currentFacility.segments[segment].doors[i].isMainDoor)
                        {
                            doorIndexInSeg = i;
                            break;
                        }
                    }

                    _currentFacility.segments[segment].doors[doorIndexInSeg].offset = offset;
                }
            }
            else
            {
                index = FindDoorIndexInSegment(segment, doorIndex - 1);
                if (index == -1)
                    return;

                _currentFacility.segments[segment].doors[index].offset = offset;
                _previousOffsets[doorIndex - 1] = offset;
            }

            _utilitiesController.ShowPreview(_currentFacility);
        }
    }

    /// <summary>
    /// Returns the index of the first non-main door in the segment whose width, offset and height
    /// exactly equal the row's stored previous values, or -1. With two identical doors it always
    /// returns the first one.
    /// </summary>
    private int FindDoorIndexInSegment(int segment, int doorIndex)
    {
        Debug.Log($"CHecking segment {segment}");
        for (int i = 0; i < _currentFacility.segments[segment].doors.Count; i++)
        {
            if (_currentFacility.segments[segment].doors[i].isMainDoor)
            {
                continue;
            }

            if (_currentFacility.segments[segment].doors[i].dimension == _previousWidths[doorIndex] &&
                        _currentFacility.segments[segment].doors[i].offset == _previousOffsets[doorIndex] &&
                        _currentFacility.segments[segment].doors[i].height == _previousHeights[doorIndex])
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Height handler, with the same flow as the width and offset handlers. Its stored height keeps
    /// the row matchable.
    /// </summary>
    public void OnValueChanged_DoorHeight(int doorIndex)
    {
        int segment;
        bool isMainDoor = false;
        bool success = false;
        if (doorIndex == MAINDOORINDEX)
        {
            segment = _mainDoor.GetComponentInChildren<TMP_Dropdown>().value;
            isMainDoor = true;
        }
        else
        {
            segment = _extraDoors[doorIndex - 1].GetComponentInChildren<TMP_Dropdown>().value;
            isMainDoor = false;
        }

        float height;
        if (isMainDoor)
        {
            success = float.TryParse(_mainDoorHeight.text, out height);
        }
        else
        {
            success = float.TryParse(_extraDoorsHeight[doorIndex - 1].text, out height);
        }

        if (success)
        {
            height = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(height);
            int doorIndexInSeg = 0;
            int index;
            if (doorIndex == MAINDOORINDEX)
            {
                if (!GetAllDoorsInCurrentFacility().Any(d => d.isMainDoor))
                {
                    Door newDoor = new Door();
                    newDoor.isMainDoor = true;
                    newDoor.height = height;
                    _currentFacility.segments[segment].doors.Add(newDoor);
                    _addDoorButton.interactable = true;
                }
                else
                {
                    for (int i = 0; i < _currentFacility.segments[segment].doors.Count; i++)
                    {
                        if (_currentFacility.segments[segment].doors[i].isMainDoor)
                        {
                            doorIndexInSeg = i;
                            break;
                        }
                    }

                    _currentFacility.segments[segment].doors[doorIndexInSeg].height = height;
                }
            }
            else
            {
                index = FindDoorIndexInSegment(segment, doorIndex - 1);
                if (index == -1)
                    return;

                _currentFacility.segments[segment].doors[index].height = height;
                _previousHeights[doorIndex - 1] = height;
            }

            _utilitiesController.ShowPreview(_currentFacility);
        }


    }

    /// <summary>
    /// Moves a door to the segment now chosen in its row's dropdown. A copy with id 0 is added to
    /// the target segment and the original is removed from the source.
    /// </summary>
    public void OnValueChanged_Wall(int doorIndex)
    {
        int segment;
        bool isMainDoor = false;
        if (doorIndex == MAINDOORINDEX)
        {
            segment = _mainDoorDropdown.value;
            isMainDoor = true;
        }
        else
        {
            segment = _extraDoorsDropdowns[doorIndex - 1].value;
            isMainDoor = false;
        }

        if (isMainDoor)
        {
            // The main door's source segment comes from the model, not from the dropdown.
            int segmentOrigin = FindMainDoorInSegments();

            for (int i = 0; i < _currentFacility.segments[segmentOrigin].doors.Count; i++)
            {
                if (_currentFacility.segments[segmentOrigin].doors[i].isMainDoor)
                {
                    Door door = new Door(_currentFacility.segments[segmentOrigin].doors[i]);
                    door.id = 0;
                    _currentFacility.segments[segment].doors.Add(door);
                    _currentFacility.segments[segmentOrigin].doors.RemoveAt(i);
                }
            }
        }
        else
        {
            // The row's dropdown already shows the new segment, so the source comes from the value
            // recorded at the last sync.
            int oldSegment = _oldSegments[doorIndex - 1];

            // This lookup takes the row number as given and subtracts 1 inside.
            int oldIndex = FindDoorIndexSegment(oldSegment, doorIndex);

            if (oldIndex == -1)
                return;

            Door door = new Door(_currentFacility.segments[oldSegment].doors[oldIndex]);
            door.id = 0;
            _currentFacility.segments[segment].doors.Add(door);
            _currentFacility.segments[oldSegment].doors.Remove(_currentFacility.segments[oldSegment].doors[oldIndex]);
            // Records the new segment so that a later move of this row starts from the right
            // place.
            _oldSegments[doorIndex - 1] = segment;
        }


        _utilitiesController.ShowPreview(_currentFacility);
    }

    /// <summary>
    /// Finds a non-main door in the segment by the values currently typed in row doorIndex-1,
    /// converted to feet. A field that fails to parse counts as 0.
    /// </summary>
    private int FindDoorIndexSegment(int segment, int doorIndex)
    {
        var width = 0f;
        var offset = 0f;
        var height = 0f;
        Debug.Log($"Facility Door Count: {GetExtraDoorsInCurrentFacility().Length}");
        if (float.TryParse(_extraDoorsWidth[doorIndex - 1].text, out float dimen))
        {
            width = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(dimen);
        }

        if (float.TryParse(_extraDoorsOffset[doorIndex - 1].text, out float offs))
        {
            offset = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(offs);
        }

        if (float.TryParse(_extraDoorsHeight[doorIndex - 1].text, out float heigh))
        {
            height = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(heigh);
        }
        var extraDoorsInCurrentFacility = GetExtraDoorsInCurrentFacility();
        for (int i = 0; i < _currentFacility.segments[segment].doors.Count; i++)
        {
            var door = _currentFacility.segments[segment].doors[i];
            if (door.dimension == width && door.height == height && door.offset == offset && !door.isMainDoor)
            {
                return i;
            }
        }
        // A row whose fields all read 0, such as a freshly added door with empty text, falls back
        // to matching on the stored previous values.
        if (width ==0 && offset ==0 && height==0)
        {
            return FindDoorIndexInSegment(segment, doorIndex - 1);
        }
        Debug.Log("Door not found");
        return -1;
    }

    /// <summary>
    /// Collects the non-main doors of every segment, in segment and door order.
    /// </summary>
    private UserFacility.Segment.Door[] GetExtraDoorsInCurrentFacility()
    {
        List<UserFacility.Segment.Door> extraDoors = new List<UserFacility.Segment.Door>();
        for (int i = 0; i < _currentFacility.segments.Length; i++)
        {
            for (int j = 0; j < _currentFacility.segments[i].doors.Count; j++)
            {
                if (!_currentFacility.segments[i].doors[j].isMainDoor)
                {
                    extraDoors.Add(_currentFacility.segments[i].doors[j]);
                }
            }
        }
        return extraDoors.ToArray();
    }

    /// <summary>
    /// Collects every door of every segment, main door included.
    /// </summary>
    private UserFacility.Segment.Door[] GetAllDoorsInCurrentFacility()
    {
        var doors = new List<Door>();
        foreach (var seg in _currentFacility.segments)
        {
            doors.AddRange(seg.doors);
        }
        return doors.ToArray();
    }

    /// <summary>
    /// Removes extra row doorIndex-1's door from the segment its dropdown shows, found by the
    /// stored previous values. If no door matches, the model is unchanged, but the panel is still
    /// rebuilt.
    /// </summary>
    public void DeleteDoor(int doorIndex)
    {
        int segment = _extraDoorsDropdowns[doorIndex - 1].value;
        Debug.Log($"Deleting from segment {segment}");
        int index = FindDoorIndexInSegment(segment, doorIndex - 1);
        Debug.Log($"Removing door at Segment {segment} Offset {index}");
        if (index != -1)
            _currentFacility.segments[segment].doors.RemoveAt(index);

        // Zeroes the row's match values so the row no longer matches any remaining door.
        _previousHeights[doorIndex - 1] = 0;
        _previousOffsets[doorIndex - 1] = 0;
        _previousWidths[doorIndex - 1] = 0;

        _utilitiesController.ShowPreview(_currentFacility);
        InitializePanel();
        Debug.Log($"Extra Door Count: {GetExtraDoorsInCurrentFacility().Length}");
    }

    /// <summary>
    /// The save button is enabled only while the first name is non-empty. Any text, including
    /// whitespace, enables it.
    /// </summary>
    public void OnValueChanged_NameA()
    {
        if (_currentFacility==null)
        {
            return;
        }

        if (_inputNameA.text == string.Empty)
        {
            _saveButton.interactable = false;
        }
        else
        {
            _saveButton.interactable = true;
        }

        if(_currentFacility!=null)
        {
            _currentFacility.nameA = _inputNameA.text;
        }
        
    }

    public void OnValueChanged_NameB()
    {
        if (_currentFacility == null)
        {
            return;
        }
        _currentFacility.nameB = _inputNameB.text;
    }

    /// <summary>
    /// The rate changes only when the text parses, so partial or invalid input keeps the previous
    /// rate.
    /// </summary>
    public void OnValueChanged_PreferredRate()
    {
        if (float.TryParse(_inputPreferredRate.text, out float idealRate))
        {
            _currentFacility.rate = idealRate;
        }
    }

    public void ListDoors()
    {
        for (int i = 0; i < _utilitiesController.CurrentFacility.segments.Length; i++)
        {
            for (int j = 0; j < _utilitiesController.CurrentFacility.segments[i].doors.Count; j++)
            {
                
            }
        }
    }

}
