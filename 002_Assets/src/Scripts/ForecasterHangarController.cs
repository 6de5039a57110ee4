/*
 * Drives the forecaster's hangar view. It lists the user's facilities. Picking one blocks input,
 * fetches the facility, downloads aircraft and background images behind a progress dialog, and
 * then lays the facility out in the renderer at the forecaster's current hour. The renderer
 * reports selection and change events back through callbacks wired in Awake. Changed aircraft are
 * queued to the server, and an entity whose facility ID is 0 on SelectedDate is removed from the
 * view. Panel, button and menu visibility follow the shared CurrentToggleState, mainly the flag
 * recording whether the right panel was expanded before details were viewed.
 */
using System;
using System.Linq;
using UnityEngine;
using Data;
using Data.Config;
using Data.Json;
using Data.User;
using Systems.Analytics;
using UserInterface.Generic;
using UserInterface.Dialogs;
using Utility;
using UnityEngine.UI;
using Systems.Networking;
using UserInterface.Facility;
using TMPro;

public class ForecasterHangarController : MonoBehaviour
{
    [Header("Toggles")]
    [SerializeField] private ToggleGroup _facilitiesToggleGroup;
    [SerializeField] private Toggle _toggleCollisionAvoidance;
    [SerializeField] private Toggle _gridLines;
    [SerializeField] private Toggle _toggleTruTow;

    [Space]
    [Header("Facility Renderer")]
    [SerializeField] private FacilityRenderer _facilityRenderer = null;

    [Space] 
    [SerializeField] private GameObject _expandRightPanelButton = null;
    [SerializeField] private GameObject _collapseRightPanelButton = null;
    [SerializeField] private GameObject _panelClosed = null;

    [Space]
    [Header("Prefabs")]
    [SerializeField] private GameObject _prefabListBoxTextItem = null;

    [Space]
    [Header("Details Panels")]
    [SerializeField] private FacilityAircraftDetailsPanel _aircraftDetailsPanel = null;
    [SerializeField] private ForecasterTailTextBar _tailTextBar = null;
    [SerializeField] private ForecasterHangarDetails _hangarDetailsPanel = null;
    [SerializeField] private ForecasterFacilityActionsMenu _aircraftActionsMenu = null;
    
    [SerializeField] private ListBox _listBoxFacilities = null;

    [SerializeField] private GameObject _truTowDialog = null;

    [Header("Colors")]
    [SerializeField] private Color _listBoxHangarTextColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);

    [SerializeField] private CurrentToggleState _toggleState;
    [SerializeField] private GameObject _detailsPanels;
    [SerializeField] private GameObject _expandButton, _collapseButton;

    [SerializeField] private ForecasterController _forecasterController;
    [SerializeField] private FacilitiesTopPanel _facilityTopPanel;

    [SerializeField] private ForecasterFacilityScaler _facilityScaler = null;
    
    [SerializeField] private UnityEngine.UI.Button _saveHangarDetailsButton, _saveAircraftDetailsButton;

    /// <summary>
    /// Created in OnGetFacilityComplete and closed in OnGetFacilityImagesComplete, so it stays open
    /// for the whole image download.
    /// </summary>
    private ProgressDialog _progressDialog = null;
    /// <summary>
    /// Mirrors the TruTow toggle and is written to the user's TruTowEnabled preference on each
    /// TruTow click.
    /// </summary>
    private bool _truTowActive = false;

    /// <summary>
    /// Holds the tail of the selection from before the renderer rebuilds. SelectPriorAircraft uses
    /// it to find the matching new view.
    /// </summary>
    public String _previousAircraftTail;

    /// <summary>
    /// Null until a facility list item is chosen. OnGetFacilityComplete and InitializeFacility read
    /// it without a null check, so they depend on that selection having happened.
    /// </summary>
    public UserFacility CurrentUserFacility = null;
    public EntityView SelectedEntityView = null;
    
    /// <summary>
    /// The date on which OnChanged_Entity asks an entity which facility it belongs to.
    /// </summary>
    public DateTime SelectedDate = DateTime.Now;

    void Awake()
    {
        // The list box and renderer report user actions through these callbacks. Subscribing in
        // Awake puts them in place before Start fills the list.
        _listBoxFacilities.onSelectedItemCB += OnSelect_Facility;
        SelectedDate = DateTime.Now;

        _facilityRenderer.onSelectedEntityCB += OnSelect_Entity;
        _facilityRenderer.onChangedEntityCB += OnChanged_Entity;

        // Every toggle in the group is switched off, with callbacks sent, so the view starts with
        // no facility selected.
        foreach (var toggle in _facilitiesToggleGroup.ActiveToggles())
        {
            toggle.isOn = false;
        }

        _facilitiesToggleGroup.SetAllTogglesOff(true);
        CurrentUserFacility = null;

        // Users without TruTow permission never see the toggle. Users with it get the toggle
        // switched on if their saved preference is on; otherwise it keeps its scene value.
        if (UserProfile.currentUser.HasPermission(UserPermission.TruTow) == false)
        {
            _toggleTruTow.gameObject.SetActive(false);
        }
        if (UserProfile.currentUser.HasPermission(UserPermission.TruTow) == true)
        {
            _truTowActive = UserProfile.currentUser.userPrefs.TruTowEnabled;
            if (_truTowActive == true) _toggleTruTow.isOn = true;
        }
    }

    private void Start()
    {
        // Open calls this again, so facilities added to the profile later still appear.
        PopulateFacilitiesList();
    }

    /// <summary>
    /// Returns the view to a no-facility state: the list is rebuilt and unselected, the renderer
    /// and Gantt are cleared, details are emptied, and the actions menu is closed.
    /// </summary>
    public void Open()
    {
        PopulateFacilitiesList();
        _aircraftDetailsPanel.ClearFields();
        _listBoxFacilities.resetItemToggles();
        ClearSelectedFacility();
        CloseMenus();
        _facilityRenderer.Clear();
        _forecasterController.ResetTailTextFields();
        _panelClosed.SetActive(false);

        _expandButton.SetActive(false);
        _collapseButton.SetActive(true);
        
        // can't use _toggleState.ForecasterRightPanelClosed because prior section already modifies its open state
        // if we didn't modify the state earlier, we can just use _toggleState.ForecasterRightPanelClosed
        // don't need to check _toggleState.ForecasterRightPanelCollapsed because that only controls visibility
        _hangarDetailsPanel.gameObject.SetActive(true);
        
        _forecasterController.ClearGant();
        _hangarDetailsPanel.Clear();
        _aircraftActionsMenu.gameObject.SetActive(false);
        _toggleState.ForecasterActionsMenuIsOpen = false;
    }

    public void Close()
    {
        _aircraftActionsMenu.gameObject.SetActive(false);
        _toggleState.ForecasterActionsMenuIsOpen = false;
    }

    public void OnClick_ShowGridLines()
    {
        if (_gridLines.isOn)
        {
            _facilityRenderer.m_MajorGridRenderer.gameObject.SetActive(true);
            _facilityRenderer.m_MinorGridRenderer.gameObject.SetActive(true);
        }
        else
        {
            _facilityRenderer.m_MajorGridRenderer.gameObject.SetActive(false);
            _facilityRenderer.m_MinorGridRenderer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds one item per entry, in the order of userFacilities. An empty collection leaves the list
    /// box empty.
    /// </summary>
    public void PopulateFacilitiesList()
    {
        _listBoxFacilities.Clear();

        for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
        {
            UserFacility userFacility = UserProfile.currentUser.userFacilities[i];
            _listBoxFacilities.AddItem(CreateFacilityItem(userFacility, i));
        }
    }

    private ListBoxItem CreateFacilityItem(UserFacility userFacility, int itemIndex)
    {
        // The facility is stored in userData so OnSelect_Facility can read it back. The item's
        // toggle joins the group that Awake cleared.
        ListBoxItem item = ListBoxItem.Create(_prefabListBoxTextItem, userFacility.nameA, userFacility.nameB, null);
        item.userData = userFacility;
        item.Toggle.group = _facilitiesToggleGroup;
        return item;
    }

    public void OnSelect_Facility(ListBoxItem item)
    {
        // The parent canvas group stops taking input here, and OnGetFacilityImagesComplete turns
        // it back on. The same handler is passed for both callbacks, so either outcome of
        // GetUserFacility leads on to the image download.
        CurrentUserFacility = (UserFacility) item.userData;
        GetComponentInParent<CanvasGroup>().interactable = false;
        UserProfile.currentUser.GetUserFacility(CurrentUserFacility.id, this, OnGetFacilityComplete, OnGetFacilityComplete);
        // Details are filled from the list entry right away, then refreshed again in
        // InitializeFacility once the renderer is built.
        _hangarDetailsPanel.RefreshDetails(CurrentUserFacility);
        _panelClosed.gameObject.SetActive(false);
        _aircraftActionsMenu.gameObject.SetActive(false);
        _aircraftActionsMenu.GetComponent<ForecasterFacilityActionsMenu>().ResetToggles();
    }

    private void ClearSelectedFacility()
    {
        _facilityRenderer.Clear();
        CurrentUserFacility = null;
    }

    private void OnGetFacilityComplete()
    {
        // A logged-out user stops here, before any dialog or download is started.
        if (!UserProfile.currentUser.isLoggedIn) return;

        _progressDialog = ProgressDialog.Create("Downloading Images...");

        // The requests cover all of the user's aircraft, not only those in this facility. The
        // background image is added only when the facility has one.
        var requests = AppData.GetPlaneImageRequests(UserProfile.currentUser.userAircraft.ToArray());
        if (CurrentUserFacility.hasBackground)
            requests.Add(CurrentUserFacility.backgroundMeta.GetDownloadRequestData());

        // The completion callback ignores the downloader it receives and just moves on to the next
        // step.
        var imageDownloader = new ImageDownloader(requests.ToArray(), CoroutineBehaviour.instance, 
                (downloader) =>
                {
                    OnGetFacilityImagesComplete();
                });

        imageDownloader.DownloadImages();
        _progressDialog.SetProgress(imageDownloader);

        _hangarDetailsPanel.gameObject.SetActive(true);
        // Both flags are set together. CloseMenus and ToggleAircraftActionsMenu restore the right
        // panel from rightPanelExpandedPriorToViewingDetails, so this makes them reopen it.
        _toggleState.ForecasterRightPanelExpanded = true;
        _toggleState.rightPanelExpandedPriorToViewingDetails = true;

        _aircraftActionsMenu.CloseMenu();
        _expandButton.gameObject.SetActive(false);
        _collapseButton.gameObject.SetActive(true);
        _detailsPanels.gameObject.SetActive(true);
        
        // The forecaster is set to now and initialized while images are still downloading.
        // InitializeFacility reads this CurrentDate later.
        _forecasterController.CurrentDate = DateTime.Now;
        _forecasterController.Initialize();
    }

    private void OnGetFacilityImagesComplete()
    {
        GetComponentInParent<CanvasGroup>().interactable = true;
        _progressDialog.Close();
        InitializeFacility();
    }

    public void InitializeFacility()
    {
        // The tail is captured before the renderer is rebuilt and the old views are replaced.
        if (null != SelectedEntityView) _previousAircraftTail = SelectedEntityView.userEntity.tail;

        DateTime currentDate = _forecasterController.CurrentDate;
        // Drops minutes and seconds, so that, for example, 2:37:52 PM becomes 2:00:00 PM on the
        // same day.
        DateTime truncatedTimeDateObject = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, currentDate.Hour, 0, 0);

        // A failed initialization is only logged. The details refresh and TruTow setup below still
        // run.
        if (!_facilityRenderer.Initialize(CurrentUserFacility, truncatedTimeDateObject))
        {
            Debug.Log("SHOW ERROR INVALID HIERARCHY");
        }
        _hangarDetailsPanel.RefreshDetails(CurrentUserFacility);

        // Fills the watermark template with the facility's size, converted from feet to the user's
        // unit. The "0.##" format keeps up to two decimals, so 60 gives "60" and 12.5 gives
        // "12.5".
        string subtext = BuildConfig.current.watermarkSubText;
        subtext = subtext.Replace("{width}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(CurrentUserFacility.GetWidth()).ToString("0.##"));
        subtext = subtext.Replace("{depth}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(CurrentUserFacility.GetHeight()).ToString("0.##"));


        var doors = CurrentUserFacility.GetDoors();
        if (doors.Length > 0)
        {
            // Uses the main door, or the first door if none is marked as main. With no doors at
            // all, the door placeholders are replaced by nothing.
            var index = Array.FindIndex(doors, (UserFacility.Segment.Door d) => { return d.isMainDoor; });
            if (index < 0) index = 0;

            var door = doors[index];
            subtext = subtext.Replace("{door-width}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(door.dimension).ToString("0.##"));
            subtext = subtext.Replace("{door-height}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(door.height).ToString("0.##"));
        }
        else
        {
            subtext = subtext.Replace("{door-width}", "");
            subtext = subtext.Replace("{door-height}", "");
        }

        // Turns a literal backslash-n in the configured text into a real line break.
        subtext = subtext.Replace("\\n", "\n");

        // After layout, each aircraft view is given the toggle's current TruTow state.
        if (Data.User.UserProfile.currentUser.HasPermission(UserPermission.TruTow))
        {
            foreach (var av in _facilityRenderer.aircraftViews)
            {
                av.SetTruTow(_toggleTruTow.isOn);
            }
        }
    }

    public void OnSelect_Entity(EntityView view)
    {
        // This reset runs only when the selection actually changes, so clicking the same view
        // again keeps the menu toggles as they are.
        if (SelectedEntityView != view)
        {
            _aircraftActionsMenu.GetComponent<ForecasterFacilityActionsMenu>().ResetToggles();
            _hangarDetailsPanel.RefreshDetails(CurrentUserFacility);
            if (_toggleState.ForecasterRightPanelExpanded)
                _hangarDetailsPanel.gameObject.SetActive(true);
            else
                _hangarDetailsPanel.gameObject.SetActive(false);
        }

        SelectedEntityView = view;

        if (SelectedEntityView != null)
        {
            // The tail bar takes the background colour of the status category that the entity's
            // status selects. With a null view, the bar is left unchanged.
            Color color = UserProfile.currentUser.userPrefs.statusCategories[SelectedEntityView.userEntity.status].backgroundColor;
            _tailTextBar.UpdateTailTextBar(SelectedEntityView.userEntity.tail, color);
        }
    }

    /// <summary>
    /// Only aircraft are sent on. Any other entity type leaves here without a request.
    /// </summary>
    public void UpdateEntity(UserEntity userEntity)
    {
        if (userEntity is UserAircraft)
        {
            UpdateAircraft((UserAircraft) userEntity);
            return;
        }
    }

    public void UpdateAircraft(UserAircraft userAircraft)
    {
        // Without aircraft write access the change is kept local. Otherwise it goes into the
        // request queue as a one-element batch.
        if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft)) return;

        ModifyUserAircraftRequest request = new ModifyUserAircraftRequest(new UserAircraft[] { userAircraft } );

        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", request));
    }

    /// <summary>
    /// Batch form of the single-aircraft overload: one request carries every aircraft in the array.
    /// </summary>
    public void UpdateAircraft(UserAircraft[] userAircraft)
    {
        if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft)) return;

        ModifyUserAircraftRequest request = new ModifyUserAircraftRequest(userAircraft);

        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", request));
    }

    /// <summary>
    /// Closes the aircraft and obstacle details. The right panel then goes back to the state
    /// recorded before details were viewed, and the expand/collapse buttons and closed-panel
    /// placeholder are set to match.
    /// </summary>
    public void CloseMenus()
    {
        _toggleState.AircraftDetailsPanelOpen = false;
        _toggleState.ObstaclesDetailsPanelOpen = false;

        if (_toggleState.rightPanelExpandedPriorToViewingDetails == false) 
            _toggleState.ForecasterRightPanelExpanded = false;
        else _toggleState.ForecasterRightPanelExpanded = true;

        if (_toggleState.ForecasterRightPanelExpanded == false)
        {
            _expandRightPanelButton.SetActive(true);
            _collapseRightPanelButton.SetActive(false);
            _panelClosed.SetActive(true);
            _hangarDetailsPanel.gameObject.SetActive(false);
        }
        else
        {
            _expandRightPanelButton.SetActive(false);
            _collapseRightPanelButton.SetActive(true);
            _panelClosed.SetActive(false);
            _hangarDetailsPanel.gameObject.SetActive(true);

        }
    }

    public void TurnOffAircraftDetails()
    {
        _aircraftActionsMenu.CloseMenu();
    }

    public void TurnOffAircraftActionsMenu()
    {
        _aircraftActionsMenu.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles three cases: no selection, menu already open, and menu closed. The first two close
    /// the menu and restore the right panel from rightPanelExpandedPriorToViewingDetails. The third
    /// opens the menu for the selected entity.
    /// </summary>
    public void ToggleAircraftActionsMenu()
    {
        // With nothing selected, the menu and aircraft details are hidden, and the whole right
        // side, including which save button shows, is rebuilt from the saved expanded state.
        if (SelectedEntityView == null)
        {
            _aircraftActionsMenu.gameObject.SetActive(false);
            _aircraftDetailsPanel.gameObject.SetActive(false);
            _toggleState.AircraftActionsMenuIsOpen = false;
            if (_toggleState.rightPanelExpandedPriorToViewingDetails)
            {
                _detailsPanels.SetActive(true);
                _hangarDetailsPanel.gameObject.SetActive(true);

                _expandRightPanelButton.gameObject.SetActive(false);
                _collapseRightPanelButton.gameObject.SetActive(true);
                _panelClosed.gameObject.SetActive(false);
                _saveHangarDetailsButton.gameObject.SetActive(true);
                _saveAircraftDetailsButton.gameObject.SetActive(false);
            }
            else
            {
                _detailsPanels.SetActive(false);
                _hangarDetailsPanel.gameObject.SetActive(false);

                _expandRightPanelButton.gameObject.SetActive(true);
                _collapseRightPanelButton.gameObject.SetActive(false);
                _panelClosed.gameObject.SetActive(true);
                _saveAircraftDetailsButton.gameObject.SetActive(false);
                _saveHangarDetailsButton.gameObject.SetActive(false);

            }
            return;
        }
        // If action menu is already open, close it and determine wheter to expand or collapse right panel
        else if (_aircraftActionsMenu.gameObject.activeInHierarchy)
        {
            _toggleState.AircraftActionsMenuIsOpen = false;
            _aircraftActionsMenu.gameObject.SetActive(false);
            _aircraftDetailsPanel.gameObject.SetActive(false);

            if (_toggleState.rightPanelExpandedPriorToViewingDetails)
            {
                _detailsPanels.SetActive(true);
                _hangarDetailsPanel.gameObject.SetActive(true);
            }
            else
            {
                _hangarDetailsPanel.gameObject.SetActive(false);
            }
            return;
        }
        // When the actions menu isn't open
        else
        {
            // The tail text is set before the toggles are reset and the lock button is initialized
            // for the selected entity.
            _toggleState.AircraftActionsMenuIsOpen = true;
            _aircraftActionsMenu.gameObject.SetActive(true);
            _aircraftActionsMenu.SetRemoveToggleText();
            SetTailText();
            _aircraftActionsMenu.ResetToggles();
            _aircraftActionsMenu.InitializeLockButton();
        }
    }

    private void SetTailText()
    {
        // Aircraft show their tail and facilities show nameA. Other entity types leave the
        // previous text in place.
        if (SelectedEntityView.userEntity is UserAircraft)
            _aircraftActionsMenu.TailNumber.text = SelectedEntityView.userEntity.tail;

        if (SelectedEntityView.userEntity is UserFacility)
        {
            var facility = SelectedEntityView.userEntity as UserFacility;
            _aircraftActionsMenu.TailNumber.text = facility.nameA;
        }
    }

    public void OnChanged_Entity(EntityView entity)
    {
        Debug.Log(string.Format("FHC SELECTED DATE: {0}", SelectedDate));
        UpdateEntity(entity.userEntity);
        // A facility ID of 0 on SelectedDate is taken to mean the entity is in no facility that
        // day. Its view is destroyed, and if it was selected, the selection is cleared through
        // OnSelect_Entity, which also resets the menu toggles and refreshes the hangar details.
        if (entity.userEntity.GetFacilityID(SelectedDate) == 0)
        {
            Destroy(entity.gameObject);
            if (SelectedEntityView == entity)
                OnSelect_Entity(null);
        }
    }
    
    #region Buttons

    /// <summary>
    /// Users without TruTow permission get an info dialog and nothing else changes.
    /// </summary>
    public void OnClick_TruTow()
    {
        if (!UserProfile.currentUser.HasPermission(UserPermission.TruTow))
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Your access level does not include TruTow.", "OK", null);
            return;
        }

        bool closeTT = false;

        // closeTT becomes true when any aircraft view shows a red reticle.
        foreach (var av in _facilityRenderer.aircraftViews)
        {
            if (av.redReticle)
            {
                closeTT = true;
            }
        }

        _truTowActive = _toggleTruTow.isOn;
        if (_truTowActive) _toggleTruTow.isOn = true;

        // The TruTow dialog follows the toggle only while some red reticle exists. Otherwise it
        // keeps its current visibility.
        if (closeTT){
            _truTowDialog.SetActive(_truTowActive);
        }

        // The choice is saved to preferences on every click and then applied to each aircraft
        // view.
        UserProfile.currentUser.userPrefs.TruTowEnabled = _truTowActive;
        UserProfile.currentUser.userPrefs.SavePreferences();

        foreach (var av in _facilityRenderer.aircraftViews)
        {
            av.SetTruTow(_toggleTruTow.isOn);
        }

        _facilityTopPanel.UpdateToggles();
    }


    public void OnClick_Collision()
    {
        // Switching on without CAD permission shows a dialog, reverts the toggle, and stops before
        // the renderer is touched. Switching off needs no permission.
        if (_toggleCollisionAvoidance.isOn && !UserProfile.currentUser.HasPermission(UserPermission.CAD))
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Your access level does not include CAD (Collision Avoidance and Detection).", "OK", null);
            _toggleCollisionAvoidance.isOn = false;
            return;
        }

        // The renderer flag follows the toggle. Only the selected view's collision outline is
        // shown or hidden here.
        _facilityRenderer.detectCollisions = _toggleCollisionAvoidance.isOn;
        if (_facilityRenderer.detectCollisions)
        {
            if (_facilityRenderer.m_SelectedEntityView != null)
            {
                Debug.Log("HERE");
                _facilityRenderer.m_SelectedEntityView.ShowCollisionOutline();
            }
            Debug.Log("Turning on Collisions");
        }
        else if(_facilityRenderer.m_SelectedEntityView != null)
        {
            _facilityRenderer.m_SelectedEntityView.m_CollisionOutline.gameObject.SetActive(false);
            Debug.Log("Turning off Collisions");
        }

        // The analytics event is recorded only when collision avoidance is switched on.
        if (_toggleCollisionAvoidance.isOn)
        {
            TeldelixAnalytics.TrackUsedFeature(TeldelixAnalytics.Feature.CAD);
        }
    }
    #endregion

    /// <summary>
    /// Matches by tail. There is no break, so the last match in m_ConsolidatedEntities wins, and no
    /// match leaves SelectedEntityView unchanged. OnSelect_Entity is not called, so the tail bar
    /// and menu are not updated.
    /// </summary>
    public void SelectPriorAircraft()
    {
        foreach (var aircraft in _facilityRenderer.m_ConsolidatedEntities)
        {
            if (aircraft.userEntity.tail == _previousAircraftTail)
            {
                SelectedEntityView = aircraft;
                SelectedEntityView.RefreshColor();
            }
        }
    }

}
