/*
 * Switches the app between its main sections, driven by an array of UI toggles whose indices
 * select the section. A toggle click runs DisplayPanels, which first asks CheckPermission and, if
 * allowed, calls TurnOffActivePanels to hide whatever section CurrentPanels names, then activates
 * the chosen section's panels, opens its controller and records the new CurrentPanels. A shared
 * CurrentToggleState asset holds the current and previous toggle indices plus the facility
 * sub-panel flags, so the facilities layout can be rebuilt each time that tab is re-entered. Awake
 * picks the start tab from PlayerPrefs before any click can arrive.
 */
using UnityEngine;
using UnityEngine.UI;
using Data;
using Data.User;
using Data.BetaCentral;
using UserInterface.Dialogs;
using System.Linq;
using Order66;

public class SelectorTabsController : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key holding the toggle index of the tab shown at startup.
    /// </summary>
    private const string DEFAULTSCREEN = "Default Screen";
    /// <summary>
    /// Section identifiers kept in CurrentPanels. Their numeric values are not the toggle indices:
    /// DisplayPanels maps index 5 to UTILTIES (enum value 2) and index 7 to FORECASTER (enum value
    /// 10), so a new section needs a case in both switches, not just an enum entry.
    /// </summary>
    public enum panels {
        HOME,
        FACILITIES,
        UTILTIES,
        FLEET,
        AIRCRAFT,
        OBSTACLES,
        REPORTS,
        USERGUIDE,
        OPTIONS,
        ADMIN,
        FORECASTER
    }

    /// <summary>
    /// Shared state asset: current and previous toggle indices and the open or closed flags of the
    /// facility panels, read and written by most methods here.
    /// </summary>
    [SerializeField] private CurrentToggleState _toggleState;
    /// <summary>
    /// Indexed by the same toggle index that OnClickToggle, CheckPermission and DisplayPanels use;
    /// the order must match the switch cases.
    /// </summary>
    [SerializeField] private Toggle[] _toggles;

    [Header("Home Panels")]
    [SerializeField] private GameObject _homePanels;
    [SerializeField] private GameObject _homeDashboard;
    [SerializeField] private HomePanelController _homePanelController;

    [Header("Facility Panels")]
    [SerializeField] private GameObject _facilityPanels;
    [SerializeField] private GameObject _facilityListPanel;
    [SerializeField] private GameObject _facilityRightPanelExpandButton;
    [SerializeField] private GameObject _facilityRightPanelCollapseButton;
    [SerializeField] private GameObject _facilityTopPanelItems;
    [SerializeField] private GameObject _facilityObstacleDetailsPanel;
    [SerializeField] private GameObject _hangarDetails;
    [SerializeField] private GameObject _facilitiesAircraftDetailsPanel;
    [SerializeField] private AircraftActionsMenu _facilityAircraftActionsMenu;
    [SerializeField] private GameObject _facilityBottomPanel;

    //Panel controllers
    [SerializeField] private FacilityController _facilityController;
    
    [Header("Fleet Panels")]
    [SerializeField] private GameObject _fleetMain;
    [SerializeField] private GameObject _fleetBottomMenu;
    [SerializeField] private GameObject _fleetTopPanel;
    [SerializeField] private FleetController _fleetController;

    [Header("Aircraft Tab Panels")]
    [SerializeField] private GameObject _aircraftMain;
    [SerializeField] private GameObject _aircraftTopPanel;
    [SerializeField] private AircraftController _aircraftController;

    [Space]
    [Header("Obstacle Tab Panels")]
    [SerializeField] private GameObject _obstaclePanel;
    [SerializeField] private GameObject _obstacleTopPanel;

    [Header("Utilities")]
    [SerializeField] private GameObject _utilitiesHangarCampusMenu;
    [SerializeField] private GameObject _utilitiesRightHangarDimensions;
    [SerializeField] private GameObject _utiltiesMain;
    [SerializeField] private GameObject _utilitiesTopPanel;

    [Header("Report Panels")]
    [SerializeField] private GameObject _reportsBackgroundPanelExpanded;
    [SerializeField] private GameObject _reportTypeListPanel;
    [SerializeField] private GameObject _reportPanel;
    [SerializeField] private UserInterface.Tab.ReportsTab _reportController;
    
    [Header("User Guide")]
    [SerializeField] private GameObject _userGuideMenu;

    [Space]
    [SerializeField] private OptionsMenu _optionMenu;

    [Space]
    [SerializeField] private AdminPanel _adminPanel;

    [Space]
    [Header("Forecaster")]
    [SerializeField] private GameObject _forecasterPanel;
    [SerializeField] private ForecasterHangarController _forecasterHangarController;
    [SerializeField] private ForecasterController _forecasterController;
    [SerializeField] private GameObject _forecasterTopPanel;

    [Space]
    [SerializeField] private ObstacleController _obstacleController;

    /// <summary>
    /// Toggle index read from PlayerPrefs in Awake; used again by SetStartTab.
    /// </summary>
    private int startScreen;
    /// <summary>
    /// Static so other code can ask which section is showing; TurnOffActivePanels relies on it to
    /// know what to hide.
    /// </summary>
    public static panels CurrentPanels;

    void Awake()
    {
        // Starting at HOME means the first DisplayPanels call runs TurnOffActivePanels on the home
        // case, which only hides the dashboard.
        CurrentPanels = panels.HOME;
        if (PlayerPrefs.HasKey(DEFAULTSCREEN)) {
            startScreen = PlayerPrefs.GetInt(DEFAULTSCREEN);
        } else {
            // With no stored preference the home tab (index 0) is used and saved, so later
            // launches find the key.
            startScreen = 0;
            PlayerPrefs.SetInt(DEFAULTSCREEN, 0);
        }
       
        MainPanelsStartup();
        // Set without notify so the startup selection does not fire OnClickToggle and display the
        // panels a second time.
        _toggles[startScreen].SetIsOnWithoutNotify(true);
    }

    private void MainPanelsStartup() {
        DisplayPanels(startScreen);
        // Seeds the previous index that CheckPermission falls back to when a later tab is refused.
        _toggleState.PreviousToggle = startScreen;
    }
    
    public void OnClickToggle(int toggleIndex) {
        if (!_toggles[toggleIndex].isOn) return; // the group turning the previous section's toggle off: only the new one displays
        // Shifting current into previous lets CheckPermission restore the old tab if this one is
        // refused.
        _toggleState.PreviousToggle = _toggleState.CurrentToggle;
        _toggleState.CurrentToggle = toggleIndex;   
        DisplayPanels(toggleIndex);
    }

    /// <summary>
    /// Returns false and rolls the toggles back when the user lacks access to the tab. Indices 1 to
    /// 6 and 9 check a tab permission, 10 checks the admin permission, and 0, 7 and 8 are never
    /// checked. On refusal the previous toggle is relit, the requested one cleared, and
    /// CurrentToggle reset to PreviousToggle, all without notify so no further click handler runs.
    /// </summary>
    private bool CheckPermission(int screenIndex) {
        switch (screenIndex) {
            case 1:
                if (!UserProfile.currentUser.HasTabAccess(TabPermission.Facilities)) {
                    InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to access Facilities", "OK");
                    _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                    _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                    _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                    return false;
                }
                break;
            case 2:
                if (!UserProfile.currentUser.HasTabAccess(TabPermission.Fleet)) {
                    InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to access Fleet", "OK");
                    _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                    _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                    _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                    return false;
                }
                break;
            case 3:
                if (!UserProfile.currentUser.HasTabAccess(TabPermission.Aircraft)) {
                        InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to access Aircraft", "OK");
                        _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                        _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                        _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                        return false;
                    }
                    break;
            case 4:
                if (!UserProfile.currentUser.HasTabAccess(TabPermission.Obstacles)) {
                        InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to access Obstacles", "OK");
                        _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                        _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                        _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                        return false;
                    }
                    break;
            case 5:
                if (!UserProfile.currentUser.HasTabAccess(TabPermission.Utilities)) {
                        InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to access Utilties", "OK");
                        _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                        _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                        _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                        return false;
                    }
                    break;
            case 6:
                if (!UserProfile.currentUser.HasTabAccess(TabPermission.Reports)) {
                        InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to access Reports", "OK");
                        _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                        _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                        _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                        return false;
                    }
                    break;
            case 9:
                if (!UserProfile.currentUser.HasTabAccess(TabPermission.Options)) {
                        InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to access Setings", "OK");
                        _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                        _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                        _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                        return false;
                    }
                    break;
            case 10:
                if (!UserProfile.currentUser.HasPermission(UserPermission.Admin)) {
                        InfoDialog.Create(AppConstants.infoPrefix + "You do not have Admin Access", "OK");
                        _toggles[_toggleState.PreviousToggle].SetIsOnWithoutNotify(true);
                        _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(false);
                        _toggleState.CurrentToggle = _toggleState.PreviousToggle;
                        return false;
                    }
                    break;
        }
        return true;
    }
    
    private void DisplayPanels(int toggleIndex) { 
        // A refusal returns before TurnOffActivePanels, so the section already on screen stays
        // visible.
        if (!CheckPermission(toggleIndex)) {
            return;
        }
        TurnOffActivePanels();
        
        // Each case activates the section's panels, sets CurrentPanels and calls the section
        // controller's open method; for example index 2 shows the three fleet panels, sets
        // RefreshNeeded and calls OnOpen.
        switch (toggleIndex) {
            case 0:
                _homePanels.SetActive(true);
                CurrentPanels = panels.HOME;
                _homeDashboard.SetActive(true);
                _homePanelController.Open();
                break;
            // The facilities tab is rebuilt from the flags in the shared state rather than from
            // the panels' own state, because TurnOffActivePanels deactivated them on leaving.
            case 1:
                _facilityPanels.SetActive(true);
                _facilityTopPanelItems.SetActive(true);
                _facilityBottomPanel.SetActive(true);
                // The expand and collapse buttons are shown one at a time according to
                // FacilityRightPanelExpanded; a collapsed right panel also hides hangar details
                // and clears its flag.
                if (_toggleState.FacilityRightPanelExpanded) {
                    _facilityRightPanelCollapseButton.SetActive(true);
                    _facilityRightPanelExpandButton.SetActive(false);
                    RestoreDetailsPanels();
                }
                else {
                    _facilityRightPanelCollapseButton.SetActive(false);
                    _facilityRightPanelExpandButton.SetActive(true);
                    _hangarDetails.SetActive(false);
                    _toggleState.FacilityDetailsOpen = false;
                }

                _facilityListPanel.SetActive(true);
                // An open aircraft details panel forces the right panel to count as expanded;
                // otherwise the expanded flag is cleared here, after the button choice above has
                // already used it.
                if (_toggleState.AircraftDetailsPanelOpen) {
                    _toggleState.FacilityRightPanelExpanded = true;
                    _facilitiesAircraftDetailsPanel.SetActive(true);
                }
                else {
                    _facilitiesAircraftDetailsPanel.SetActive(false);
                    _toggleState.FacilityRightPanelExpanded = false;
                }

                // Each following check mirrors one flag onto one panel independently, so these
                // lines decide the final visibility even after RestoreDetailsPanels ran above.
                if (_toggleState.ObstaclesDetailsPanelOpen) {
                    _facilityObstacleDetailsPanel.SetActive(true);
                }
                else {
                    _facilityObstacleDetailsPanel.SetActive(false);
                }

                if (_toggleState.FacilityDetailsOpen) {
                    _hangarDetails.SetActive(true);
                }
                else {
                    _hangarDetails.SetActive(false);
                }

                if (_toggleState.AircraftActionsMenuIsOpen) {
                    _facilityAircraftActionsMenu.gameObject.SetActive(true);
                }
                else {
                    _facilityAircraftActionsMenu.gameObject.SetActive(false); 
                }

                if (_toggleState.ChangeHangarPanelOpen) {
                    _facilityAircraftActionsMenu.ChangeHangarPanel.SetActive(true);
                }
                else {
                    _facilityAircraftActionsMenu.ChangeHangarPanel.SetActive(false);
                }

                if (_toggleState.ChangeLayerPanelOpen) {
                    _facilityAircraftActionsMenu.ChangeLayerPanel.SetActive(true);
                }
                else {
                    _facilityAircraftActionsMenu.ChangeLayerPanel.SetActive(false);
                }

                if (_toggleState.ChangeStatusPanelOpen) {
                    _facilityAircraftActionsMenu.SetStatusPanel.SetActive(true);
                }
                else {
                    _facilityAircraftActionsMenu.SetStatusPanel.SetActive(false);
                }

                // Overrides the unconditional activation of the list panel a few lines earlier: a
                // shrunk menu keeps the list hidden.
                if (_toggleState.MenuPanelExpanded) {
                    _facilityListPanel.SetActive(true);
                }
                else {
                    _facilityListPanel.SetActive(false);
                }

                // During a menu resize the tab is only redrawn, not reopened, so the facility
                // controller's Open is skipped and the flag is consumed.
                if (!_toggleState.MenuResize) {
                    _facilityController.Open();
                }
                else {
                    _toggleState.MenuResize = false;
                }

                CurrentPanels = panels.FACILITIES;
                break;
            case 2:
                CurrentPanels = panels.FLEET;
                _fleetMain.SetActive(true);
                _fleetBottomMenu.SetActive(true);
                _fleetTopPanel.SetActive(true);
                _fleetController.RefreshNeeded = true;
                _fleetController.OnOpen();
                break;
            case 3:
                CurrentPanels = panels.AIRCRAFT;
                _aircraftMain.SetActive(true);
                _aircraftTopPanel.SetActive(true);
                _aircraftController.OnOpen();
                break;
            case 4:
                CurrentPanels = panels.OBSTACLES;
                _obstaclePanel.SetActive(true);
                _obstacleTopPanel.SetActive(true);
                _obstacleController.Open();
                break;
            case 5:
                CurrentPanels = panels.UTILTIES;
                _utilitiesHangarCampusMenu.SetActive(true);
                _utiltiesMain.SetActive(true);
                _utilitiesRightHangarDimensions.SetActive(true);
                _utilitiesTopPanel.SetActive(true);
                _utiltiesMain.GetComponent<UserInterface.Tab.UtilitiesTabController>().Open();
                break;
            case 6:
                CurrentPanels = panels.REPORTS;
                _reportPanel.SetActive(true);
                _reportsBackgroundPanelExpanded.SetActive(true);
                _reportTypeListPanel.SetActive(true);
                _reportController.Open();
                break;
            // Index 7 maps to FORECASTER even though the enum places USERGUIDE at that position.
            case 7:
                CurrentPanels = panels.FORECASTER;
                _forecasterPanel.SetActive(true);
                _forecasterTopPanel.SetActive(true);
                // Initialize runs on every entry, while the hangar controller's Open is skipped
                // during a menu resize, matching the facilities case.
                _forecasterController.Initialize();
                if (!_toggleState.MenuResize) {
                    _forecasterHangarController.Open();
                }
                else {
                    _toggleState.MenuResize = false;
                }
                break;
            case 8:
                CurrentPanels = panels.USERGUIDE;
                _userGuideMenu.SetActive(true);
                break;
            case 9:
                CurrentPanels = panels.OPTIONS;
                _optionMenu.DisplayPanels();
                _optionMenu.Open();
                break;
            case 10:
                CurrentPanels = panels.ADMIN;
                _adminPanel.DisplayPanels();
                _adminPanel.OnOpen();
                break;
        }
    }

    /// <summary>
    /// Hides the section named by CurrentPanels, not the one about to be shown, so it must run
    /// before DisplayPanels updates CurrentPanels.
    /// </summary>
    private void TurnOffActivePanels() {
        switch (CurrentPanels) {
            // Only the dashboard is hidden here; _homePanels itself is left active.
            case panels.HOME:
                _homeDashboard.SetActive(false);
                break;
            case panels.FACILITIES:
                _facilityController.Close();
                // Remembers the selected entity's id, or 0 when nothing is selected, in the shared
                // state before the facility panels are deactivated.
                if (_facilityController.SelectedEntityView != null) {
                    _toggleState.FacilityCurrentEntityViewID = _facilityController.SelectedEntityView.userEntity.id;
                }
                else {
                    _toggleState.FacilityCurrentEntityViewID = 0;
                }
                _facilityPanels.SetActive(false);
                _facilityTopPanelItems.SetActive(false);
                _facilityBottomPanel.SetActive(false);
                _facilityListPanel.SetActive(false);
                _facilityRightPanelCollapseButton.SetActive(false);
                _facilityRightPanelExpandButton.SetActive(false);
                break;
            case panels.FLEET:
                _fleetController.Close();
                _fleetMain.SetActive(false);
                _fleetBottomMenu.SetActive(false);
                _fleetTopPanel.SetActive(false);
                break;
            case panels.AIRCRAFT:
                _aircraftController.OnClose();
                _aircraftMain.SetActive(false);
                _aircraftTopPanel.SetActive(false);
                break;
            case panels.OBSTACLES:
                _obstacleController.Close();
                _obstaclePanel.SetActive(false);
                _obstacleTopPanel.SetActive(false);
                break;
            case panels.UTILTIES:
                _utilitiesHangarCampusMenu.SetActive(false);
                _utiltiesMain.SetActive(false);
                _utilitiesRightHangarDimensions.SetActive(false);
                _utilitiesTopPanel.SetActive(false);
                break;
            case panels.REPORTS:
                _reportsBackgroundPanelExpanded.SetActive(false);
                _reportTypeListPanel.SetActive(false);
                _reportPanel.SetActive(false);
                break;
            case panels.USERGUIDE:
                _userGuideMenu.SetActive(false);
                break;
            case panels.OPTIONS:
                _optionMenu.ClosePanels();
                break;
            case panels.ADMIN:
                _adminPanel.ClosePanels();
                break;
            case panels.FORECASTER:
                _forecasterHangarController.Close();
                _forecasterPanel.SetActive(false);
                _forecasterTopPanel.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Resets the tab bar to show only the CurrentToggle highlight, then hides the active section
    /// and displays the startScreen section; the highlighted toggle comes from the shared state
    /// while the displayed section comes from startScreen.
    /// </summary>
    public void SetStartTab() {
        //turn off all visuals / raycasts from menu buttons
        foreach (Toggle toggle in _toggles) {
            // Without notify, so clearing every toggle does not trigger OnClickToggle for each
            // one.
            toggle.SetIsOnWithoutNotify(false);
        }

        //turn on the current toggle only
        _toggles[_toggleState.CurrentToggle].SetIsOnWithoutNotify(true);
        //turn off panels at start screen
        TurnOffActivePanels();
        //Display Screen based on resume
        DisplayPanels(startScreen);
    }

    /// <summary>
    /// Redraws the current tab after the menu is widened or narrowed. MenuResize is set first so
    /// the facilities and forecaster cases skip reopening their controllers.
    /// </summary>
    public void ExpandShrinkMenu() {
        //this is called toggle then off, and then toggle then on every time we expand or shrink the menu 
        _toggleState.MenuResize = true;
        // Both branches flip MenuPanelExpanded and then call SetCurrentToggle on the shared state.
        if (_toggleState.MenuPanelExpanded) {
            _toggleState.MenuPanelExpanded = false;
            _toggleState.SetCurrentToggle();
        }
        else {
            _toggleState.MenuPanelExpanded = true;
            _toggleState.SetCurrentToggle();
        }

        DisplayPanels(_toggleState.CurrentToggle);
        // Cleared again here because only the facilities and forecaster cases reset MenuResize
        // themselves; any other tab would otherwise leave it set for the next visit.
        _toggleState.MenuResize = false;
    }

    /// <summary>
    /// Shows exactly one of the collapse and expand buttons, matching FacilityRightPanelExpanded.
    /// </summary>
    public void SetFacilityRightPanelControls() {
        if (_toggleState.FacilityRightPanelExpanded) {
            _facilityRightPanelCollapseButton.SetActive(true);
            _facilityRightPanelExpandButton.SetActive(false);
        }
        else {
            _facilityRightPanelCollapseButton.SetActive(false);
            _facilityRightPanelExpandButton.SetActive(true);
        }
    }
    /// <summary>
    /// Flips the flag only; no panel or button changes until SetFacilityRightPanelControls or the
    /// next facilities DisplayPanels reads it.
    /// </summary>
    public void ExpandCollapseFacilityRightPanel() {
        if (_toggleState.FacilityRightPanelExpanded) {
            _toggleState.FacilityRightPanelExpanded = false;
        }
        else {
            _toggleState.FacilityRightPanelExpanded = true;
        }
    }

    /// <summary>
    /// Shows one details panel and hides the other two. The checks run in sequence and each hides
    /// the others, so the last true flag wins: with both AircraftDetailsPanelOpen and
    /// FacilityDetailsOpen set, hangar details ends up shown.
    /// </summary>
    private void RestoreDetailsPanels() {
        if (_toggleState.AircraftDetailsPanelOpen) {
            _facilitiesAircraftDetailsPanel.SetActive(true);
            _facilityObstacleDetailsPanel.SetActive(false);
            _hangarDetails.SetActive(false);
        }
        if (_toggleState.ObstaclesDetailsPanelOpen) {
            _facilityObstacleDetailsPanel.SetActive(true);
            _facilitiesAircraftDetailsPanel.SetActive(false);
            _hangarDetails.SetActive(false);
        }
        if (_toggleState.FacilityDetailsOpen) {
            _facilityObstacleDetailsPanel.SetActive(false);
            _facilitiesAircraftDetailsPanel.SetActive(false);
            _hangarDetails.SetActive(true);
        }
    }

    /// <summary>
    /// Opens the right panel with one details view, preferring aircraft, then obstacles, then
    /// hangar details; this is the reverse of RestoreDetailsPanels, where hangar details wins.
    /// </summary>
    public void OnClick_ExpandFacilityPanel() {
        //only things we wanna show is aircraft details or hangar details
        if (_toggleState.AircraftDetailsPanelOpen) {
            _hangarDetails.gameObject.SetActive(false);
            _facilityObstacleDetailsPanel.SetActive(false);
            _facilitiesAircraftDetailsPanel.SetActive(true);
        }
        else if (_toggleState.ObstaclesDetailsPanelOpen) {
            _hangarDetails.gameObject.SetActive(false);
            _facilityObstacleDetailsPanel.SetActive(true);
            _facilitiesAircraftDetailsPanel.SetActive(false);
        }
        else {
            // Only the hangar branch sets its own flag; the aircraft and obstacle flags are
            // already true when their branches run.
            _toggleState.FacilityDetailsOpen = true;
            _hangarDetails.gameObject.SetActive(true);
            _facilityObstacleDetailsPanel.SetActive(false);
            _facilitiesAircraftDetailsPanel.SetActive(false);
        }

        // Both flags are set whichever details view was chosen, so the facilities tab comes back
        // expanded.
        _toggleState.rightPanelExpandedPriorToViewingDetails = true;
        _toggleState.FacilityRightPanelExpanded = true;
    }

    /// <summary>
    /// Hides all three details panels and clears the hangar and expansion flags. The aircraft and
    /// obstacle flags are left as they are, so re-entering the facilities tab can reopen the
    /// aircraft details panel and mark the right panel expanded again.
    /// </summary>
    public void OnClick_CollapseFacilityDetailsPanels() {
        _hangarDetails.gameObject.SetActive(false);
        _toggleState.FacilityDetailsOpen = false;
        _facilityObstacleDetailsPanel.SetActive(false);
        _facilitiesAircraftDetailsPanel.SetActive(false);
        _toggleState.FacilityRightPanelExpanded = false;
        _toggleState.rightPanelExpandedPriorToViewingDetails = false;
    }
}
