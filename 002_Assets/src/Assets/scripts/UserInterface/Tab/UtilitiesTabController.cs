/*
 * Runs a tab that lists the current user's facilities, shows one for viewing or editing, and sends
 * creates, updates, copies and deletes to web endpoints. Opening the tab clears the selection,
 * locks the parent canvas group and fetches preferences, facilities and obstacles; the callback
 * unlocks it and fills the list box. A list click, a shape pick for a new facility and the Edit
 * button all go through SetSelectedFacility, which fills the inputs, keeps the chosen facility in
 * m_CurrentFacility and builds a separate working UserFacility in m_ModifiedFacility. Input
 * changes flow through ApplyDataFromUI into that working instance, and RefreshUI then updates the
 * preview button and the read-only dimension fields. Each server call locks the canvas group,
 * waits for the request queue to empty, sends, unlocks, and rebuilds the list on success.
 */
using Data.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.User;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UserInterface.Dialogs;
using UserInterface.Generic;

namespace UserInterface.Tab
{
    public class UtilitiesTabController : TabController
    {
        /// <summary>
        /// Background for even-indexed rows in the facility list; odd rows get white, so the rows
        /// alternate.
        /// </summary>
        [SerializeField] Color m_ItemColorCreatedBackground;
        /// <summary>
        /// Text colour for hangar rows; every other facility type gets the ramp colour below.
        /// </summary>
        [SerializeField] Color m_ListBoxHangarTextColor = new Color(0f, 0f, 0.5f, 1f);
        [SerializeField] Color m_ListBoxRampTextColor = new Color(0.627451f, 0f, 0f, 1f);
        [SerializeField] GameObject m_PrefabListBoxTextItem;
        [SerializeField] ListBox m_ListBoxFacilities;
        [SerializeField] InputField m_InputNameA, m_InputNameB, m_InputRate;
        /// <summary>
        /// One input per segment index; inputs past the facility's segment count have their parent
        /// hidden in SetSelectedFacility.
        /// </summary>
        [SerializeField] InputField[] m_InputDimensions;
        [SerializeField] Text[] m_txtDimensionMeasurementLabels;
        [SerializeField] InputField m_InputSafetyZoneWidth;
        /// <summary>
        /// Fixed pool of door rows filled in segment order; doors past the pool's length are not
        /// shown.
        /// </summary>
        [SerializeField] DoorEntryRow[] m_DoorRows;
        [SerializeField] GameObject m_ShapeTab;
        [SerializeField] GameObject m_FacilityTab;
        [SerializeField] GameObject m_DoorContainer;
        [SerializeField] Text m_txtDoorWidthLabel;
        [SerializeField] Text m_txtDoorHeightLabel;
        [SerializeField] Text m_txtSafetyZoneLabel;
        [SerializeField] LineRendererUI m_PreviewSegments, m_PreviewDoors;
        [SerializeField] Text m_txtFacilityNameA;
        [SerializeField] Text m_txtFacilityNameB;
        [SerializeField] Text m_openNotesButtonText;
        [SerializeField] Text m_generalNotesText;
        [SerializeField] Image m_DimensionPreview;
        [SerializeField] Button m_btnCreate, m_btnEdit, m_btnDelete, m_btnCopy, m_btnOpenNotes;
        [SerializeField] Animator m_PreviewButtonAnim;
        [SerializeField] Button m_btnPreview;
        [SerializeField] Toggle m_ToggleIsTypeHangar, m_ToggleIsTypeRamp;
        [SerializeField] Toggle m_ToggleNotesEnabled;
        [SerializeField] Help.HelpButton m_btnHelp;
        [SerializeField] UtilitiesDetailsPanel m_DetailsPanel;

        /// <summary>
        /// The facility passed to SetSelectedFacility, either the list's own instance or a freshly
        /// built new one; its id drives delete, and after a copy it is selected again.
        /// </summary>
        UserFacility m_CurrentFacility;
        /// <summary>
        /// Working instance built from m_CurrentFacility; all UI edits land here and this is what
        /// Save and Copy send. It is null when nothing is selected, which makes ApplyDataFromUI do
        /// nothing.
        /// </summary>
        UserFacility m_ModifiedFacility;
        /// <summary>
        /// Set true by Edit and by picking a shape, false by a list click; SetSelectedFacility
        /// reads it to choose interactability and whether to draw the preview at once.
        /// </summary>
        bool m_CanEditFacility;

        // For the Utilities panels: the facility being shown or edited (the copy that is saved), and whether it is a new one
        public UserFacility CurrentFacility { get { return m_ModifiedFacility; } }
        /// <summary>
        /// Id 0 marks a facility not yet stored on the server; OnClick_Save sends an update only
        /// when the id is positive.
        /// </summary>
        public bool IsCreatingNewFacility { get { return m_ModifiedFacility != null && m_ModifiedFacility.id == 0; } }

        /// <summary>
        /// Hides the whole tab for users without Utilities access, and wires list selection and
        /// door-row changes so every door edit is reapplied to the working facility.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (!UserProfile.currentUser.HasTabAccess(TabPermission.Utilities)) {
                gameObject.SetActive(false);
            }

            m_txtFacilityNameA.text = "";
            m_txtFacilityNameB.text = "";

            m_ListBoxFacilities.onSelectedItemCB += OnClick_UserFacility;

            foreach (var row in m_DoorRows) {
                row.OnChangedRowCB += ApplyDataFromUI;
            }
        }

        /// <summary>
        /// Clearing before the fetch keeps a stale selection from showing, and the canvas group
        /// stays locked until OnFetchProfileComplete runs.
        /// </summary>
        protected override void OnOpen()
        {
            base.OnOpen();

            ClearSelectedFacility();
            m_ListBoxFacilities.Clear();

            GetComponentInParent<CanvasGroup>().interactable = false;
            UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Preferences | UserProfile.DataType.Facilities | UserProfile.DataType.Obstacles);
        }

        void OnFetchProfileComplete()
        {
            GetComponentInParent<CanvasGroup>().interactable = true;
            // The door, safety-zone and dimension labels all show the unit symbol from the user's
            // preferences.
            m_txtDoorWidthLabel.text = "Width (" + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol() + ")";
            m_txtDoorHeightLabel.text = "Height (" + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol() + ")";
            m_txtSafetyZoneLabel.text = "Width (" + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol() + ")";
            foreach (var label in m_txtDimensionMeasurementLabels) {
                label.text = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
            }

            // Only Create is gated here; Edit, Delete and Copy are enabled when a list item is
            // clicked.
            var canEditFacilities = UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities);
            m_btnCreate.interactable = canEditFacilities;

            PopulateUserFacilityList();
        }

        /// <summary>
        /// Rows are added in the order of userFacilities, so a list index equals the index in that
        /// list; the save and update handlers rely on this when they select by IndexOf. Row 0 gets
        /// m_ItemColorCreatedBackground, row 1 white, row 2 the colour again.
        /// </summary>
        void PopulateUserFacilityList()
        {
            m_ListBoxFacilities.Clear();

            var i = 0;
            foreach (var facility in UserProfile.currentUser.userFacilities) {
                var listItem = ListBoxItem.Create(m_PrefabListBoxTextItem, facility.nameA, facility.nameB, null);
                var newTextColor = facility.type == UserFacility.FacilityType.Hangar ? m_ListBoxHangarTextColor : m_ListBoxRampTextColor;
                listItem.SetColor(newTextColor, i%2==0 ? m_ItemColorCreatedBackground : Color.white);
                listItem.userData = facility;
                m_ListBoxFacilities.AddItem(listItem);
                i++;
            }
        }

        /// <summary>
        /// A list click always resets m_CanEditFacility, so a picked facility opens read-only with
        /// its preview drawn.
        /// </summary>
        void OnClick_UserFacility(ListBoxItem item)
        {
            var canEditFacilities = UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities);
            m_btnEdit.interactable = canEditFacilities;
            m_btnDelete.interactable = canEditFacilities;
            m_btnCopy.interactable = canEditFacilities;

            m_CanEditFacility = false;
            SetSelectedFacility(item.userData as UserFacility);
        }

        /// <summary>
        /// Resets the form, fills it from the given facility, and only at the end stores the
        /// facility and its working instance, because ClearSelectedFacility nulls both fields.
        /// </summary>
        void SetSelectedFacility(UserFacility userFacility)
        {
            ClearSelectedFacility();

            // When no door anywhere is flagged main, the first door of the first segment that has
            // doors becomes main. This changes the passed facility itself; with no doors at all
            // nothing is flagged.
            if (userFacility.segments.All(s => s.doors.All(d => !d.isMainDoor))) {
                var firstSegmentWithDoor = userFacility.segments.FirstOrDefault(s => s.doors.Count > 0);
                if (firstSegmentWithDoor != null) {
                    firstSegmentWithDoor.doors[0].isMainDoor = true;
                }
            }

            m_InputNameA.text = userFacility.nameA;
            m_InputNameB.text = userFacility.nameB;
            m_InputRate.text = userFacility.rate.ToString();
            m_InputNameA.interactable = m_CanEditFacility;
            m_InputNameB.interactable = m_CanEditFacility;
            m_InputRate.interactable = m_CanEditFacility;
            m_btnPreview.interactable = m_CanEditFacility;
            m_ToggleIsTypeRamp.isOn = userFacility.type == UserFacility.FacilityType.Ramp;
            m_ToggleIsTypeHangar.isOn = userFacility.type == UserFacility.FacilityType.Hangar;
            // The type toggles' grandparent object is shown only for a facility with id 0, so the
            // type can be picked only while creating.
            m_ToggleIsTypeHangar.transform.parent.parent.gameObject.SetActive(userFacility.id == 0);

            // Editable dimension range is [startIndex, endIndex). Example with startIndex 1 and 4
            // segments: not symmetrical gives endIndex 1+4-1 = 4, so inputs 1 to 3; symmetrical
            // gives 1+4/2 = 3, so inputs 1 and 2. RefreshUI fills the other inputs from the
            // computed dimensions.
            var startIndex = userFacility.facilityShape.userDimensionStartIndex;
            var endIndex = startIndex + userFacility.segments.Length - 1;
            if (userFacility.facilityShape.isSymmetrical) {
                endIndex = startIndex + userFacility.segments.Length / 2;
            }
            for (var i = 0; i < m_InputDimensions.Length; i++) {
                m_InputDimensions[i].interactable = i >= startIndex && i < endIndex && m_CanEditFacility;
            }

            // Every input is emptied first; a new facility keeps them empty, so
            // DidUserFillRequiredFields blocks the preview until the editable ones are typed in.
            var dimensionsCount = userFacility.segments.Length;
            for (var i = 0; i < m_InputDimensions.Length; i++) {
                m_InputDimensions[i].transform.parent.gameObject.SetActive(i < dimensionsCount);
                m_InputDimensions[i].text = "";
            }

            // Each door row is set up for this segment count, shown, given the edit flag and
            // cleared before any door is loaded.
            for (var i = 0; i < m_DoorRows.Length; i++) {
                m_DoorRows[i].Initialize(dimensionsCount);
                m_DoorRows[i].gameObject.SetActive(true);
                m_DoorRows[i].CanEdit = m_CanEditFacility;
                m_DoorRows[i].Clear();
            }

            m_InputSafetyZoneWidth.interactable = m_CanEditFacility;
            m_InputSafetyZoneWidth.text = "";

            // Only stored facilities have values to load. The safety zone comes from segment 0
            // alone, and doors are laid out across the rows in segment order; doorIndex keeps
            // counting past the last row, so surplus doors are skipped.
            if (userFacility.id > 0) {
                for (var i = 0; i < userFacility.segments.Length; i++) {
                    m_InputDimensions[i].text = GetDimensionString(userFacility.segments[i].dimension, false);
                }

                if (userFacility.segments.Length > 0) {
                    m_InputSafetyZoneWidth.text = GetDimensionString(userFacility.segments[0].safetyZoneWidth, false);
                }

                var doorIndex = 0;
                for (var i = 0; i < userFacility.segments.Length; i++) {
                    for (var j = 0; j < userFacility.segments[i].doors.Count; j++) {
                        if (doorIndex < m_DoorRows.Length) {
                            m_DoorRows[doorIndex].SetDoor(i, userFacility.segments[i].doors[j]);
                        }
                        doorIndex++;
                    }
                }
            }

            m_DimensionPreview.sprite = userFacility.facilityShape.GetDimensionsSprite();

            // Read-only viewing draws the preview at once; in edit mode the drawing waits for the
            // Preview button.
            if (!m_CanEditFacility) {
                ShowPreview(userFacility);
            }

            m_ShapeTab.SetActive(false);
            m_FacilityTab.SetActive(true);

            m_DoorContainer.SetActive(userFacility.type == UserFacility.FacilityType.Hangar);

            // Edits go to the new working instance, so m_CurrentFacility stays as selected until a
            // save reply replaces the list entry.
            m_CurrentFacility = userFacility;
            m_ModifiedFacility = new UserFacility(userFacility);

            m_PreviewButtonAnim.SetBool("IsOpen", false);

            RefreshUI();
            // The details panel is optional; every use of it in this class checks for null first.
            if (m_DetailsPanel != null) {
                m_DetailsPanel.InitializePanel();
            }
        }

        /// <summary>
        /// Converts a length stored in feet to the preferred unit and formats it with two decimals
        /// and group separators under the current culture, e.g. 12.5 gives "12.50", with " " plus
        /// the unit symbol appended when showSymbol is true.
        /// </summary>
        string GetDimensionString(float dimension, bool showSymbol)
        {
            var preferreddim = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimension);
            var result = preferreddim.ToString("N2");
            if (showSymbol) {
                result += " " + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
            }
            return result;
        }

        /// <summary>
        /// Only shows a message to users without write access; it does nothing for users who have
        /// it.
        /// </summary>
        public void OnClick_TryModify()
        {
            if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities)) {
                InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to modify facilities.", "OK");
            }
        }

        /// <summary>
        /// Clears the list selection and switches to the shape picker; picking a shape calls
        /// OnClick_FacilityShape.
        /// </summary>
        public void OnClick_Create()
        {
            m_ListBoxFacilities.selectedIndex = -1;
            m_ShapeTab.SetActive(true);
            m_FacilityTab.SetActive(false);
        }

        /// <summary>
        /// The integer from the UI is cast to a ShapeID, and the new facility opens in edit mode
        /// with Edit disabled.
        /// </summary>
        public void OnClick_FacilityShape(int shapeID)
        {
            m_btnEdit.interactable = false;
            m_CanEditFacility = true;
            SetSelectedFacility(new UserFacility((FacilityShape.ShapeID)shapeID));
        }

        /// <summary>
        /// Counts aircraft ever placed in this facility that have no other facility id and are not
        /// in the fleet, for the warning. With a count of 1 the text reads "1 aircraft is not in
        /// the fleet..."; with 0 the sentence is left out.
        /// </summary>
        public void OnClick_Delete()
        {
            var aircraftCount = 0;
            var aircraftInFacility = UserProfile.currentUser.GetAircraftInFacilityOnAnyDate(m_CurrentFacility.id);
            for (var i = 0; i < aircraftInFacility.Length; i++) {
                if (!aircraftInFacility[i].GetFacilityIDs().Any(fid => fid != m_CurrentFacility.id) && !aircraftInFacility[i].inFleet) {
                    aircraftCount++;
                }
            }

            var aircraftString = aircraftCount == 1 ? "is" : "are";
            var aircraftDeleteString = aircraftCount > 0 ? $" {aircraftCount} aircraft {aircraftString} not in the fleet and will be deleted." : "";
            ConfirmDialog.Create("Are you sure you want to delete this facility?" + aircraftDeleteString, "Delete",
                didConfirm => { if (didConfirm) { DeleteSelectedFacility(); } });
        }

        /// <summary>
        /// The canvas group stays locked until OnDeleteFacilityResponse gets a reply; the request
        /// carries only the selected facility's id.
        /// </summary>
        void DeleteSelectedFacility()
        {
            GetComponentInParent<CanvasGroup>().interactable = false;
            var deleteRequest = new DeleteRequest(new uint[] { m_CurrentFacility.id });
            var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "deleteFacility.php", deleteRequest);
            StartCoroutine(OnDeleteFacilityResponse(request));
        }

        /// <summary>
        /// Flushing and waiting for the queue lets pending requests go out before this one. A
        /// transport error logs the user out; err_numb 1 means success, and any other value shows
        /// the server's error.
        /// </summary>
        IEnumerator OnDeleteFacilityResponse(TeldelixWebRequest<UserDataResponse> request)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());
            yield return request.SendWebRequest();

            GetComponentInParent<CanvasGroup>().interactable = true;
            if (request.isError) {
                request.LogOut();
                yield break;
            }

            if (request.response.error.err_numb == 1) {
                // Removes the matching entries from the local list, then clears the form and
                // rebuilds the list box so both agree with the server.
                for (var i = 0; i < UserProfile.currentUser.userFacilities.Count; i++) {
                    if (UserProfile.currentUser.userFacilities[i].id == m_CurrentFacility.id) {
                        UserProfile.currentUser.userFacilities.RemoveAt(i);
                    }
                }

                m_btnEdit.interactable = false;
                m_btnCopy.interactable = false;
                m_btnDelete.interactable = false;
                ClearSelectedFacility();
                PopulateUserFacilityList();
            }
            else {
                request.ShowError();
            }
        }

        /// <summary>
        /// Preview stays disabled while a preview is shown; OnClick_Clear enables it again.
        /// </summary>
        public void OnClick_Preview()
        {
            m_btnPreview.interactable = false;
            m_PreviewButtonAnim.SetBool("IsOpen", true);
            ShowPreview(m_ModifiedFacility);
        }

        /// <summary>
        /// Draws the outline from the facility's vertices and its door lines, passing 5 to both,
        /// and sets the door renderer's bounds from the facility.
        /// </summary>
        public void ShowPreview(UserFacility userFacility)
        {
            m_txtFacilityNameA.text = userFacility.nameA;
            m_txtFacilityNameB.text = userFacility.nameB;
            m_PreviewSegments.enabled = true;
            m_PreviewDoors.enabled = true;
            m_PreviewSegments.Initialize(userFacility.GetVertices(), 5f);
            m_PreviewDoors.Initialize(userFacility.GetDoorLines(5f, 0f));
            m_PreviewDoors.SetBounds(userFacility.GetBounds());
        }

        /// <summary>
        /// The facility type is taken from the hangar toggle just before sending. A positive id
        /// sends an update; otherwise the facility is added. Either response coroutine unlocks the
        /// canvas group.
        /// </summary>
        public void OnClick_Save()
        {
            GetComponentInParent<CanvasGroup>().interactable = false;

            m_ModifiedFacility.type = m_ToggleIsTypeHangar.isOn ? UserFacility.FacilityType.Hangar : UserFacility.FacilityType.Ramp;

            if (m_ModifiedFacility.id > 0) {
                UpdateFacility(m_ModifiedFacility);
                return;
            }

            var addRequest = new ModifyUserFacilityRequest(new UserFacility[] { m_ModifiedFacility });
            var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addFacility.php", addRequest);
            StartCoroutine(OnSaveFacilityResponse(request, true));
        }

        /// <summary>
        /// selectNewFacility is true for a create, which selects the returned facility, and false
        /// for a copy, which selects m_CurrentFacility again. Codes 2 to 5 show their own message
        /// and any other code the server's error; the canvas group is unlocked before the branch in
        /// every case.
        /// </summary>
        IEnumerator OnSaveFacilityResponse(TeldelixWebRequest<UserDataResponse> request, bool selectNewFacility)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());
            yield return request.SendWebRequest();

            GetComponentInParent<CanvasGroup>().interactable = true;
            if (request.isError) {
                request.LogOut();
                yield break;
            }

            Debug.Log(request.downloadHandler.text);

            var responseData = request.response;
            switch (responseData.error.err_numb) {
                case 1: // No error -> active list updated on server
                    UserFacility newFacility = null;
                    // Each returned facility is added to the profile; newFacility ends up holding
                    // the last one, and that one is selected.
                    for (var i = 0; i < responseData.facilities.Length; i++) {
                        newFacility = responseData.facilities[i];
                        UserProfile.currentUser.AddFacility(newFacility);
                    }

                    PopulateUserFacilityList();
                    if (selectNewFacility) {
                        // IndexOf matches the list box index because PopulateUserFacilityList just
                        // rebuilt the rows in userFacilities order.
                        m_ListBoxFacilities.selectedIndex = UserProfile.currentUser.userFacilities.IndexOf(newFacility);
                        SetSelectedFacility(newFacility);
                    }
                    else {
                        m_ListBoxFacilities.selectedIndex = UserProfile.currentUser.userFacilities.IndexOf(m_CurrentFacility);
                        SetSelectedFacility(m_CurrentFacility);
                    }
                    break;

                case 2:
                    InfoDialog.Create(AppConstants.infoPrefix + "Facility name already exists.", "OK");
                    break;

                case 3:
                    InfoDialog.Create(AppConstants.infoPrefix + "Obstacle tail already exists.", "OK");
                    break;

                case 4:
                    InfoDialog.Create(AppConstants.infoPrefix + "Aircraft tail already exists.", "OK");
                    break;

                case 5:
                    InfoDialog.Create(AppConstants.infoPrefix + "Exceeded maximum number of facilities.", "OK");
                    break;

                default:
                    request.ShowError();
                    break;
            }
        }

        /// <summary>
        /// Sends the one facility to the update endpoint; the response handler swaps the local
        /// entry for it.
        /// </summary>
        void UpdateFacility(UserFacility userFacility)
        {
            Debug.Log(userFacility.ToJson());
            var updateRequest = new ModifyUserFacilityRequest(new UserFacility[] { userFacility });
            var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateFacility.php", updateRequest);
            StartCoroutine(OnUpdateFacilityResponse(request));
        }

        /// <summary>
        /// On success the local entry with the same id is replaced by the server's facility, the
        /// list is rebuilt with the earlier selected index restored, and the form reloads from the
        /// reply. m_CanEditFacility is unchanged here, so the form keeps its mode.
        /// </summary>
        IEnumerator OnUpdateFacilityResponse(TeldelixWebRequest<UserDataResponse> request)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());
            yield return request.SendWebRequest();

            GetComponentInParent<CanvasGroup>().interactable = true;
            if (request.isError) {
                request.LogOut();
                yield break;
            }

            var responseData = request.response;
            switch (responseData.error.err_numb) {
                case 1: // No error -> active list updated on server
                    var updatedFacility = responseData.facilities[0];
                    for (var i = 0; i < UserProfile.currentUser.userFacilities.Count; i++) {
                        if (UserProfile.currentUser.userFacilities[i].id == updatedFacility.id) {
                            UserProfile.currentUser.userFacilities[i] = updatedFacility;
                        }
                    }

                    var selectedIndex = m_ListBoxFacilities.selectedIndex;
                    PopulateUserFacilityList();
                    m_ListBoxFacilities.selectedIndex = selectedIndex;
                    SetSelectedFacility(updatedFacility);
                    break;

                case 2:
                    InfoDialog.Create(AppConstants.errorPrefix + "Facility name already exists.", "OK");
                    break;

                default:
                    request.ShowError();
                    break;
            }
        }

        /// <summary>
        /// Hides only the preview and re-enables its button; the selection and inputs stay.
        /// </summary>
        public void OnClick_Clear()
        {
            m_btnPreview.interactable = true;
            m_PreviewButtonAnim.SetBool("IsOpen", false);
            m_PreviewSegments.enabled = false;
            m_PreviewDoors.enabled = false;
            m_txtFacilityNameA.text = "";
            m_txtFacilityNameB.text = "";
            if (m_DetailsPanel != null) {
                m_DetailsPanel.ClearPanel();
            }
        }

        /// <summary>
        /// SetSelectedFacility builds a new working instance from m_CurrentFacility, so any unsaved
        /// edits in the old one are dropped when Edit is pressed.
        /// </summary>
        public void OnClick_Edit()
        {
            m_btnEdit.interactable = false;
            m_CanEditFacility = true;
            SetSelectedFacility(m_CurrentFacility);
        }

        /// <summary>
        /// Obstacles in the facility now are rebuilt as new UserObstacle objects with a snapshot at
        /// the current time using this facility's id and the same position and rotation. They are
        /// sent with the facility to the add endpoint, and the reply selects the source facility
        /// again.
        /// </summary>
        public void OnClick_Copy()
        {
            var importObstacles = UserProfile.currentUser.GetObstaclesInFacility(DateTime.Now, m_ModifiedFacility.id);
            var obstacleArray = new UserObstacle[importObstacles.Length];
            for (var i = 0; i < obstacleArray.Length; i++) {
                obstacleArray[i] = new UserObstacle(importObstacles[i], false);
                var snapshot = importObstacles[i].GetSnapshot(DateTime.Now);
                obstacleArray[i].SetSnapshot(DateTime.Now, m_ModifiedFacility.id, snapshot.Position, snapshot.Rotation, 1);
            }

            GetComponentInParent<CanvasGroup>().interactable = false;
            var addRequest = new ModifyUserFacilityRequest(new UserFacility[] { m_ModifiedFacility }, obstacleArray, true);
            var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addFacility.php", addRequest);
            StartCoroutine(OnSaveFacilityResponse(request, false));
        }

        /// <summary>
        /// The door section is shown only while the hangar toggle is on.
        /// </summary>
        public void OnValueChanged_FacilityType()
        {
            m_DoorContainer.SetActive(m_ToggleIsTypeHangar.isOn);
        }

        /// <summary>
        /// Read-only inputs are ignored, so the values RefreshUI writes into them do not trigger
        /// another apply.
        /// </summary>
        public void OnValueChanged_InputField(InputField changedField)
        {
            if (!changedField.interactable) {
                return;
            }

            ApplyDataFromUI();
        }

        /// <summary>
        /// Copies the form into m_ModifiedFacility. Names and rate are taken only when their inputs
        /// are editable and no details panel is set; rate keeps its old value if the text does not
        /// parse.
        /// </summary>
        void ApplyDataFromUI()
        {
            if (m_ModifiedFacility == null) {
                return;
            }

            if (m_InputNameA.interactable && m_DetailsPanel == null) {
                m_ModifiedFacility.nameA = m_InputNameA.text;
            }

            if (m_InputNameB.interactable && m_DetailsPanel == null) {
                m_ModifiedFacility.nameB = m_InputNameB.text;
            }

            if (m_InputRate.interactable && m_DetailsPanel == null && float.TryParse(m_InputRate.text, out var rate)) {
                m_ModifiedFacility.rate = rate;
            }

            var refreshUIAtEnd = true;
            // An editable dimension that parses is converted to feet. One that does not parse,
            // such as an empty field, falls back to the shape's default for that index and skips
            // RefreshUI at the end, so the preview button keeps its last state.
            for (var i = 0; i < m_InputDimensions.Length && i < m_ModifiedFacility.segments.Length; i++) {
                if (m_InputDimensions[i].interactable) {
                    if (float.TryParse(m_InputDimensions[i].text, out var dim)) {
                        m_ModifiedFacility.segments[i].dimension = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(dim);
                    }
                    else {
                        m_ModifiedFacility.segments[i].dimension = m_ModifiedFacility.facilityShape.GetDefaultDimension(i);
                        refreshUIAtEnd = false;
                    }
                }

                // The one safety-zone value is written into every segment the loop reaches.
                if (m_InputSafetyZoneWidth.interactable && float.TryParse(m_InputSafetyZoneWidth.text, out var sz)) {
                    m_ModifiedFacility.segments[i].safetyZoneWidth = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(sz);
                }
            }

            // Door rows are matched to segments by SegmentIndex. Rows with a dimension of zero or
            // less are skipped, which removes those doors. Existing slots are overwritten with
            // their ids kept, extra rows are appended and leftover slots removed. Example: a
            // segment with 3 doors and 2 valid rows keeps the first two ids and loses the third
            // door.
            for (var i = 0; i < m_ModifiedFacility.segments.Length && m_DetailsPanel == null; i++) {
                var assignedDoors = 0;

                foreach (var row in m_DoorRows.Where(d => d.SegmentIndex == i)) {
                    UserFacility.Segment.Door newDoor = row.GetDoor();
                    if (newDoor.dimension <= 0) { continue; } // have doors with height/width == 0 automatically get deleted

                    if (assignedDoors < m_ModifiedFacility.segments[i].doors.Count) {
                        newDoor.id = m_ModifiedFacility.segments[i].doors[assignedDoors].id;
                        m_ModifiedFacility.segments[i].doors[assignedDoors] = newDoor;
                    }
                    else {
                        m_ModifiedFacility.segments[i].doors.Add(newDoor);
                    }
                    assignedDoors++;
                }

                if (assignedDoors < m_ModifiedFacility.segments[i].doors.Count) {
                    m_ModifiedFacility.segments[i].doors.RemoveRange(assignedDoors, m_ModifiedFacility.segments[i].doors.Count - assignedDoors);
                }
            }

            // Reapplies the rule that one door is main, since the rows just replaced the door
            // objects.
            if (m_ModifiedFacility.segments.All(s => s.doors.All(d => !d.isMainDoor))) {
                var firstSegmentWithDoor = m_ModifiedFacility.segments.FirstOrDefault(s => s.doors.Count > 0);
                if (firstSegmentWithDoor != null) {
                    firstSegmentWithDoor.doors[0].isMainDoor = true;
                }
            }

            // RefreshUI, which runs after this call, writes the read-only inputs from the segment
            // dimensions.
            m_ModifiedFacility.RefreshDimensions();

            if (refreshUIAtEnd) {
                RefreshUI();
            }
        }

        /// <summary>
        /// Both facility fields are nulled first, so the RefreshUI call at the end returns at once.
        /// </summary>
        void ClearSelectedFacility()
        {
            m_CurrentFacility = null;
            m_ModifiedFacility = null;

            m_InputNameA.text = "";
            m_InputNameB.text = "";
            m_InputRate.text = "";
            for (var i = 0; i < m_InputDimensions.Length; i++) {
                m_InputDimensions[i].text = "";
            }
            m_InputSafetyZoneWidth.text = "";
            foreach (var row in m_DoorRows) {
                row.Clear();
            }

            m_ShapeTab.SetActive(false);
            m_FacilityTab.SetActive(false);
            m_PreviewSegments.enabled = false;
            m_PreviewDoors.enabled = false;
            m_txtFacilityNameA.text = "";
            m_txtFacilityNameB.text = "";
            if (m_DetailsPanel != null) {
                m_DetailsPanel.ClearPanel();
            }

            RefreshUI();
        }

        /// <summary>
        /// Does nothing while no facility is selected. Preview is offered only when the required
        /// fields are filled and no preview is showing.
        /// </summary>
        void RefreshUI()
        {
            if (m_CurrentFacility == null) {
                return;
            }

            m_btnPreview.interactable = DidUserFillRequiredFields() && !m_PreviewSegments.enabled;

            // Only read-only dimension inputs are overwritten, so text the user is typing is left
            // alone.
            for (var i = 0; i < m_InputDimensions.Length && i < m_ModifiedFacility.segments.Length; i++) {
                if (!m_InputDimensions[i].interactable) {
                    m_InputDimensions[i].text = GetDimensionString(m_ModifiedFacility.segments[i].dimension, false);
                }
            }

            m_DimensionPreview.sprite = m_ModifiedFacility.facilityShape.GetDimensionsSprite();
            m_DimensionPreview.enabled = m_DimensionPreview.sprite != null;
        }

        /// <summary>
        /// Required means that every editable dimension input has text and that the first name has
        /// text; the second name and the rate can be left empty.
        /// </summary>
        bool DidUserFillRequiredFields()
        {
            for (var i = 0; i < m_InputDimensions.Length; i++) {
                if (m_InputDimensions[i].interactable && string.IsNullOrEmpty(m_InputDimensions[i].text)) {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(m_InputNameA.text)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closing the tab also closes its help.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
            m_btnHelp.CloseHelp();
        }
    }
}
