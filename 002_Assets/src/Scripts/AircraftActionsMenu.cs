/*
 * Drives the pop-up menu for an aircraft, obstacle or facility selected through
 * FacilityController. Each toggle opens or closes a sub-panel and records that in
 * _currentToggleState, which OnEnable reads to restore toggle visuals. The details toggle picks a
 * panel from the selected entity's runtime type and stores that choice in _detailPanelType.
 * TurnOffDetails later uses that choice to close the right panel. The flag
 * rightPanelExpandedPriorToViewingDetails decides whether closing details brings back the hangar
 * details panel or collapses the right panel. The lock button flips isLocked and hands the entity
 * to UpdateEntity, and a right click anywhere hides the menu.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;
using Data.Json;
using Data.User;

public class AircraftActionsMenu : MonoBehaviour
{
    //This script is responsible for instantiating/Showing the menu whenever a player
    //left clicks on an aircraft in the hangar.  It allows users to perform a variety of actions 
    //on the aircraft (see descriptions for details).
    [SerializeField] private Toggle _aircraftDetailsToggle;
    [SerializeField] private Toggle _setStatusToggle;
    [SerializeField] private Toggle _changeLayerToggle;
    [SerializeField] private Toggle _changeHangarToggle;
    [SerializeField] private Toggle _DeleteToggle;
    [SerializeField] private Button _lockButton;
    [SerializeField] private TMP_Text _lockButtonText;
    [SerializeField] private GameObject _expandMenuButton;
    [SerializeField] private GameObject _collapseMenuButton;
    [SerializeField] private GameObject _panelClosed;
    [SerializeField] private TMP_Text[] _statusTexts;
    [SerializeField] private Image[] _statusButtonImages;
    private bool _tempLock = false;
    [SerializeField] private GameObject _facilitiesRightPanelControls;
    /// <summary>
    /// Written by every open and close path below and read in OnEnable. It also holds whether the
    /// right panel was expanded before details were shown.
    /// </summary>
    [SerializeField] private CurrentToggleState _currentToggleState;
    [SerializeField] private FacilityController _facilityController;
    [SerializeField] private GameObject _hangarDetailsPanel;
    /// <summary>
    /// Fetched from AircraftDetailsPanel in Start and used for InitializePanel and the
    /// isActiveAndEnabled check. ClosePanel is called on the serialized
    /// _facilityAircraftDetailsPanel instead.
    /// </summary>
    private FacilityAircraftDetailsPanel _currentAircraftDetails;
    [SerializeField] private FacilityAircraftDetailsPanel _facilityAircraftDetailsPanel;
    private FacilityObstacleDetailsPanel _currentObstacleDetails;
    [SerializeField] private FacilityObstacleDetailsPanel _facilityObstacleDetailsPanel;
    /// <summary>
    /// Set by TurnOnDetails and read by TurnOffDetails. It starts as HANGAR, the enum's default,
    /// until details are first opened.
    /// </summary>
    private PanelType _detailPanelType;
    public GameObject AircraftDetailsPanel;
    public GameObject ObstaclesDetailsPanel;
    public GameObject SetStatusPanel;
    public GameObject ChangeLayerPanel;
    public GameObject ChangeHangarPanel;
    public Button OpenFacilityButton;
    [SerializeField] private ListBox _facilityList;
    [SerializeField] private TMP_Text _deleteToggleText;
    [SerializeField] private Button _saveHangarButton;
    [SerializeField] private Button _saveAircraftButton;
    public TMP_Text TailNumber;


    public enum PanelType
    {
        HANGAR,
        AIRCRAFT,
        OBSTACLE
    }

    // Start is called before the first frame update
    void Start()
    {
        // Setting isOn here, rather than SetIsOnWithoutNotify, fires onValueChanged for any toggle
        // that was on.
        _aircraftDetailsToggle.isOn = false;
        _setStatusToggle.isOn = false;
        _changeLayerToggle.isOn = false;
        _changeHangarToggle.isOn = false;
        _DeleteToggle.isOn = false;

        // These cached components are null until Start runs, and CloseMenu and TurnOnDetails
        // dereference them.
        _currentAircraftDetails = AircraftDetailsPanel.GetComponent<FacilityAircraftDetailsPanel>();
        _currentObstacleDetails = ObstaclesDetailsPanel.GetComponent<FacilityObstacleDetailsPanel>();
    }

    /// <summary>
    /// Only restores toggle visuals without notifying, and does not reopen any panel. The obstacle
    /// flag also turns on _aircraftDetailsToggle, because that one toggle serves both kinds of
    /// details.
    /// </summary>
    private void OnEnable()
    {
        if (_currentToggleState.AircraftDetailsPanelOpen == true)
        { 
            _aircraftDetailsToggle.SetIsOnWithoutNotify(true);
        }

        if (_currentToggleState.ObstaclesDetailsPanelOpen == true)
        {
            _aircraftDetailsToggle.SetIsOnWithoutNotify(true);
        }

        if (_currentToggleState.ChangeStatusPanelOpen == true)
        {
            _setStatusToggle.SetIsOnWithoutNotify(true);
        }

        if (_currentToggleState.ChangeLayerPanelOpen == true)
        {
            _changeLayerToggle.SetIsOnWithoutNotify(true);
        }

        if (_currentToggleState.ChangeHangarPanelOpen == true)
        {
            _changeHangarToggle.SetIsOnWithoutNotify(true);
        }
    }

    /// <summary>
    /// Clears toggle visuals and hides the three action panels but leaves _currentToggleState as it
    /// is, so on re-enable OnEnable turns back on the toggles whose flags are still set.
    /// </summary>
    private void OnDisable()
    {
        _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
        _setStatusToggle.SetIsOnWithoutNotify(false);
        _changeLayerToggle.SetIsOnWithoutNotify(false);
        _changeHangarToggle.SetIsOnWithoutNotify(false);
        _DeleteToggle.SetIsOnWithoutNotify(false);
        SetStatusPanel.SetActive(false);
        ChangeHangarPanel.SetActive(false);
        ChangeLayerPanel.SetActive(false);
    }

    //The text of the Delete toggle depends on what is selected:
    //a selected facility has the toggle read "Open Facility",
    //anything else has it read "Remove."

    public void SetRemoveToggleText()
    {
        // Reads the selected entity without a null check, so something must be selected.
        if (_facilityController.SelectedEntityView.userEntity is UserFacility)
        {
            _deleteToggleText.text = "Open Facility";
            return;
        }

        _deleteToggleText.text = "Remove";
    }

    //On exit,turn all toggles back off without notifying to reset their visual settings.
    //Also close all additional menus that are open, if necessary.
    public void ResetToggles()
    {
        _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
        _setStatusToggle.SetIsOnWithoutNotify(false);
        _changeLayerToggle.SetIsOnWithoutNotify(false);
        _changeHangarToggle.SetIsOnWithoutNotify(false);
        _DeleteToggle.SetIsOnWithoutNotify(false);
        SetStatusPanel.SetActive(false);
        ChangeHangarPanel.SetActive(false);
        ChangeLayerPanel.SetActive(false);
        _currentToggleState.AircraftDetailsPanelOpen = false;
        _currentToggleState.ChangeHangarPanelOpen = false;
        _currentToggleState.ChangeLayerPanelOpen = false;
        _currentToggleState.ChangeStatusPanelOpen = false;
    }

    public void OnClickDetailsToggle()
    {
                //We turned the details menu on by clicking the toggle
        if (_aircraftDetailsToggle.isOn)
        {
                        //if there is no aircraft, hangar, etc selected, turn the toggle off immediately
            if (_facilityController.SelectedEntityView == null)
            {
                // TurnOffDetails also puts the toggle back off without notifying. The save buttons
                // are then left showing the hangar one.
                TurnOffDetails();
                _saveAircraftButton.gameObject.SetActive(false);
                _saveHangarButton.gameObject.SetActive(true);
                // If the right panel had been expanded before, the collapse button is shown again
                // in place of expand.
                if (_currentToggleState.rightPanelExpandedPriorToViewingDetails)
                {
                    _collapseMenuButton.gameObject.SetActive(true);
                    _expandMenuButton.gameObject.SetActive(false);
                    _panelClosed.SetActive(false);

                }

            }

            //Or else, show the appropriate menu based on what's selected
            else
            {                
                TurnOnDetails();
            }
        }

        //We turned the details menu off by clicking the toggle
        else
        {
            TurnOffDetails();
        }
    }

        /// <summary>
        /// Hides whichever details panel is active but leaves the toggle and saved flags alone.
        /// Without an earlier expansion, it hides the open-facility button rather than showing the
        /// hangar panel.
        /// </summary>
        public void CloseMenu()
        {
        if (_currentObstacleDetails.isActiveAndEnabled)
        {
            _currentObstacleDetails.gameObject.SetActive(false);
        }

        if (_currentAircraftDetails.isActiveAndEnabled)
        {
            _currentAircraftDetails.gameObject.SetActive(false);
        }


        //If the hangar panel was expanded before viewing details, go back to it
        if (_currentToggleState.rightPanelExpandedPriorToViewingDetails)
        {
            _hangarDetailsPanel.SetActive(true);
        }
        else
        {
            OpenFacilityButton.gameObject.SetActive(false);
        }
    }


    //Turn detail panel off
    void TurnOffDetails()
    {
        //We have to use preference to determine where to turn on.
        //If user had hangar panel expanded when they showed details, go back to that
        if (_currentToggleState.rightPanelExpandedPriorToViewingDetails)
        {
            _hangarDetailsPanel.SetActive(true);
            _saveHangarButton.gameObject.SetActive(true);
            _saveAircraftButton.gameObject.SetActive(false);
            _panelClosed.SetActive(false);
            // This records the resulting state, which is checked again after the switch below.
            _currentToggleState.FacilityRightPanelExpanded = true;
        }
        else
        {
            _hangarDetailsPanel.SetActive(false);
            _saveHangarButton.gameObject.SetActive(true);
            _saveAircraftButton.gameObject.SetActive(false);
            _expandMenuButton.SetActive(true);
            _collapseMenuButton.SetActive(false);
            _panelClosed.SetActive(true);
            _currentToggleState.FacilityRightPanelExpanded = false;
        }

        //Turn off the specific panel they're viewing
        switch (_detailPanelType)
        {
            // Only the kind that was last opened is closed.
            case PanelType.AIRCRAFT:
                _facilityAircraftDetailsPanel.ClosePanel();
                _currentToggleState.AircraftDetailsPanelOpen = false;
                _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
                AircraftDetailsPanel.SetActive(false);
                break;
            case PanelType.OBSTACLE:
                _facilityObstacleDetailsPanel.ClosePanel();
                _currentToggleState.ObstaclesDetailsPanelOpen = false;
                _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
                ObstaclesDetailsPanel.SetActive(false);
                break;
            // For a facility, the hangar details are refreshed from the controller's current
            // facility rather than closed, since they live in the hangar panel itself.
            case PanelType.HANGAR:
                _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
                Debug.Log(_facilityController.CurrentUserFacility.nameA);
                _hangarDetailsPanel.GetComponent<HangarDetailsPanel>().RefreshDetails(_facilityController.CurrentUserFacility);
                break;
            default:
                break;
        }

        // In the collapsed case this applies the collapse again after the switch, so the panel
        // ends up closed whatever the switch did.
        if (!_currentToggleState.FacilityRightPanelExpanded)
        {
            _expandMenuButton.SetActive(true);
            _collapseMenuButton.SetActive(false);
            _panelClosed.SetActive(true);
            _hangarDetailsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Chooses the panel by the selected entity's runtime type. An entity of none of the three
    /// kinds changes nothing and leaves the toggle on.
    /// </summary>
    void TurnOnDetails()
    {
        if (_facilityController.SelectedEntityView.userEntity is UserAircraft)
        {

            AircraftDetailsPanel.SetActive(true);
            _currentAircraftDetails.InitializePanel(_facilityController.SelectedEntityView.userEntity as UserAircraft);
            _currentToggleState.AircraftDetailsPanelOpen = true;
            _currentToggleState.ObstaclesDetailsPanelOpen = false;
            _hangarDetailsPanel.SetActive(false);
            _detailPanelType = PanelType.AIRCRAFT;
            _currentToggleState.FacilityRightPanelExpanded = true;
            _expandMenuButton.SetActive(false);
            _collapseMenuButton.SetActive(true);
            _panelClosed.SetActive(false);
            // Only aircraft details swap the hangar save button for the aircraft one; obstacles
            // and facilities keep the hangar save button.
            _saveHangarButton.gameObject.SetActive(false);
            _saveAircraftButton.gameObject.SetActive(true);
        }

        else if (_facilityController.SelectedEntityView.userEntity is UserObstacle)
        {
            ObstaclesDetailsPanel.SetActive(true);
            _currentObstacleDetails.InitializePanel(_facilityController.SelectedEntityView);
            _currentToggleState.ObstaclesDetailsPanelOpen = true;
            _currentToggleState.AircraftDetailsPanelOpen = false;
            _hangarDetailsPanel.SetActive(false);
            _detailPanelType = PanelType.OBSTACLE;
            _currentToggleState.FacilityRightPanelExpanded = true;
            _expandMenuButton.SetActive(false);
            _collapseMenuButton.SetActive(true);
            _panelClosed.SetActive(false);
            _saveHangarButton.gameObject.SetActive(true);
            _saveAircraftButton.gameObject.SetActive(false);
        }

        else if (_facilityController.SelectedEntityView.userEntity is UserFacility)
        {
            // A facility shows its details in the hangar panel itself, so no separate details
            // panel or open flag is set.
            _hangarDetailsPanel.SetActive(true);
            _hangarDetailsPanel.GetComponent<HangarDetailsPanel>().RefreshDetails(_facilityController.SelectedEntityView.userEntity as UserFacility);
            _detailPanelType = PanelType.HANGAR;
            _currentToggleState.FacilityRightPanelExpanded = true;
            _expandMenuButton.SetActive(false);
            _collapseMenuButton.SetActive(true);
            _panelClosed.SetActive(false);
            _saveHangarButton.gameObject.SetActive(true);
            _saveAircraftButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pairs _statusTexts[i] with _statusButtonImages[i], so the image array must be at least as
    /// long as the text array.
    /// </summary>
    public void SetStatusTextColors()
    {
        for (int i = 0; i < _statusTexts.Length; i++)
        {
            Color textColor = ComputeTextColor(_statusButtonImages[i].color);
            _statusTexts[i].color = textColor;
        }
    }

    /// <summary>
    /// Same recoloring as SetStatusTextColors, one frame later. OnClickSetStatus starts this right
    /// after activating the status panel, so the colors are read a frame after that activation.
    /// </summary>
    private IEnumerator UpdateTextColorsNextFrame()
    {
        yield return null;
        for (int i = 0; i < _statusTexts.Length; i++)
        {
            Color textColor = ComputeTextColor(_statusButtonImages[i].color);
            _statusTexts[i].color = textColor;
        }
    }

    /// <summary>
    /// Facilities get no status panel: for them, as for an empty selection, the toggle is switched
    /// back off without notifying.
    /// </summary>
    public void OnClickSetStatus()
    {
        if (_setStatusToggle.isOn)
        {
            //There's nothing selected; we'll just turn it off
            if (_facilityController.SelectedEntityView == null || _facilityController.SelectedEntityView.userEntity is UserFacility)
            {
                _currentToggleState.ChangeStatusPanelOpen = false;
                _setStatusToggle.SetIsOnWithoutNotify(false);
                return;
            }

            //Fill in the status names and show the status panel
            for (int i = 0; i < _statusTexts.Length; i++)
            {
                // Names come from the logged-in user's preferences by index, so statusCategories
                // needs at least as many entries as _statusTexts.
                _statusTexts[i].text = UserProfile.currentUser.userPrefs.statusCategories[i].statusName;
            }
            SetStatusPanel.SetActive(true);
            _currentToggleState.ChangeStatusPanelOpen = true;
            StartCoroutine(UpdateTextColorsNextFrame());
        }

        //We turned the status menu off by clicking the toggle
        else
        {
            SetStatusPanel.SetActive(false);
            _currentToggleState.ChangeStatusPanelOpen = false;
            // Closing the status panel sets the selected entity's renderer to cyan, RGB (0, 1, 1).
            _facilityController.SelectedEntityView.m_EntityRenderer.color = new Color(0.0f, 1.0f, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Weights red, green and blue by 0.299, 0.587 and 0.114, then uses black above 0.5 and white
    /// otherwise. Pure yellow (1, 1, 0) gives 0.886, so black text; pure blue gives 0.114, so white
    /// text.
    /// </summary>
    private Color ComputeTextColor(Color backgroundColor)
    {
        Color color = backgroundColor;

        // Perceived luminance formula (common approximation used for color brightness)
        float luminance = 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
        Debug.Log("Luminance calculated");
        // Determine text color based on luminance value
        // If the luminance is above some threshold, use black text; otherwise, use white.
        if (luminance > 0.5f)
        {
            return Color.black;  // Dark text for light backgrounds
        }
        else
        {
            return Color.white;  // Light text for dark backgrounds
        }
    }

    /// <summary>
    /// Unlike status and hangar, the layer panel also opens for a selected facility. Only an empty
    /// selection switches the toggle back off.
    /// </summary>
    public void OnClickChangeLayer()
    {
        if (_changeLayerToggle.isOn)
        {
            //There's nothing selected; we'll just turn it off
            if (_facilityController.SelectedEntityView == null)
            {
                _currentToggleState.ChangeLayerPanelOpen = false;
                _changeLayerToggle.SetIsOnWithoutNotify(false);
                return;
            }

            //Show the change layer panel
            ChangeLayerPanel.SetActive(true);
            _currentToggleState.ChangeLayerPanelOpen = true;

        }

        //We turned the change layer menu off by clicking the toggle
        else
        {
            ChangeLayerPanel.SetActive(false);
            _currentToggleState.ChangeLayerPanelOpen = false;
        }
    }

    /// <summary>
    /// Like status, this is refused for facilities and for an empty selection, with the toggle put
    /// back off without notifying.
    /// </summary>
    public void OnClickChangeHangar()
    {
        if (_changeHangarToggle.isOn)
        {
            //There's nothing selected; we'll just turn it off
            if (_facilityController.SelectedEntityView == null || _facilityController.SelectedEntityView.userEntity is UserFacility)
            {
                _currentToggleState.ChangeHangarPanelOpen = false;
                _changeHangarToggle.SetIsOnWithoutNotify(false);
                return;
            }

            //Show the change hangar panel
            ChangeHangarPanel.SetActive(true);
            _currentToggleState.ChangeHangarPanelOpen = true;
        }

        //We turned the change hangar menu off by clicking the toggle
        else
        {
            ChangeHangarPanel.SetActive(false);
            _currentToggleState.ChangeHangarPanelOpen = false;
        }
    }

    /// <summary>
    /// The label names the action that is available: a locked entity shows Unlock in red, and an
    /// unlocked one shows Lock in green.
    /// </summary>
    public void InitializeLockButton()
    {
        if (_facilityController.SelectedEntityView.userEntity.isLocked)
        {
            _lockButtonText.text = "Unlock";
            _lockButtonText.color = Color.red;
        }
        else
        {
            _lockButtonText.text = "Lock";
            _lockButtonText.color = Color.green;
        }
    }


    /// <summary>
    /// isLocked is flipped first, so UpdateEntity receives the entity with its new lock state.
    /// </summary>
    public void OnClickLockButton()
    {
        UpdateLockButton();
        _facilityController.UpdateEntity(_facilityController.SelectedEntityView.userEntity);
    }

    /// <summary>
    /// Flag and label change together, and the label always ends up naming the opposite of the new
    /// isLocked.
    /// </summary>
    private void UpdateLockButton()
    {
        if (!_facilityController.SelectedEntityView.userEntity.isLocked)
        {
            _lockButtonText.text = "Unlock";
            _lockButtonText.color = Color.red;
            _facilityController.SelectedEntityView.userEntity.isLocked = true;
        }
        else
        {
            _lockButtonText.text = "Lock";
            _lockButtonText.color = Color.green;
            _facilityController.SelectedEntityView.userEntity.isLocked = false;
        }
    }



    // Update is called once per frame
    void Update()
    {
        //If we right click, just go back to the main menu
        if (Input.GetMouseButtonDown(1))
        {
            // Deactivating this object calls OnDisable at once, which clears the toggles and hides
            // the action panels. The rest of this block still runs: it hides the details panels,
            // clears their flags and then restores or collapses the right panel by the saved
            // preference.
            gameObject.SetActive(false);
            _currentToggleState.AircraftDetailsPanelOpen = false;
            _currentToggleState.ObstaclesDetailsPanelOpen = false;
            AircraftDetailsPanel.SetActive(false);
            ObstaclesDetailsPanel.SetActive(false);

            if (_currentToggleState.rightPanelExpandedPriorToViewingDetails)
            {
                _hangarDetailsPanel.SetActive(true);
                _panelClosed.SetActive(false);
            }
            else
            {
                _hangarDetailsPanel.SetActive(false);
                _panelClosed.SetActive(true);
                _collapseMenuButton.SetActive(false);
                _expandMenuButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Looks up the list item for the selected facility and opens it through FacilityController. It
    /// then shows that item as the only selected one without firing toggle events.
    /// </summary>
    public void OnClick_OpenFacility()
    {
        ListBoxItem[] items = _facilityList.GetItems();

        int indexOfSelectedFacility = -1;

        for (int i = 0; i < items.Length; i++)
        {
            // Every item's userData is read as a UserFacility, and the search stops at the first
            // id match.
            if ((items[i].userData as UserFacility).id == _facilityController.SelectedEntityView.userEntity.id)
            {
                indexOfSelectedFacility = i;
                break;
            }
        }

        _facilityController.OnSelect_Facility(items[indexOfSelectedFacility]);
        _facilityList.m_ToggleGroup.SetAllTogglesOff(false);
        items[indexOfSelectedFacility].GetComponent<Toggle>().SetIsOnWithoutNotify(true);
        OpenFacilityButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the menu 100 units above the selected entity. The Vector2 sum converts back with z set
    /// to 0.
    /// </summary>
    public void PositionMenu()
    {
        Vector2 entityPosition = _facilityController.SelectedEntityView.transform.position;
        transform.position = (entityPosition + new Vector2(0.0f, 100.0f));
    }
}
