/*
 * Runs the facility screen. Start and RefreshFacilityScreen fill two list boxes from the current
 * user's facilities: hangars go in one, all other types in the other. Picking an item runs a
 * chain: the facility is fetched, then aircraft and background images download behind a progress
 * dialog, then InitializeFacility sets up the renderer and the top panel. Renderer callbacks feed
 * OnSelect_Entity and OnChanged_Entity. Edits are queued as web requests when the user has write
 * access. Otherwise they are flagged, so the next facility switch asks for confirmation.
 * CurrentUserFacility, SelectedEntityView and the _toggleState flags are shared by every handler
 * and decide which right-panel elements are visible.
 */
using Data;
using Data.Config;
using Data.Json;
using Data.User;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Generic;
using Utility;

public class FacilityController : MonoBehaviour
{
    #region PUBLIC_PROPERTIES

    /// <summary>
    /// Re-read from the clock on every access, so each use gets the current local time rather than
    /// a stored date.
    /// </summary>
    public DateTime SelectedDate => DateTime.Now;

    #endregion

    #region PRIVATE_VARIABLES

    [Space]
    [Header("Prefabs")]
    [SerializeField] private GameObject _prefabListBoxTextItem;
    [SerializeField] private GameObject _prefabListBox_FacilityFolder;

    [Space]
    [Header("Toggles")]
    [SerializeField] private ToggleGroup _facilitiesToggleGroup;

    [Space]
    [Header("Panels")]
    [SerializeField] private FacilitiesTopPanel _facilityTopPanel;
    [SerializeField] public HangarDetailsPanel _hangarDetailsPanel;
    [SerializeField] public GameObject _aircraftActionsMenu;
    [SerializeField] private GameObject _aircraftDetailsMenu;
    [SerializeField] public GameObject _facilityRightPanelControls;
    [SerializeField] private GameObject _obstacleDetailsPanel;
    [SerializeField] private GameObject _panelClosed;

    [Space]
    [Header("Buttons")]
    [SerializeField] private GameObject _expandRightPanelButton;
    [SerializeField] private GameObject _collapseRightPanelButton;

    [Space]
    [SerializeField] private UserInterface.Generic.ListBox _listBoxFacilities;
    [SerializeField] private UserInterface.Generic.ListBox _listBoxRamps;
    /// <summary>
    /// Its selection callback is OnSelect_Ramp, which hides this list again after moving an entity.
    /// </summary>
    [SerializeField] private UserInterface.Generic.ListBox _rampList;
    [SerializeField] private Transform _facilityViewContainer;
    [SerializeField] private FacilityRenderer _facilityRenderer;
    /// <summary>
    /// Shared flag object recording which right-side panels and menus are open. Open, Close,
    /// CloseMenus and the selection handlers read and write it to keep buttons and panels
    /// consistent.
    /// </summary>
    [SerializeField] public CurrentToggleState _toggleState;
    [SerializeField] private FacilitiesBottomPanelController _bottomPanelController;
    /// <summary>
    /// Same component type as _facilityTopPanel. InitializeFacility uses this one for the
    /// safety-zone toggle and the other for TruTow and label visibility.
    /// </summary>
    [SerializeField] private FacilitiesTopPanel _facilityTopScript;
    /// <summary>
    /// Popup of "None" plus eligible ramps. It is rebuilt by PopulateRampsList, toggled by
    /// OnClick_Place, and hidden by Close.
    /// </summary>
    [SerializeField] private UserInterface.Generic.ListBox _placeOnRampList;
    [SerializeField] private FacilityScaler _facilityScaler;
    [SerializeField] private GameObject _waterMark;
    [SerializeField] private TMP_Text _facilityTextNameA;
    [SerializeField] private TMP_Text _facilityTextNameB;
    [SerializeField] private TMP_Text _facilityScreenName;
    [SerializeField] private Button _saveHangarButton;
    [SerializeField] private Button _saveAircraftButton;

    /// <summary>
    /// Set when an aircraft or obstacle edit could not be sent for lack of write access.
    /// ClearSelectedFacility clears both flags, and TryAlertChangesWillNotBeSaved reads them to
    /// choose its warning.
    /// </summary>
    private bool _willDiscardChanges_Aircraft = false;
    private bool _willDiscardChanges_Obstacles = false;

    [Header("Colors")]
    [SerializeField] private Color _listBoxItemBackgroundColor = new Color((240f/255f), (240f/255f), (252f/255f), 1f);
    [SerializeField] private Color _listBoxHangarTextColor = new Color((0f/255f), (0f/255f), (127.5f/255f), 1f);
    [SerializeField] private Color _listBoxRampTextColor = new Color((160f/255f), (0f / 255f), (0f / 255f), 1f);
    [SerializeField] private Color _listBoxFleetTextColor = new Color((0f / 255f), (0f / 255f), (127.5f / 255f), 1f);

    #endregion

    #region MONO_BEHAVIOUR
    /// <summary>
    /// Facility whose layout is shown, or null when nothing is picked. OnSelect_Facility sets it
    /// from the list item's userData, and Open re-fetches it when it is non-null.
    /// </summary>
    public UserFacility CurrentUserFacility;
    /// <summary>
    /// Entity view currently picked in the renderer, or null. OnSelect_Entity assigns it;
    /// SelectEntityViewByAircraftID sets it directly, without running the menu and panel updates.
    /// </summary>
    public EntityView SelectedEntityView;

    /// <summary>
    /// Created in OnGetFacilityComplete and closed in OnGetFacilityImagesComplete once the download
    /// callback fires.
    /// </summary>
    private ProgressDialog _progressDialog;

    private void Awake()
    {
        // Both facility lists share one handler, which then clears the toggles of whichever list
        // the picked facility does not belong to.
        _listBoxFacilities.onSelectedItemCB += OnSelect_Facility;
        _listBoxRamps.onSelectedItemCB += OnSelect_Facility;
        _rampList.onSelectedItemCB += OnSelect_Ramp;

        _facilityRenderer.onSelectedEntityCB += OnSelect_Entity;
        _facilityRenderer.onChangedEntityCB += OnChanged_Entity;
        _facilityRenderer.SetSnapshotDate(DateTime.Now);

        // Every active toggle is switched off and the group is then forced off with notifications
        // sent, so the screen starts with no facility selected.
        foreach (Toggle toggle in _facilitiesToggleGroup.ActiveToggles())
        {
            toggle.isOn = false;
        }
        _facilitiesToggleGroup.SetAllTogglesOff(true);

        CurrentUserFacility = null;
    }

    private void OnFetchProfileComplete()
    {
        PopulateFacilitiesList();
    }

    /// <summary>
    /// Always clears the renderer first. If MenuResize is set, it rebuilds the right-panel buttons
    /// from the toggle flags and consumes the flag. Otherwise it re-fetches the current facility,
    /// which leads through OnGetFacilityComplete to a fresh image download and InitializeFacility.
    /// </summary>
    public void Open()
    {
        _facilityRenderer.Clear();

        _toggleState.AircraftDetailsPanelOpen = false;
        _aircraftDetailsMenu.SetActive(false);

        if (_toggleState.MenuResize)
        {

            // When facility details were open before the resize, the expanded panel is restored
            // with the hangar save button visible and the aircraft save button hidden.
            if (_toggleState.FacilityDetailsOpen)
            {
                _hangarDetailsPanel.gameObject.SetActive(true);
                _toggleState.FacilityRightPanelExpanded = true;
                _expandRightPanelButton.gameObject.SetActive(false);
                _collapseRightPanelButton.gameObject.SetActive(true);
                _panelClosed.SetActive(false);
                _saveHangarButton.gameObject.SetActive(true);
                _saveAircraftButton.gameObject.SetActive(false);
            }
            else
            {
                _hangarDetailsPanel.gameObject.SetActive(false);

                if (_toggleState.FacilityRightPanelExpanded)
                {
                    _collapseRightPanelButton.SetActive(true);
                    _expandRightPanelButton.SetActive(false);
                }
            }

            _toggleState.MenuResize = false;
        }
        else
        {
            if (CurrentUserFacility != null)
            {
                UserProfile.currentUser.GetUserFacility(CurrentUserFacility.id, this, OnGetFacilityComplete, OnGetFacilityComplete);
            }
        }

        _aircraftActionsMenu.SetActive(false);
        _toggleState.AircraftActionsMenuIsOpen = false;
    }

    /// <summary>
    /// MenuResize marks a close caused by a layout resize. During it the selected facility,
    /// renderer contents and name labels are kept; in a normal close they are dropped.
    /// </summary>
    public void Close()
    {
        _listBoxFacilities.resetItemToggles();
        _listBoxRamps.resetItemToggles();

        if (!_toggleState.MenuResize)
        {
            ClearSelectedFacility();
            _facilityRenderer.Clear();
        }

        _aircraftDetailsMenu.SetActive(false);
        _toggleState.AircraftDetailsPanelOpen = false;
        CloseMenus();

        if (!_toggleState.MenuResize)
        {
            _facilityTextNameA.text = string.Empty;
            _facilityTextNameA.gameObject.SetActive(false);
            _facilityTextNameB.text = string.Empty;
            _facilityTextNameB.gameObject.SetActive(false);
        }
        _placeOnRampList.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
    }

    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// Completion handler for GetUserFacility. It returns early when logged out. Otherwise it
    /// gathers one download request per user aircraft, plus the facility background if one exists.
    /// The downloader's callback runs OnGetFacilityImagesComplete, so InitializeFacility waits
    /// until every image request finishes.
    /// </summary>
    private void OnGetFacilityComplete()
    {
        if (UserProfile.currentUser.isLoggedIn == false)
        {
            return;
        }

        _progressDialog = ProgressDialog.Create("Downloading Images...");

        List<Systems.Networking.ImageDownloader.Request> imagesToDownload = AppData.GetPlaneImageRequests(Data.User.UserProfile.currentUser.userAircraft.ToArray());

        if (CurrentUserFacility.hasBackground)
        {
            imagesToDownload.Add(CurrentUserFacility.backgroundMeta.GetDownloadRequestData());
        }

        Systems.Networking.ImageDownloader downloader = new Systems.Networking.ImageDownloader(imagesToDownload.ToArray(), CoroutineBehaviour.instance, imageDownloader => OnGetFacilityImagesComplete());
        downloader.DownloadImages();

        // The dialog is bound to the downloader after DownloadImages starts, so it reports on that
        // running download.
        _progressDialog.SetProgress(downloader);

        // An open aircraft or obstacle details panel keeps the hangar details hidden. Otherwise
        // hangar details become the visible right panel and both entity-detail flags are cleared.
        if (_toggleState.AircraftDetailsPanelOpen || _toggleState.ObstaclesDetailsPanelOpen == true)
        {
            _hangarDetailsPanel.gameObject.SetActive(false);
        }
        else
        {
            _hangarDetailsPanel.gameObject.SetActive(true);
            _hangarDetailsPanel._saveButton.gameObject.SetActive(true);
            _toggleState.FacilityRightPanelExpanded = true;
            _toggleState.FacilityDetailsOpen = true;
            _toggleState.AircraftDetailsPanelOpen = false;
            _toggleState.ObstaclesDetailsPanelOpen = false;
        }
    }

    public void InitializeFacility()
    {
        // Snapshot time is truncated to the hour, e.g. 14:37:12 becomes 14:00:00 on the same day.
        // A failed renderer initialization is only logged here.
        var snapshotDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, SelectedDate.Hour, 0, 0);
        if (!_facilityRenderer.Initialize(CurrentUserFacility, snapshotDate))
        {
            Debug.Log("SHOW ERROR INVALID HIERARCHY");
        }

        // Ramps turn the safety-zone toggle off; every other facility type turns it on.
        if (CurrentUserFacility.type == UserFacility.FacilityType.Ramp)
        {
            _facilityTopScript.TurnOffSafetyZoneToggle();
        }
        else
        {
            _facilityTopScript.TurnOnSafetyZoneToggle();
        }

        string watermark = BuildConfig.current.watermarkSubText;
        // Each placeholder gets a dimension converted from feet into the user's unit, formatted
        // "0.##". For example, 120.456 becomes "120.46" and 80 becomes "80".
        watermark = watermark.Replace("{width}", Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(CurrentUserFacility.GetWidth()).ToString("0.##"));
        watermark = watermark.Replace("{depth}", Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(CurrentUserFacility.GetHeight()).ToString("0.##"));
        UserFacility.Segment.Door[] doors = CurrentUserFacility.GetDoors();

        if (doors.Length > 0)
        {
            // The main door is the first door flagged isMainDoor, falling back to the first door.
            // With no doors, the door placeholders are replaced with empty text.
            int mainDoorIndex = Array.FindIndex(doors, d => d.isMainDoor);
            if (mainDoorIndex < 0)
            {
                mainDoorIndex = 0;
            }

            UserFacility.Segment.Door mainDoor = doors[mainDoorIndex];
            watermark = watermark.Replace("{door-width}", Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(mainDoor.dimension).ToString("0.##"));
            watermark = watermark.Replace("{door-height}", Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(mainDoor.height).ToString("0.##"));
        }
        else
        {
            watermark = watermark.Replace("{door-width}", "");
            watermark = watermark.Replace("{door-height}", "");
        }

        // Turns a literal backslash-n sequence in the configured text into a real line break.
        watermark = watermark.Replace("\\n", "\n");
        
        // With TruTow permission and preference on, the top panel's TruTow click handler is
        // invoked as if the user had clicked it.
        if (UserProfile.currentUser.HasPermission(UserPermission.TruTow) && UserProfile.currentUser.userPrefs.TruTowEnabled && Data.User.UserProfile.currentUser.userPrefs.TruTowEnabled)
        {
            _facilityTopPanel.OnClick_TruTow();
        }
        // Label visibility is applied only for facilities with a nonzero id, and only when the
        // user prefers display labels.
        if(UserProfile.currentUser.userPrefs.showDisplayLabels && CurrentUserFacility.id != 0)
        {
            _facilityTopPanel.SetEntityLabelVisibility(_facilityTopPanel.ShowNameLabels);
        }
        _hangarDetailsPanel.RefreshDetails(CurrentUserFacility);
    }

    /// <summary>
    /// An id of 0 means no aircraft and selects nothing. Every consolidated entity with a matching
    /// id is assigned and tinted cyan (0, 1, 1, 1), so with duplicates the last match stays
    /// selected.
    /// </summary>
    private void SelectEntityViewByAircraftID(uint aircraftID)
    {
        if (aircraftID == 0)
        {
            return;
        }

        foreach (EntityView view in _facilityRenderer.m_ConsolidatedEntities)
        {
            if (view.userEntity.id == aircraftID)
            {
                SelectedEntityView = view;
                SelectedEntityView.m_EntityRenderer.color = new Color(0f, 1f, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Clears the renderer and rebuilds both facility lists from the user's current facilities.
    /// CurrentUserFacility is left unchanged.
    /// </summary>
    public void RefreshFacilityScreen()
    {
        _facilityRenderer.Clear();
        PopulateFacilitiesList();

    }

    #endregion

    #region PRIVATE_METHODS
    /// <summary>
    /// Restores interaction on the parent canvas group, which OnSelect_Facility disabled, then
    /// closes the dialog and builds the facility view.
    /// </summary>
    private void OnGetFacilityImagesComplete()
    {
        GetComponentInParent<CanvasGroup>().interactable = true;

        _progressDialog.Close();
        InitializeFacility();
    }

    /// <summary>
    /// Runs behind TryAlertChangesWillNotBeSaved, so unsent aircraft or obstacle edits prompt
    /// first; declining leaves the current selection intact. The old selection is cleared before
    /// the new facility is assigned, which also resets the discard flags. Input stays blocked until
    /// the image download completes.
    /// </summary>
    public void OnSelect_Facility(ListBoxItem item)
    {
        TryAlertChangesWillNotBeSaved(() =>
        {
            ClearSelectedFacility();
            CurrentUserFacility = (UserFacility)item.userData;
            this.GetComponentInParent<CanvasGroup>().interactable = false;
            UserProfile.currentUser.GetUserFacility(CurrentUserFacility.id, this, OnGetFacilityComplete, OnGetFacilityComplete);

            // Passing false clears the other list's toggles without sending toggle notifications.
            if (CurrentUserFacility.type == UserFacility.FacilityType.Hangar)
            {
                _listBoxRamps.GetComponent<ToggleGroup>().SetAllTogglesOff(false);
            }
            else
            {
               _listBoxFacilities.GetComponent<ToggleGroup>().SetAllTogglesOff(false);
            }

            _aircraftActionsMenu.gameObject.SetActive(false);
            _aircraftActionsMenu.GetComponent<AircraftActionsMenu>().ResetToggles();
            _panelClosed.gameObject.SetActive(false);
            _expandRightPanelButton.gameObject.SetActive(false);
            _collapseRightPanelButton.gameObject.SetActive(true);
            _toggleState.FacilityRightPanelExpanded = true;
            // Recorded as expanded so that CloseMenus and ToggleAircraftActionsMenu reopen the
            // hangar details panel when entity menus close.
            _toggleState.rightPanelExpandedPriorToViewingDetails = true;

            _toggleState.FacilityDetailsOpen = true;
            _hangarDetailsPanel.gameObject.SetActive(true);
        

            _aircraftDetailsMenu.gameObject.SetActive(false);
            _aircraftActionsMenu.gameObject.SetActive(false);

            _saveAircraftButton.gameObject.SetActive(false);
            _saveHangarButton.gameObject.SetActive(true);
            _facilityScreenName.text = CurrentUserFacility.nameA + " " + CurrentUserFacility.nameB;
        });
    }

    /// <summary>
    /// Does nothing without a facility or when its id is 0. If the selected entity is an aircraft
    /// or obstacle, the as-cast yields null and the popup only flips visibility without being
    /// rebuilt. Otherwise the click toggles the popup: a visible one hides, and a hidden one is
    /// rebuilt for that facility and shown.
    /// </summary>
    public void OnClick_Place()
    {
        if(CurrentUserFacility == null)
        {
            return;
        }
        if(CurrentUserFacility.id == 0)
        {
            return;
        }
        UserFacility selectedFacility = (SelectedEntityView != null) ? SelectedEntityView.userEntity as UserFacility : CurrentUserFacility;

        if (selectedFacility != null)
        {
            if (_placeOnRampList.gameObject.activeSelf)
            {
                _placeOnRampList.gameObject.SetActive(false);
                return;
            }
            PopulateRampsList(selectedFacility);
            _placeOnRampList.gameObject.SetActive(true);

            
        }
        else
        {
            _placeOnRampList.gameObject.SetActive(!_placeOnRampList.gameObject.activeSelf);

        }
    }

    /// <summary>
    /// The first entry is a "None" placeholder with 12 empty segments. After it come the user's
    /// Ramp facilities, excluding the selected facility itself and anything descending from it as
    /// of now. This keeps a facility from being offered a place inside its own subtree.
    /// </summary>
    private void PopulateRampsList(UserFacility selectedFacility)
    {
        _placeOnRampList.Clear();
        UserFacility noneItem = new UserFacility();
        noneItem.nameA = "None";
        noneItem.nameB = string.Empty;
        noneItem.segments = new UserFacility.Segment[12];
        for (int i = 0; i < noneItem.segments.Length; ++i)
        {
            noneItem.segments[i] = new UserFacility.Segment();
        }
        _placeOnRampList.AddItem(CreateFacilityItem(noneItem, 0));
        for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
        {
            UserFacility current = UserProfile.currentUser.userFacilities[i];

            if (current.id == selectedFacility.id)
            {
                continue;
            }
            if (current.IsDescendentOf(selectedFacility, DateTime.Now))
            {
                continue;
            }

            if (current.type == UserFacility.FacilityType.Ramp)
            {
                _placeOnRampList.AddItem(CreateFacilityItem(current, i + 1));
                Debug.Log("RAMP Name: " + current.nameA);
            }
        }
    }

    /// <summary>
    /// Moves the selected entity, or the current facility when nothing is selected, into the picked
    /// facility. Aircraft must pass the door check first, using wingspan for both horizontal
    /// extents and tail height vertically. A failed check shows a dialog and changes nothing.
    /// </summary>
    private void OnSelect_Ramp(ListBoxItem item)
    {
        UserEntity selectedUserEntity = (SelectedEntityView != null) ? SelectedEntityView.userEntity : CurrentUserFacility;

        UserFacility targetFacility = item.userData as UserFacility;

        if (selectedUserEntity is UserAircraft)
        {
            AircraftModel aircraftModel = (selectedUserEntity as UserAircraft).aircraftModel;

            if (targetFacility.CanFitThroughDoor(new Vector3(aircraftModel.wingspan, aircraftModel.wingspan, aircraftModel.tailHeight)) == false)
            {
                InfoDialog.Create(AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.", "OK");
                return;
            }
        }

        // The entity gets a new snapshot at the target's bounds centre with rotation 0, and its
        // snapshots in the current facility are removed. Without Hangar4caster the snapshot is
        // dated today at midnight; with it, today at the current hour, e.g. 14:37 gives 14:00.
        if(UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster) == false)
        {
            selectedUserEntity.SetSnapshot(DateTime.Today, targetFacility.id, targetFacility.GetBounds().center, 0f);
            selectedUserEntity.RemoveSnapshotsForFacility(CurrentUserFacility.id);
        }
        else
        {
            DateTime now = DateTime.Today + new TimeSpan(DateTime.Now.Hour, 0, 0);
            selectedUserEntity.SetSnapshot(now, targetFacility.id, targetFacility.GetBounds().center, 0f);
            selectedUserEntity.RemoveSnapshotsForFacility(CurrentUserFacility.id);
        }


        UpdateEntity(selectedUserEntity);

        // The moved entity's view is destroyed and the selection cleared; Refresh then rebuilds
        // the scene, and a false result shows the hierarchy error.
        if (SelectedEntityView != null)
        {
            Destroy(SelectedEntityView.gameObject);
            OnSelect_Entity(null);
        }

        if (_facilityRenderer.Refresh() == false)
        {
            ShowError_InvalidHierarchy();
        }

        _rampList.gameObject.SetActive(false);
        _hangarDetailsPanel.RefreshDetails(CurrentUserFacility);
    }

    private void ShowError_InvalidHierarchy()
    {
        InfoDialog.Create(AppConstants.errorPrefix + "Cannot view facility.\nA child facility contains this facility. Change this facility's parent to continue.", "OK");
    }

    /// <summary>
    /// Called by the renderer after an entity is edited. The change is queued for saving first. If
    /// the entity no longer belongs to any facility at the current time (facility id 0), its view
    /// is destroyed and, if selected, the selection is cleared.
    /// </summary>
    public void OnChanged_Entity(EntityView entity)
    {
        UpdateEntity(entity.userEntity);

        if (entity.userEntity.GetFacilityID(SelectedDate) == 0)
        {
            Destroy(entity.gameObject);
            if (SelectedEntityView == entity)
            {
                OnSelect_Entity(null);
            }
        }

    }

    /// <summary>
    /// Dispatches on the runtime type: facilities go to UpdateFacility, aircraft and obstacles to
    /// their own updaters. Any other entity type sends nothing.
    /// </summary>
    public void UpdateEntity(UserEntity userEntity)
    {
        if (userEntity is UserFacility)
        {
            UpdateFacility(userEntity as UserFacility);
        }

        if (userEntity is UserAircraft)
        {
            UpdateAircraft(userEntity as UserAircraft);
        }
        else if (userEntity is UserObstacle)
        {
            UpdateObstacle(userEntity as UserObstacle);
        }
    }

    /// <summary>
    /// Without aircraft write access nothing is sent, and the flag makes the next facility switch
    /// warn that changes will be lost. Otherwise a one-item request is queued for
    /// updateAircraft.php.
    /// </summary>
    public void UpdateAircraft(UserAircraft userAircraft)
    {
        if (UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft) == false)
        {
            _willDiscardChanges_Aircraft = true;
            return;
        }

        ModifyUserAircraftRequest request = new ModifyUserAircraftRequest(new UserAircraft[] { userAircraft });
        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", request));
    }

    /// <summary>
    /// Batch form: every aircraft in the array goes in a single queued request under the same
    /// access rule.
    /// </summary>
    public void UpdateAircraft(UserAircraft[] userAircraft)
    {
        if (UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft) == false)
        {
            _willDiscardChanges_Aircraft = true;
            return;
        }

        ModifyUserAircraftRequest request = new ModifyUserAircraftRequest(userAircraft);
        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", request));
    }

    /// <summary>
    /// Same pattern as UpdateAircraft, but for obstacles, with the obstacle flag and
    /// updateObstacle.php.
    /// </summary>
    public void UpdateObstacle(UserObstacle userObstacle)
    {
        if (UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles) == false)
        {
            _willDiscardChanges_Obstacles = true;
            return;
        }

        ModifyUserObstacleRequest request = new ModifyUserObstacleRequest(new UserObstacle[] { userObstacle });
        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateObstacle.php", request));
    }

    public void UpdateObstacles(UserObstacle[] userObstacles)
    {
        if (UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles) == false)
        {
            _willDiscardChanges_Obstacles = true;
            return;
        }

        ModifyUserObstacleRequest request = new ModifyUserObstacleRequest(userObstacles);
        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateObstacle.php", request));
    }

    /// <summary>
    /// Without facility write access it returns silently; no flag is set, so facility edits never
    /// trigger the discard warning.
    /// </summary>
    public void UpdateFacility(UserFacility userFacility)
    {
        if (UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities) == false)
        {
            return;
        }

        ModifyUserFacilityRequest request = new ModifyUserFacilityRequest(new UserFacility[] { userFacility });
        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateFacility.php", request));
    }

    public void UpdateFacilities(UserFacility[] userFacilities)
    {
        if (UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities) == false)
        {
            return;
        }

        ModifyUserFacilityRequest request = new ModifyUserFacilityRequest(userFacilities);
        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateFacility.php", request));
    }

    /// <summary>
    /// Resets the renderer, the current facility and both discard flags. OnSelect_Entity(null) then
    /// closes entity menus and clears the bottom-panel tail text.
    /// </summary>
    private void ClearSelectedFacility()
    {
        _facilityRenderer.Clear();
        CurrentUserFacility = null;
        _willDiscardChanges_Aircraft = false;
        _willDiscardChanges_Obstacles = false;

        OnSelect_Entity(null);
    }

    /// <summary>
    /// Menus are closed and panels reset only when the selection actually changes. Re-selecting the
    /// same view just refreshes the tail text. The details panel follows
    /// FacilityRightPanelExpanded, which CloseMenus has just set.
    /// </summary>
    public void OnSelect_Entity(UserInterface.Facility.EntityView view)
    {
        string selectedTailText = "";

        if (SelectedEntityView != view)
        {
            CloseMenus();

            _aircraftActionsMenu.GetComponent<AircraftActionsMenu>().ResetToggles();
            _hangarDetailsPanel.RefreshDetails(CurrentUserFacility);

            if (_toggleState.FacilityRightPanelExpanded)
            {
                _hangarDetailsPanel.gameObject.SetActive(true);
            }
            else
            {
                _hangarDetailsPanel.gameObject.SetActive(false);
            }
        }

        SelectedEntityView = view;

        // Unity's object-to-bool conversion is used here, so a destroyed view counts as no
        // selection and produces empty tail text.
        if (SelectedEntityView)
        {
            selectedTailText = SelectedEntityView.gameObject.name;
        }
        _bottomPanelController.UpdateTailHangarTextField(selectedTailText);
    }

    /// <summary>
    /// Chooses a warning from the two flags: both set gives a generic message, one set gives a
    /// specific one. With neither set, the continuation runs immediately. Otherwise it runs only if
    /// the user confirms the dialog; cancelling runs nothing and leaves the flags set.
    /// </summary>
    private void TryAlertChangesWillNotBeSaved(System.Action onContinueCB)
    {
        string message = null;
        if (_willDiscardChanges_Aircraft && _willDiscardChanges_Obstacles)
        {
            message = "Your changes will be discarded.";
        }
        else if(_willDiscardChanges_Aircraft)
        {
            message = "Your changes to aircraft will be discarded.";
        }
        else if (_willDiscardChanges_Obstacles)
        {
            message = "Your changes to obstacles will be discarded.";
        }
        else
        {
            onContinueCB();
            return;
        }

        ConfirmDialog.Create(AppConstants.infoPrefix + message, "OK", (bool didConfirm) =>
        {
            if (didConfirm)
            {
                onContinueCB();
            }
        });
    }

    /// <summary>
    /// The facility is stored in userData, where OnSelect_Facility and OnSelect_Ramp read it back.
    /// Every item's toggle joins _facilitiesToggleGroup.
    /// </summary>
    private ListBoxItem CreateFacilityItem(UserFacility userFacility, int itemIndex)
    {
        ListBoxItem item = ListBoxItem.Create(_prefabListBoxTextItem, userFacility.nameA, userFacility.nameB);

        item.userData = userFacility;

        item.Toggle.group = _facilitiesToggleGroup;

        return item;
    }

    /// <summary>
    /// With no entity selected, every entity menu is closed and the right panel is restored to its
    /// expanded or collapsed state from rightPanelExpandedPriorToViewingDetails. With a selection,
    /// the click toggles the actions menu. Closing restores the hangar panel. Opening fills the
    /// title text and resets the menu's toggles and lock button.
    /// </summary>
    public void ToggleAircraftActionsMenu()
    {
        AircraftActionsMenu actionsMenu = _aircraftActionsMenu.GetComponent<AircraftActionsMenu>();

        if (SelectedEntityView == null)
        {
            _aircraftActionsMenu.gameObject.SetActive(false);
            _aircraftDetailsMenu.SetActive(false);
            _obstacleDetailsPanel.SetActive(false);
            _toggleState.AircraftActionsMenuIsOpen = false;

            if (_toggleState.rightPanelExpandedPriorToViewingDetails == true)
            {
                _hangarDetailsPanel.gameObject.SetActive(true);
                _saveHangarButton.gameObject.SetActive(true);
                _saveAircraftButton.gameObject.SetActive(false);
                _expandRightPanelButton.gameObject.SetActive(false);
                _collapseRightPanelButton.gameObject.SetActive(true);
                _panelClosed.gameObject.SetActive(false);
                
            }
            else
            {
                _hangarDetailsPanel.gameObject.SetActive(false);
                _expandRightPanelButton.gameObject.SetActive(true);
                _collapseRightPanelButton.gameObject.SetActive(false);
                _panelClosed.gameObject.SetActive(true);
                _saveHangarButton.gameObject.SetActive(true);


            }
            return;
        }
        else
        {
            if (_aircraftActionsMenu.activeInHierarchy)
            {

                _aircraftActionsMenu.SetActive(false);
                _aircraftDetailsMenu.SetActive(false);
                _obstacleDetailsPanel.SetActive(false);
                _toggleState.AircraftActionsMenuIsOpen = false;

                if (_toggleState.rightPanelExpandedPriorToViewingDetails == true)
                {
                    _hangarDetailsPanel.gameObject.SetActive(true);
                    _saveHangarButton.gameObject.SetActive(true);
                    _saveAircraftButton.gameObject.SetActive(false);

                }
                else
                {
                    _hangarDetailsPanel.gameObject.SetActive(false);

                }
                return;
            }
            _toggleState.AircraftActionsMenuIsOpen = true;

            _aircraftActionsMenu.SetActive(true);
            _aircraftActionsMenu.GetComponent<AircraftActionsMenu>().SetRemoveToggleText();

            SetTailText();

            actionsMenu.ResetToggles();
            actionsMenu.InitializeLockButton();
        }
    }

    /// <summary>
    /// Requires a selected view, which its only caller here has already checked. The menu title
    /// shows the aircraft's tail, the obstacle's description, or the facility's nameA, depending on
    /// entity type.
    /// </summary>
    private void SetTailText()
    {
        if (SelectedEntityView.userEntity is UserAircraft)
        {
            _aircraftActionsMenu.GetComponent<AircraftActionsMenu>().TailNumber.text = SelectedEntityView.userEntity.tail.ToString();
        }
        if (SelectedEntityView.userEntity is UserObstacle)
        {
            UserObstacle userObstacle = SelectedEntityView.userEntity as UserObstacle;
            _aircraftActionsMenu.GetComponent<AircraftActionsMenu>().TailNumber.text = userObstacle.description.ToString();
        }
        if (SelectedEntityView.userEntity is UserFacility)
        {
            UserFacility userFacility = SelectedEntityView.userEntity as UserFacility;
            _aircraftActionsMenu.GetComponent<AircraftActionsMenu>().TailNumber.text = userFacility.nameA.ToString();
        }
    }

    #endregion

    private void Start()
    {
        PopulateFacilitiesList();
    }

    /// <summary>
    /// Hangar facilities fill _listBoxFacilities. Every other type, ramps included, fills
    /// _listBoxRamps. Both lists are cleared first, so repeated calls do not duplicate items.
    /// </summary>
    public void PopulateFacilitiesList()
    {
        _listBoxRamps.Clear();
        _listBoxFacilities.Clear();

        for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
        {
            UserFacility current = UserProfile.currentUser.userFacilities[i];

            if (current.type == UserFacility.FacilityType.Hangar)
            {
                _listBoxFacilities.AddItem(CreateFacilityItem(current, i));
            }
            else
            {
                _listBoxRamps.AddItem(CreateFacilityItem(current, i));
            }
        }
    }

    /// <summary>
    /// Hides every entity menu and clears their flags. FacilityRightPanelExpanded is then copied
    /// from rightPanelExpandedPriorToViewingDetails, and the expand/collapse buttons and
    /// closed-panel placeholder are set to match it.
    /// </summary>
    public void CloseMenus()
    {
        _aircraftActionsMenu.SetActive(false);
        _aircraftDetailsMenu.SetActive(false);
        _obstacleDetailsPanel.SetActive(false);
        _saveAircraftButton.gameObject.SetActive(false);
        _saveHangarButton.gameObject.SetActive(true);
        _facilityRightPanelControls.SetActive(true);
        _toggleState.AircraftActionsMenuIsOpen = false;

        _toggleState.AircraftDetailsPanelOpen = false;
        _toggleState.ObstaclesDetailsPanelOpen = false;
        if (_toggleState.rightPanelExpandedPriorToViewingDetails == true)
        {
            _toggleState.FacilityRightPanelExpanded = true;
        }
        else
        {
            _toggleState.FacilityRightPanelExpanded = false;
        }

        if (!_toggleState.FacilityRightPanelExpanded)
        {
            _expandRightPanelButton.SetActive(true);
            _collapseRightPanelButton.SetActive(false);
            _panelClosed.SetActive(true);
            _saveAircraftButton.gameObject.SetActive(false);
        }
        else
        {
            _expandRightPanelButton.SetActive(false);
            _collapseRightPanelButton.SetActive(true);
            _panelClosed.SetActive(false);
            _hangarDetailsPanel.gameObject.SetActive(true);
        }

    }
}
