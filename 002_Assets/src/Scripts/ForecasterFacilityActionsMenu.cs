/*
 * Drives the context menu for the entity selected in the forecaster hangar view and opens or
 * closes its side panels for details, status, layer and hangar changes. Each toggle handler checks
 * the facility controller's selected entity, shows or hides the matching panel and records which
 * panels are open in a CurrentToggleState. OnEnable reads that record to re-mark the toggles when
 * the menu reappears. TurnOnDetails and TurnOffDetails switch the right-hand area between aircraft
 * details and hangar details, using the remembered expanded state and _detailPanelType. The menu
 * hides itself on a right click or when expand or collapse is pressed.
 */
using System.Collections.Generic;
using Data.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Facility;
using UserInterface.Generic;

public class ForecasterFacilityActionsMenu : MonoBehaviour
{
    [SerializeField] public Toggle _aircraftDetailsToggle;
    [SerializeField] private Toggle _setStatusToggle;
    [SerializeField] private Toggle _changeLayerToggle;
    [SerializeField] private Toggle _changeHangarToggle;
    [SerializeField] private Toggle _DeleteToggle;
    [SerializeField] private Button _lockButton;
    [SerializeField] private TMP_Text _lockButtonText;
    [SerializeField] private GameObject _expandMenuButton;
    [SerializeField] private GameObject _collapseMenuButton;
    [SerializeField] private GameObject _panelClosed;
    bool _tempLock = false;

    /// <summary>
    /// Panel-open flags that outlive this object being disabled. OnDisable leaves them set, while
    /// ResetToggles clears them.
    /// </summary>
    [SerializeField] private CurrentToggleState _currentToggleState;
    [SerializeField] private ForecasterHangarController _facilityController;
    [SerializeField] GameObject _hangarDetailsPanel;
    [SerializeField] FacilityAircraftDetailsPanel _facilityAircraftDetailsPanel;
    [SerializeField] FacilityObstacleDetailsPanel _facilityObstacleDetailsPanel;


    [SerializeField] public GameObject AircraftDetailsPanel;
    [SerializeField] public GameObject ObstaclesDetailsPanel;
    [SerializeField] public GameObject SetStatusPanel;
    [SerializeField] public GameObject ChangeLayerPanel;
    [SerializeField] public GameObject ChangeHangarPanel;
    [SerializeField] public Button OpenFacilityButton;
    [SerializeField] private ListBox _facilityList;

    [SerializeField] TMP_Text _deleteToggleText;


    [SerializeField] GameObject _detailsPanels;
    [SerializeField] FacilityAircraftDetailsPanel _currentAircraftDetails;
    /// <summary>
    /// A second Inspector reference of the same type. TurnOnDetails and the expand and collapse
    /// handlers read and write the expanded flags through this field, while most other code uses
    /// _currentToggleState.
    /// </summary>
    [SerializeField] CurrentToggleState _toggleState;
    [SerializeField] ForecasterFacilityScaler _facilityScalar;
    [SerializeField] FacilityRenderer _facilityRenderer;
    [SerializeField] Button _saveAircraftDetailsButton;
    [SerializeField] Button _saveHangarDetailsButton;
    /// <summary>
    /// Records which panel TurnOffDetails must close. It starts as HANGAR, the first enum value,
    /// and TurnOffDetails sets it back to HANGAR.
    /// </summary>
    PanelType _detailPanelType;
    public TMP_Text TailNumber;

    /// <summary>
    /// Start runs after the first OnEnable, so any toggles OnEnable marked are switched off again
    /// the first time. Unlike SetIsOnWithoutNotify, assigning isOn notifies listeners when the
    /// value changes.
    /// </summary>
    void Start()
    {
        _aircraftDetailsToggle.isOn = false;
        _setStatusToggle.isOn = false;
        _changeLayerToggle.isOn = false;
        _changeHangarToggle.isOn = false;
        _DeleteToggle.isOn = false;

    }

    /// <summary>
    /// Only the toggle visuals are restored here. No handlers run, and the panels stay as they
    /// were.
    /// </summary>
    private void OnEnable()
    {
        if (_currentToggleState.AircraftDetailsPanelOpen)
        {
            _aircraftDetailsToggle.SetIsOnWithoutNotify(true);
        }
        if (_currentToggleState.ObstaclesDetailsPanelOpen)
        {
            _aircraftDetailsToggle.SetIsOnWithoutNotify(true);
        }
        if (_currentToggleState.ChangeStatusPanelOpen)
        {
            _setStatusToggle.SetIsOnWithoutNotify(true);
        }
        if (_currentToggleState.ChangeLayerPanelOpen)
        {
            _changeLayerToggle.SetIsOnWithoutNotify(true);
        }
        if (_currentToggleState.ChangeHangarPanelOpen)
        {
            _changeHangarToggle.SetIsOnWithoutNotify(true);
        }
    }

    /// <summary>
    /// Update and the expand and collapse handlers all deactivate this object, so each of them
    /// passes through here. The state flags are kept, which lets OnEnable restore the marks later.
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

    public void SetRemoveToggleText()
    {
        if (_facilityController.SelectedEntityView.userEntity is UserFacility)
        {
            _deleteToggleText.text = "Open Facility";
        }
        else
        {
            _deleteToggleText.text = "Remove";
        }
    }

    /// <summary>
    /// Does what OnDisable does and also clears four of the state flags, so OnEnable will not
    /// re-mark those toggles.
    /// </summary>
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
        _currentToggleState.ChangeLayerPanelOpen= false;
        _currentToggleState.ChangeStatusPanelOpen= false;

        
    }


    /// <summary>
    /// Switching the toggle on with nothing selected is undone at once and the hangar details are
    /// shown instead. With a selection, TurnOnDetails decides which details to show. Switching it
    /// off hides the aircraft details and passes control to TurnOffDetails.
    /// </summary>
    public void OnClickDetailsToggle()
    {
        if (_aircraftDetailsToggle.isOn)
        {
            //check to see if entity is selected
            if (_facilityController.SelectedEntityView == null)
            {
                //if no entity is slected shut off toggle and turn on hangar details if open panel == true
                TurnOffDetails();
                _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
                
                if (_currentToggleState.ForecasterRightPanelExpanded)
                {
                    _collapseMenuButton.gameObject.SetActive(true);
                    _expandMenuButton.gameObject.SetActive(false);
                    _panelClosed.SetActive(false);
                }
                _currentAircraftDetails.gameObject.SetActive(false);
                Debug.Log("Turning on hangar details");
                _hangarDetailsPanel.gameObject.SetActive(true);
            }
            else
            {
                //turn on aircraft details panel and turn off hangar panel
                AircraftDetailsPanel.SetActive(true);
                _saveAircraftDetailsButton.gameObject.SetActive(true);
                _saveHangarDetailsButton.gameObject.SetActive(false);
                TurnOnDetails();
            }
        }
        else
        {
            AircraftDetailsPanel.SetActive(false);
            _currentToggleState.AircraftDetailsPanelOpen = false;
            _saveAircraftDetailsButton.gameObject.SetActive(false);
            _saveHangarDetailsButton.gameObject.SetActive(true);
            TurnOffDetails();
        }
    }
    /// <summary>
    /// If the right panel was expanded before details opened, the hangar details are restored.
    /// OnClickCollapseDetails clears that flag first, so a call from there skips the restore.
    /// </summary>
    public void CloseMenu()
    {
        if (_currentAircraftDetails.isActiveAndEnabled)
        { 
        _currentAircraftDetails.gameObject.SetActive(false);
        _saveAircraftDetailsButton.gameObject.SetActive(false);
        _saveHangarDetailsButton.gameObject.SetActive(true);
        }
        

        if (_currentToggleState.rightPanelExpandedPriorToViewingDetails)
        {  
            _hangarDetailsPanel.SetActive(true);
            _currentAircraftDetails.gameObject.SetActive(false);
            _saveAircraftDetailsButton.gameObject.SetActive(false);
            _saveHangarDetailsButton.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Works in three steps. It restores the right panel based on whether it was expanded before
    /// details opened, closes the panel named by _detailPanelType, then sets the expand and
    /// collapse buttons from both expanded flags.
    /// </summary>
    public void TurnOffDetails()
    {
        _toggleState.AircraftDetailsPanelOpen = false;
        if (_currentToggleState.rightPanelExpandedPriorToViewingDetails)
        {
            _hangarDetailsPanel.SetActive(true);
            _panelClosed.SetActive(false);
            _currentToggleState.FacilityRightPanelExpanded = true;
            _saveHangarDetailsButton.gameObject.SetActive(true);
            _saveAircraftDetailsButton.gameObject.SetActive(false);
        }
        else
        {
            _hangarDetailsPanel.SetActive(false);
            _expandMenuButton.SetActive(true);
            _collapseMenuButton.SetActive(false);
            _panelClosed.SetActive(true);
            _currentToggleState.FacilityRightPanelExpanded = false;
            _saveHangarDetailsButton.gameObject.SetActive(false);
            _saveAircraftDetailsButton.gameObject.SetActive(false);
        }
        // After this switch the type falls back to HANGAR, so a repeat call only refreshes the
        // hangar details.
        switch (_detailPanelType)
        {
            case PanelType.AIRCRAFT:
                _facilityAircraftDetailsPanel.ClosePanel();
                _currentToggleState.AircraftDetailsPanelOpen = false;
                _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
                AircraftDetailsPanel.SetActive(false);
                break;
            case PanelType.OBSTACLE:
                _currentToggleState.ObstaclesDetailsPanelOpen = false;
                _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
                ObstaclesDetailsPanel.SetActive(false);
                break;
            case PanelType.HANGAR:
                _facilityAircraftDetailsPanel.ClosePanel();
                _aircraftDetailsToggle.SetIsOnWithoutNotify(false);
                _hangarDetailsPanel.GetComponent<ForecasterHangarDetails>().RefreshDetails(_facilityController.CurrentUserFacility);
                break;
        }
        _detailPanelType = PanelType.HANGAR;

        // The panel stays open only when both flags are set. For example, if it is expanded now
        // but was collapsed before details opened, it closes here.
        if (!_currentToggleState.ForecasterRightPanelExpanded || !_currentToggleState.rightPanelExpandedPriorToViewingDetails)
        {
            _expandMenuButton.SetActive(true);
            _collapseMenuButton.SetActive(false);
            _panelClosed.SetActive(true);
            _hangarDetailsPanel.SetActive(false);
            _detailsPanels.SetActive(false);
        }
        else
        {
            _hangarDetailsPanel.SetActive(true);
            _expandMenuButton.SetActive(false);
            _collapseMenuButton.SetActive(true);
            _panelClosed.SetActive(false);
            _detailsPanels.SetActive(true);
        }
        // This runs after both branches, so the hangar details object is active on return either
        // way.
        _hangarDetailsPanel.SetActive(true);
    }

    /// <summary>
    /// Saves whether the right panel is expanded before details take it over, so TurnOffDetails,
    /// CloseMenu and Update can restore it. An aircraft goes to the aircraft panel, and any other
    /// entity goes to the hangar panel cast as a UserFacility. Both paths mark the right panel as
    /// expanded.
    /// </summary>
    void TurnOnDetails()
    {
        _toggleState.AircraftDetailsPanelOpen = true;
        if (_toggleState.ForecasterRightPanelExpanded)
        {
            _toggleState.rightPanelExpandedPriorToViewingDetails = true;
        }

        else
        {
            _toggleState.rightPanelExpandedPriorToViewingDetails = false;
        }
        _detailsPanels.SetActive(true);
        if (_facilityController.SelectedEntityView.userEntity is UserAircraft)
        {
            AircraftDetailsPanel.SetActive(true);
            _currentAircraftDetails.InitializePanel((UserAircraft)_facilityController.SelectedEntityView.userEntity);
            _currentToggleState.AircraftDetailsPanelOpen = true;
            _currentToggleState.ObstaclesDetailsPanelOpen = false;
            _hangarDetailsPanel.SetActive(false);
            _detailPanelType = PanelType.AIRCRAFT;
            _currentToggleState.ForecasterRightPanelExpanded = true;
            _expandMenuButton.SetActive(false);
            _collapseMenuButton.SetActive(true);
            _panelClosed.SetActive(false);
        }
        else
        {
            _hangarDetailsPanel.SetActive(true);
            _hangarDetailsPanel.GetComponent<HangarDetailsPanel>().RefreshDetails(_facilityController.SelectedEntityView.userEntity as UserFacility);
            _detailPanelType = PanelType.HANGAR;
            _currentToggleState.ForecasterRightPanelExpanded = true;
            _expandMenuButton.SetActive(false);
            _collapseMenuButton.SetActive(true);
            _panelClosed.SetActive(false);
        }
    }

    /// <summary>
    /// Waits one frame so the button images hold their current colours, then sets each label from
    /// the image at the same index. _statusButtonImages needs at least as many entries as
    /// _statusTexts.
    /// </summary>
    System.Collections.IEnumerator UpdateTextColorsNextFrame()
    {
        // Wait until the next frame to ensure colors are updated
        yield return null;

        // Update the text color to be black or white based on the button color
        for (int i = 0; i < _statusTexts.Length; i++)
        {
            Color textColor = ComputeTextColor(_statusButtonImages[i].color);
            _statusTexts[i].color = textColor;
        }
    }

    [SerializeField] private TMP_Text[] _statusTexts;
    [SerializeField] private Image[] _statusButtonImages;


    /// <summary>
    /// A facility or an empty selection cannot take a status, so the toggle is pushed back off.
    /// Labels are read by index from the user's status categories, so there must be at least as
    /// many categories as labels. Closing the panel refreshes the selected entity's colour, which
    /// needs a selection.
    /// </summary>
    public void OnClickSetStatus()
    {
        if (_setStatusToggle.isOn)
        {
            if (_facilityController.SelectedEntityView == null || _facilityController.SelectedEntityView.userEntity is UserFacility)
            {
                _currentToggleState.ChangeStatusPanelOpen = false;
                _setStatusToggle.SetIsOnWithoutNotify(false);
                return;
            }
            for (int i = 0; i < _statusTexts.Length; i++)
            {
                _statusTexts[i].text = Data.User.UserProfile.currentUser.userPrefs.statusCategories[i].statusName;
            }
            SetStatusPanel.SetActive(true);
            _currentToggleState.ChangeStatusPanelOpen = true;
            StartCoroutine(UpdateTextColorsNextFrame());

        }
        else
        {
            SetStatusPanel.SetActive(false);
            _currentToggleState.ChangeStatusPanelOpen = false;
            _facilityController.SelectedEntityView.RefreshColor();
        }
    }

    /// <summary>
    /// Weights red, green and blue by 0.299, 0.587 and 0.114. Yellow (1,1,0) gives 0.886, above
    /// 0.5, so the text is black. Pure blue gives 0.114, so the text is white.
    /// </summary>
    Color ComputeTextColor(Color backgroundColor)
    {
        float luminance = 0.299f * backgroundColor.r + 0.587f * backgroundColor.g + 0.114f * backgroundColor.b;
        Debug.Log("Luminance calculated");
        return (luminance > 0.5f) ? Color.black : Color.white;

    }

    /// <summary>
    /// Unlike status and hangar changes, a layer change is allowed for a facility too.
    /// </summary>
    public void OnClickChangeLayer()
    {
        if (_changeLayerToggle.isOn)
        {
            if (_facilityController.SelectedEntityView == null)
            {
                _currentToggleState.ChangeLayerPanelOpen = false;
                _changeLayerToggle.SetIsOnWithoutNotify(false);
                return;
            }
            ChangeLayerPanel.SetActive(true);
            _currentToggleState.ChangeLayerPanelOpen = true;

        }
        else
        {
            ChangeLayerPanel.SetActive(false);
            _currentToggleState.ChangeLayerPanelOpen = false;
        }
    }

    public void OnClickChangeHangar()
    {
        if (_changeHangarToggle.isOn)
        {
            if (_facilityController.SelectedEntityView == null || _facilityController.SelectedEntityView.userEntity is UserFacility)
            {
                _currentToggleState.ChangeHangarPanelOpen = false;
                _changeHangarToggle.SetIsOnWithoutNotify(false);
                return;
            }
            ChangeHangarPanel.SetActive(true);
            _currentToggleState.ChangeHangarPanelOpen = true;
        }
        else
        {
            ChangeHangarPanel.SetActive(false);
            _currentToggleState.ChangeHangarPanelOpen = false;
        }
    }

    /// <summary>
    /// A locked entity shows Unlock in red, and an unlocked one shows Lock in green.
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
    /// The flag is flipped before UpdateEntity so the controller receives the entity with its new
    /// lock state.
    /// </summary>
    public void OnClickLockButton()
    {
        UpdateLockButton();
        _facilityController.UpdateEntity(_facilityController.SelectedEntityView.userEntity);
    }

    void UpdateLockButton()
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

    /// <summary>
    /// SetActive(false) calls OnDisable immediately, which clears the toggles and three panels.
    /// Update then stops running, but the rest of this block still finishes and restores the right
    /// panel to its earlier state.
    /// </summary>
    private void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            Debug.Log("CLICK");
            gameObject.SetActive(false);
            _currentToggleState.AircraftDetailsPanelOpen = false;
            _currentToggleState.ObstaclesDetailsPanelOpen = false;
            AircraftDetailsPanel.SetActive(false);
            if (_currentToggleState.rightPanelExpandedPriorToViewingDetails)
            {
                _hangarDetailsPanel.SetActive(true);
                _panelClosed.SetActive(false);
                return;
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
    /// Expects the selected entity to be a facility listed in _facilityList, matched by id against
    /// each item's userData.
    /// </summary>
    public void OnClick_OpenFacility()
    {
        ListBoxItem[] listItems = _facilityList.GetItems();
        int selectedIndex = -1;
        //go through entire list of listbox items to find out which facility view is associated with selected aircraft view to refresh listbox selection
        for (int i = 0; i < listItems.Length; i++)
        {
            //if id matches then set the index of the listbox item
            if ((listItems[i].userData as UserFacility).id == _facilityController.SelectedEntityView.userEntity.id)
            {
                selectedIndex = i;
                //break out of for loop
                break;
            }
        }
        _facilityController.OnSelect_Facility(listItems[selectedIndex]);
        // Every toggle in the group is turned off without callbacks and the found item is turned
        // on, so the list shows the selection without starting a second selection.
        _facilityList.m_ToggleGroup.SetAllTogglesOff(false);
        listItems[selectedIndex].GetComponent<Toggle>().SetIsOnWithoutNotify(true);
        OpenFacilityButton.gameObject.SetActive(false);
    }

    public void OnClickExpandDetails()
    {
       _panelClosed.gameObject.SetActive(false);
       _detailsPanels.gameObject.SetActive(true);
    if (_toggleState.AircraftDetailsPanelOpen)
        {
            _hangarDetailsPanel.gameObject.SetActive(false);
            _facilityAircraftDetailsPanel.gameObject.SetActive(true);
            _saveHangarDetailsButton.gameObject.SetActive(false);
            _saveAircraftDetailsButton.gameObject.SetActive(true);
        }
    else
        {
            _hangarDetailsPanel.SetActive(true);
            _facilityAircraftDetailsPanel.gameObject.SetActive(false);
            _saveHangarDetailsButton.gameObject.SetActive(true);
            _saveAircraftDetailsButton.gameObject.SetActive(false);
        }
        // Counting this as expanded before details means a later TurnOffDetails keeps the right
        // panel open.
        _toggleState.rightPanelExpandedPriorToViewingDetails = true;
        _toggleState.ForecasterRightPanelExpanded = true;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Both flags are cleared before CloseMenu so it does not reopen the hangar details.
    /// ResetToggles then closes the panels and clears the flags before the menu hides.
    /// </summary>
    public void OnClickCollapseDetails()
    {
        _toggleState.ForecasterRightPanelExpanded = false;
        _toggleState.rightPanelExpandedPriorToViewingDetails = false;
        CloseMenu();
        _saveHangarDetailsButton.gameObject.SetActive(false);
        _saveAircraftDetailsButton.gameObject.SetActive(false);
        ResetToggles();
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Places the menu 100 units above the selected entity. Assigning the Vector2 sets z to 0.
    /// </summary>
    public void PositionMenu()
    {
        Vector2 position = _facilityController.SelectedEntityView.transform.position;
        transform.position = position + new Vector2(0, 100);
    }
    public enum PanelType
    {
        HANGAR, AIRCRAFT, OBSTACLE
    }
}
