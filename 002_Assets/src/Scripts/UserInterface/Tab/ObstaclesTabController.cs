/*
 * Drives the obstacle tab: it lists either the user's saved obstacles or the available obstacle
 * types, shows the selected obstacle in input fields and a polygon preview, and sends add, update,
 * place, remove and delete requests. Opening fetches the profile. The chosen tab then fills the
 * obstacle list, and a click in that list calls SetSelectedObstacle, which keeps the selected
 * obstacle in m_CurrentObstacle and an editable copy in m_ModifiedObstacle. Input edits change
 * only the copy, and RefreshUI recomputes button and field states from both. Each request disables
 * the parent CanvasGroup, and a coroutine re-enables it when the response arrives and then updates
 * the user profile.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Facility;
using UserInterface.Help;

using Data;
using Data.Json;
using Data.User;

using Utility;

namespace UserInterface.Tab
{
    public class ObstaclesTabController : TabController
    {
        #region Variables

        /// <summary>
        /// Three text and even-row background pairs: Place for the facility list, Create for the
        /// saved-obstacle list and New for the obstacle-type list. Odd rows use white.
        /// </summary>
        [Header("Resources | Colors")]
        [SerializeField] private Color m_ItemColorPlaceText;
        [SerializeField] private Color m_ItemColorPlaceBackground;
        [SerializeField] private Color m_ItemColorCreateText;
        [SerializeField] private Color m_ItemColorCreateBackground;
        [SerializeField] private Color m_ItemColorNewText;
        [SerializeField] private Color m_ItemColorNewBackground;

        [Header("Resources | Prefabs")]
        [SerializeField] private GameObject m_PrefabListBoxTextItem;
        [SerializeField] private GameObject m_PrefabListBoxImageItem;

        [Header("UI | List Boxes")]
        [SerializeField] private ListBox m_ListBoxObstacles;
        [SerializeField] private ListBox m_ListBoxFacilities;

        [Header("UI | Item Tabs")]
        [SerializeField] private Toggle m_ExistingTab;
        [SerializeField] private Toggle m_NewTab;

        [Header("UI | Input Fields")]
        [SerializeField] private InputField m_InputDescription;
        [SerializeField] private InputField m_InputOwner;
        [SerializeField] private InputField m_InputID;
        [SerializeField] private InputField m_InputArea;
        [SerializeField] private InputField m_InputLocation;
        /// <summary>
        /// Indexed like the obstacle's Dimensions array. SetSelectedObstacle writes one field per
        /// dimension, so this must hold at least as many fields as the longest dimension array.
        /// </summary>
        [SerializeField] private InputField[] m_InputDimensions;

        [Header("UI | Visual Previews")]
        [SerializeField] private PolygonRenderer m_ObstaclePreviewFill;
        [SerializeField] private LineRendererUI m_ObstaclePreviewOutline;
        [SerializeField] private Image m_DimensionPreview;
        [SerializeField] private Editor_VertexMaker m_VertexMaker;

        [Header("UI | Buttons")]
        [SerializeField] private Button m_btnSave;
        [SerializeField] private Button m_btnCancel;
        [SerializeField] private Button m_btnPlace;
        [SerializeField] private Button m_btnDelete;
        [SerializeField] private Button m_btnRemove;
        [SerializeField] private Button m_btnCopy;

        [Header("UI | Help")]
        [SerializeField] private HelpButton m_btnHelp;

        /// <summary>
        /// The tab whose list is shown; RefreshUI and SetSelectedObstacle branch on it.
        /// </summary>
        private Toggle m_CurrentTab;

        /// <summary>
        /// The obstacle as selected or created, or null when nothing is selected; RefreshUI treats
        /// null as the empty state.
        /// </summary>
        private UserObstacle m_CurrentObstacle;
        /// <summary>
        /// Working copy that the input fields edit and that Save sends. On the existing tab, Save
        /// is enabled only while this differs from m_CurrentObstacle by DataEquals.
        /// </summary>
        private UserObstacle m_ModifiedObstacle;

        #endregion

        protected override void Awake()
        {
            base.Awake();

            // Users without tab access get the whole tab deactivated, though the callbacks below
            // are still registered.
            if (!UserProfile.currentUser.HasTabAccess(TabPermission.Obstacles))
            {
                gameObject.SetActive(false);
            }

            // Callbacks
            m_ListBoxFacilities.onSelectedItemCB += OnClick_PlaceItem;
            // Vertex edits re-run selection so that the fields and preview follow the new shape.
            m_VertexMaker.onUpdatedVertices += OnUpdated_VertexMakerVertices;
        }

        protected override void OnOpen()
        {
            base.OnOpen();

            // Reset frame
            ClearSelectedObstacle();
            // Hides and empties the facility picker so a list from an earlier opening is not shown
            // before the profile arrives.
            m_ListBoxFacilities.gameObject.SetActive(false);
            m_ListBoxFacilities.Clear();

            // Show loading
            GetComponentInParent<CanvasGroup>().interactable = false;

            // Request data
            UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Preferences | UserProfile.DataType.Facilities | UserProfile.DataType.Obstacles);
        }

        /// <summary>
        /// Callback from GetProfile that runs once preferences, facilities and obstacles are
        /// loaded, so the lists below read fresh profile data.
        /// </summary>
        private void OnFetchProfileComplete()
        {
            // Done loading
            GetComponentInParent<CanvasGroup>().interactable = true;

            // Initialize lists
            m_ExistingTab.isOn = true;
            PopulateFacilitiesList();
            // Rebuilds the obstacle list for whichever tab is recorded as current.
            OnClick_ItemTab(m_CurrentTab);
        }

        /// <summary>
        /// Handler for both tab toggles. Switching clears the selection, records the tab, fills the
        /// obstacle list for it and shows that tab's buttons.
        /// </summary>
        public void OnClick_ItemTab(Toggle tab)
        {
            // If user is trying to create a new obstacle, but does not have write permissions, back out
            if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles) && tab == m_NewTab)
            {
                InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to create obstacles.", "OK");
                // Returns the toggle group to the existing tab so the new tab does not stay
                // selected.
                m_ExistingTab.group.SetAllTogglesOff();
                m_ExistingTab.isOn = true;
                return;
            }

            // Clear selection if the user is switching tabs
            ClearSelectedObstacle();

            // Update tab highlight state
            m_CurrentTab = tab;

            // Update list box state
            if (m_ExistingTab == tab)
            {
                PopulateUserObstacleList();
            }
            else if (m_NewTab == tab)
            {
                // Builds a 20-character ID from random characters of AppConstants.letters.
                // Random.Range with int arguments excludes the upper bound, so every index is
                // valid. The characters are appended to the ID field, which ClearSelectedObstacle
                // has just emptied.
                int length = AppConstants.letters.Length;

                for (int i = 0; i < 20; i++)
                {
                    m_InputID.text += AppConstants.letters[UnityEngine.Random.Range(0, length)];
                }
                PopulateObstacleTypeList();
            }

            ShowTabButtons(m_CurrentTab);
        }

        /// <summary>
        /// Fills the list with the user's saved obstacles, and each item carries its UserObstacle
        /// as userData for OnClick_UserObstacle.
        /// </summary>
        private void PopulateUserObstacleList()
        {
            // Removing both handlers before adding one leaves exactly one subscriber, whichever
            // list was shown before. Removing a handler that is not subscribed does nothing.
            m_ListBoxObstacles.onSelectedItemCB -= OnClick_ObstacleType;
            m_ListBoxObstacles.onSelectedItemCB -= OnClick_UserObstacle;
            m_ListBoxObstacles.onSelectedItemCB += OnClick_UserObstacle;

            m_ListBoxObstacles.Clear();

            for (int i = 0; i < UserProfile.currentUser.userObstacles.Count; i++)
            {
                UserObstacle userObstacle = UserProfile.currentUser.userObstacles[i];

                ListBoxItem item = ListBoxItem.Create(m_PrefabListBoxTextItem, userObstacle.description);
                // Even rows (0, 2, 4 and so on) get the colored background and odd rows get white,
                // which gives striped rows.
                item.SetColor(m_ItemColorCreateText, i % 2 == 0 ? m_ItemColorCreateBackground : Color.white);
                item.userData = userObstacle;

                m_ListBoxObstacles.AddItem(item);
            }
        }

        /// <summary>
        /// Fills the list with the obstacle types a new obstacle can be created from, and each item
        /// carries its ObstacleType.
        /// </summary>
        private void PopulateObstacleTypeList()
        {
            m_ListBoxObstacles.onSelectedItemCB -= OnClick_UserObstacle;
            m_ListBoxObstacles.onSelectedItemCB -= OnClick_ObstacleType;
            m_ListBoxObstacles.onSelectedItemCB += OnClick_ObstacleType;

            m_ListBoxObstacles.Clear();

            List<ObstacleType> obstacleTypesNew = new List<ObstacleType>(AppData.obstacleTypes);
            // Works on a copy, so removing the type with id 8 leaves AppData.obstacleTypes
            // unchanged.
            obstacleTypesNew.RemoveAll(obstacleType => obstacleType.id == 8);

            for (int i = 0; i < obstacleTypesNew.Count; i++)
            {
                Sprite sprite = obstacleTypesNew[i].GetSprite();

                ListBoxItem item = ListBoxItem.Create(m_PrefabListBoxImageItem, obstacleTypesNew[i].name, sprite);
                item.SetColor(m_ItemColorNewText, i % 2 == 0 ? m_ItemColorNewBackground : Color.white);
                item.userData = obstacleTypesNew[i];

                m_ListBoxObstacles.AddItem(item);
            }
        }

        /// <summary>
        /// Fills the facility picker used by the Place button; each item shows nameA and nameB and
        /// carries its UserFacility.
        /// </summary>
        private void PopulateFacilitiesList()
        {
            m_ListBoxFacilities.Clear();

            for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
            {
                UserFacility facility = UserProfile.currentUser.userFacilities[i];

                ListBoxItem item = ListBoxItem.Create(m_PrefabListBoxTextItem, facility.nameA, facility.nameB);
                item.SetColor(m_ItemColorPlaceText, i % 2 == 0 ? m_ItemColorPlaceBackground : Color.white);
                item.userData = facility;

                m_ListBoxFacilities.AddItem(item);
            }
        }

        #region User Obstacles

        /// <summary>
        /// Re-selects a fresh copy of the current obstacle. m_CurrentObstacle becomes that copy and
        /// m_ModifiedObstacle a copy of it, and the fields, area and preview are rebuilt from its
        /// current data.
        /// </summary>
        private void OnUpdated_VertexMakerVertices()
        {
            SetSelectedObstacle(new UserObstacle(m_CurrentObstacle), true);
        }

        private void OnClick_UserObstacle(ListBoxItem item)
        {
            SetSelectedObstacle(item.userData as UserObstacle);
        }

        /// <summary>
        /// The obstacle must not be null, because its facility ID is read right after the frame is
        /// cleared. Stores the obstacle and a working copy, fills the fields, then calls RefreshUI.
        /// </summary>
        private void SetSelectedObstacle(UserObstacle userObstacle, bool showUnits = true)
        {
            ClearSelectedObstacle();

            // The facility is looked up for today's date; when GetUserFacilityByID returns null
            // the location field stays blank.
            uint facilityID = userObstacle.GetFacilityID(DateTime.Today);
            UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(facilityID);

            m_InputDescription.text = userObstacle.description;
            m_InputOwner.text = userObstacle.owner;
            m_InputID.text = userObstacle.tail;
            // A new obstacle with no tail gets a random 20-character ID, made the same way as in
            // OnClick_ItemTab. Obstacles on the existing tab keep their stored tail, even an empty
            // one.
            if (m_InputID.text == "" && m_CurrentTab == m_NewTab)
            {
                int length = AppConstants.letters.Length;

                for (int i = 0; i < 20; i++)
                {
                    m_InputID.text += AppConstants.letters[UnityEngine.Random.Range(0, length)];
                }
            }
            m_InputLocation.text = userFacility != null ? userFacility.nameA + " " + userFacility.nameB : "";

            float[] dimensions = userObstacle.Dimensions;
            for (int i = 0; i < dimensions.Length; i++)
            {
                // Values are shown without the unit symbol so they can be edited and parsed back.
                m_InputDimensions[i].text = GetDimensionString(dimensions[i], false);
            }

            int activeInputFieldCount = dimensions.Length;
            // Symmetrical types show only the first half of the fields, so 6 dimensions show
            // fields 0 to 2 and hide the rest.
            if (userObstacle.obstacleType.isSymmetrical)
            {
                activeInputFieldCount = dimensions.Length / 2;
            }
            for (int i = 0; i < m_InputDimensions.Length; i++)
            {
                m_InputDimensions[i].gameObject.SetActive(i < activeInputFieldCount);
            }

            m_CurrentObstacle = userObstacle;
            // The input fields edit this copy, while m_CurrentObstacle stays as loaded for the
            // change check.
            m_ModifiedObstacle = new UserObstacle(userObstacle);

            RefreshUI();
        }

        /// <summary>
        /// Dimensions are stored in feet. The value is converted to the preferred unit and
        /// formatted with two decimals and group separators, so with feet preferred 12.5 gives
        /// "12.50". When showSymbol is set, a space and the unit symbol are added, which is the
        /// form used for read-only fields.
        /// </summary>
        private string GetDimensionString(float dimension, bool showSymbol)
        {
            float distanceInPreferredUnit = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimension);
            string distanceText = distanceInPreferredUnit.ToString("N2");
            if (showSymbol)
            {
                distanceText += " " + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
            }
            return distanceText;
        }

        /// <summary>
        /// Starts a new obstacle of the clicked type using that type's default dimensions.
        /// </summary>
        private void OnClick_ObstacleType(ListBoxItem item)
        {
            ObstacleType obstacleType = item.userData as ObstacleType;

            UserObstacle newUserObstacle = new UserObstacle();
            newUserObstacle.typeID = obstacleType.id;
            newUserObstacle.Dimensions = obstacleType.GetDefaultDimensions();

            SetSelectedObstacle(newUserObstacle, false);

            // Editable fields are blanked so the user must type each dimension, and
            // DidUserFillRequiredFields keeps Save off until they do. Read-only fields keep the
            // default values that RefreshUI wrote with units.
            for (int i = 0; i < m_InputDimensions.Length; i++)
            {
                if (m_InputDimensions[i].interactable)
                {
                    m_InputDimensions[i].text = "";
                }
            }
        }

        /// <summary>
        /// An id above zero means the obstacle already exists on the server, so it goes through
        /// UpdateObstacle; otherwise it is added.
        /// </summary>
        public void OnClick_Save()
        {
            // The Save button and the whole canvas are disabled at once, and each response
            // coroutine re-enables the canvas.
            m_btnSave.interactable = false;
            GetComponentInParent<CanvasGroup>().interactable = false;

            if (m_ModifiedObstacle.id > 0)
            {
                UpdateObstacle(m_ModifiedObstacle);
                return;
            }

            ModifyUserObstacleRequest postData = new ModifyUserObstacleRequest(m_ModifiedObstacle);
            TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addObstacle.php", postData);
            StartCoroutine(OnSaveObstacleResponse(request));
        }

        /// <summary>
        /// Flushes the request queue and waits until it is empty before sending, so this request
        /// goes out after any queued ones.
        /// </summary>
        private IEnumerator OnSaveObstacleResponse(TeldelixWebRequest<UserDataResponse> request)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());
            yield return request.SendWebRequest();

            GetComponentInParent<CanvasGroup>().interactable = true;

            // On a failed request the user is logged out and nothing else changes.
            if (request.isError)
            {
                request.LogOut();
                yield break;
            }

            UserDataResponse response = request.response;

            switch (response.error.err_numb)
            {
                case 1: // Success
                {
                    // The server's first returned obstacle supplies the new id. The local working
                    // copy, not the returned object, is stored in the profile.
                    UserObstacle userObstacle = response.obstacles[0];

                    m_ModifiedObstacle.id = userObstacle.id;
                    UserProfile.currentUser.AddObstacle(m_ModifiedObstacle);

                    // Switches to the existing tab, then finds the saved obstacle's row by id and
                    // selects it. The search reads every row as a UserObstacle, and FindIndex
                    // yields -1 when no row has the new id.
                    m_ExistingTab.isOn = true;

                    int index = new List<ListBoxItem>(m_ListBoxObstacles.GetItems()).FindIndex(item => (item.userData as UserObstacle).id == userObstacle.id);
                    m_ListBoxObstacles.selectedIndex = index;

                    break;
                }
                case 2: // Duplicate tail
                {
                    InfoDialog.Create(AppConstants.infoPrefix + "Obstacle tail already exists.", "OK");
                    break;
                }
                default: // Other
                {
                    request.ShowError();
                    break;
                }
            }
        }

        /// <summary>
        /// Drops the edit and returns to the existing tab.
        /// </summary>
        public void OnClick_Cancel()
        {
            ClearSelectedObstacle();

            m_ExistingTab.isOn = true;
        }
        #endregion

        #region Placing Obstacles

        /// <summary>
        /// Shows or hides the facility picker; picking an entry calls OnClick_PlaceItem.
        /// </summary>
        public void OnClick_Place()
        {
            m_ListBoxFacilities.gameObject.SetActive(!m_ListBoxFacilities.gameObject.activeSelf);
        }

        /// <summary>
        /// Hides the picker and places the current obstacle at the center of the picked facility's
        /// bounds.
        /// </summary>
        private void OnClick_PlaceItem(ListBoxItem item)
        {
            UserFacility facility = item.userData as UserFacility;
            m_ListBoxFacilities.gameObject.SetActive(false);

            UpdateObstacleFacility(m_CurrentObstacle, facility.id, facility.GetBounds().center);
        }

        /// <summary>
        /// Sends a copy whose snapshot for today is set to the given facility and position, so the
        /// local obstacle changes only after the server accepts it. The response coroutine applies
        /// the same SetSnapshot arguments.
        /// </summary>
        private void UpdateObstacleFacility(UserObstacle userObstacle, uint userFacilityID, Vector3 position)
        {
            GetComponentInParent<CanvasGroup>().interactable = false;

            UserObstacle copy = new UserObstacle(userObstacle);
            copy.SetSnapshot(DateTime.Today, userFacilityID, position, 0f, 3);

            ModifyUserObstacleRequest postData = new ModifyUserObstacleRequest(copy);
            TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateObstacle.php", postData);
            StartCoroutine(OnUpdateObstacleFacilityResponse(request, userObstacle, userFacilityID, position));
        }

        /// <summary>
        /// Uses the same queue wait as OnSaveObstacleResponse. On success the snapshot is applied
        /// to the obstacle that was passed in.
        /// </summary>
        private IEnumerator OnUpdateObstacleFacilityResponse(TeldelixWebRequest<UserDataResponse> request, UserObstacle userObstacle, uint userFacilityID, Vector3 position)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());
            yield return request.SendWebRequest();

            GetComponentInParent<CanvasGroup>().interactable = true;

            if (request.isError)
            {
                request.LogOut();
                yield break;
            }

            UserDataResponse response = request.response;
            if (response.error.err_numb == 1) // Success
            {
                userObstacle.SetSnapshot(DateTime.Today, userFacilityID, position, 0f, 3);

                // If the modified copy is the same as the original
                if (m_ModifiedObstacle.id == userObstacle.id)
                {
                    // Gives the working copy the new placement while keeping its unsaved edits.
                    m_ModifiedObstacle.SetSnapshot(DateTime.Today, userFacilityID, position, 0f, 3);
                }

                UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(userFacilityID);
                m_InputLocation.text = userFacility != null ? userFacility.nameA : "";

                // RefreshUI reads the facility ID from m_ModifiedObstacle, so Place and Remove
                // swap only when the working copy was updated above.
                RefreshUI();
            }
            else
            {
                request.ShowError();
            }
        }

        /// <summary>
        /// Sends the working copy for update; OnClick_Save has already disabled the canvas.
        /// </summary>
        private void UpdateObstacle(UserObstacle userObstacle)
        {
            ModifyUserObstacleRequest postData = new ModifyUserObstacleRequest(userObstacle);
            TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateObstacle.php", postData);
            StartCoroutine(OnUpdateObstacleResponse(request, userObstacle));
        }

        /// <summary>
        /// Uses the same queue wait as the other requests.
        /// </summary>
        private IEnumerator OnUpdateObstacleResponse(TeldelixWebRequest<UserDataResponse> request, UserObstacle userObstacle)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());
            yield return request.SendWebRequest();

            GetComponentInParent<CanvasGroup>().interactable = true;

            if (request.isError)
            {
                request.LogOut();
                yield break;
            }

            UserDataResponse response = request.response;
            if (response.error.err_numb == 1) // Success
            {
                // Every profile entry with a matching id is replaced by a new UserObstacle built
                // from the sent one.
                for (int i = 0; i < UserProfile.currentUser.userObstacles.Count; i++)
                {
                    if (UserProfile.currentUser.userObstacles[i].id == userObstacle.id)
                    {
                        UserProfile.currentUser.userObstacles[i] = new UserObstacle(userObstacle);
                    }
                }
                // Rebuilds the list from the profile and re-selects the saved obstacle, which
                // makes it the new baseline for the change check.
                PopulateUserObstacleList();
                SetSelectedObstacle(userObstacle);
            }
            else
            {
                request.ShowError();
            }
        }

        /// <summary>
        /// Starts a new obstacle from the working copy. Id 0 makes Save add it rather than update
        /// it. Description and tail are blanked, so SetSelectedObstacle generates a fresh random ID
        /// when the new tab is current.
        /// </summary>
        public void OnClick_Copy()
        {
            UserObstacle copy = new UserObstacle(m_ModifiedObstacle);
            copy.id = 0;

            m_NewTab.isOn = true;

            // Reads each row as an ObstacleType, so it expects the list to hold obstacle types by
            // this point, and selects the row of the copy's type.
            ListBoxItem[] items = m_ListBoxObstacles.GetItems();
            for (int i = 0; i < items.Length; i++)
            {
                if ((items[i].userData as ObstacleType).id == copy.typeID)
                {
                    m_ListBoxObstacles.selectedIndex = i;
                    break;
                }
            }

            copy.description = "";
            copy.tail = "";

            // Prepare edit
            SetSelectedObstacle(copy, true);
        }

        /// <summary>
        /// Deletes the current obstacle by id, and the canvas stays disabled until the response
        /// arrives.
        /// </summary>
        public void OnClick_Delete()
        {
            GetComponentInParent<CanvasGroup>().interactable = false;

            DeleteRequest postData = new DeleteRequest(new uint[] { m_CurrentObstacle.id });
            TeldelixWebRequest<JsonResponse> request = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "deleteObstacle.php", postData);
            StartCoroutine(OnDeleteObstacleResponse(request));
        }

        /// <summary>
        /// Uses the same queue wait as the other requests. On success it removes profile entries
        /// matching m_CurrentObstacle's id as it stands when the response arrives, then clears the
        /// selection and rebuilds the list.
        /// </summary>
        private IEnumerator OnDeleteObstacleResponse(TeldelixWebRequest<JsonResponse> request)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());
            yield return request.SendWebRequest();

            GetComponentInParent<CanvasGroup>().interactable = true;

            if (request.isError)
            {
                request.LogOut();
                yield break;
            }

            JsonResponse response = request.response;
            if (response.error.err_numb == 1) // Success
            {
                for (int i = 0; i < UserProfile.currentUser.userObstacles.Count; i++)
                {
                    if (UserProfile.currentUser.userObstacles[i].id == m_CurrentObstacle.id)
                    {
                        UserProfile.currentUser.userObstacles.RemoveAt(i);
                    }
                }

                ClearSelectedObstacle();
                PopulateUserObstacleList();
            }
            else
            {
                request.ShowError();
            }
        }

        /// <summary>
        /// Facility 0 with a zero position detaches the obstacle for today, and RefreshUI treats
        /// facility 0 as unplaced.
        /// </summary>
        public void OnClick_Remove()
        {
            UpdateObstacleFacility(m_CurrentObstacle, 0, Vector3.zero);
        }
        #endregion

        #region Obstacle Properties

        /// <summary>
        /// Handler for every input field. Text is copied into the working copy only from editable
        /// fields, so read-only text written by RefreshUI is never taken back.
        /// </summary>
        public void OnValueChanged_InputField()
        {
            if (m_ModifiedObstacle == null)
            {
                return;
            }

            if (m_InputDescription.interactable)
            {
                m_ModifiedObstacle.description = m_InputDescription.text;
            }
            if (m_InputOwner.interactable)
            {
                m_ModifiedObstacle.owner = m_InputOwner.text;
            }
            if (m_InputID.interactable)
            {
                m_ModifiedObstacle.tail = m_InputID.text;
            }

            // An editable dimension that does not parse, including an empty one, falls back to the
            // type default and skips the refresh, so buttons and preview stay as they were.
            bool hasChanges = true;
            for (int i = 0; i < m_InputDimensions.Length; i++)
            {
                if (m_InputDimensions[i].interactable)
                {
                    float value;
                    if (float.TryParse(m_InputDimensions[i].text, out value))
                    {
                        // Typed values are in the preferred unit and are stored back in feet, the
                        // inverse of GetDimensionString.
                        m_ModifiedObstacle.Dimensions[i] = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(value);
                    }
                    else
                    {
                        m_ModifiedObstacle.Dimensions[i] = m_ModifiedObstacle.obstacleType.GetDefaultDimension(i);
                        hasChanges = false;
                    }
                }
            }
            m_ModifiedObstacle.RefreshDimensions();

            if (hasChanges)
            {
                RefreshUI();
            }
        }
        #endregion

        #region Reset UI

        /// <summary>
        /// Returns the frame to the empty state: no selection, all fields blank, and RefreshUI
        /// disables every control.
        /// </summary>
        private void ClearSelectedObstacle()
        {
            m_CurrentObstacle = null;
            m_ModifiedObstacle = null;

            m_InputDescription.text = "";
            m_InputOwner.text = "";
            m_InputID.text = "";
            m_InputArea.text = "";
            m_InputLocation.text = "";
            for (int i = 0; i < m_InputDimensions.Length; i++)
            {
                m_InputDimensions[i].text = "";
            }

            // Clear vertex editor
            if (Application.isEditor && m_VertexMaker.isEditing)
            {
                // Ends any vertex editing in the editor, because the obstacle it was given is no
                // longer selected.
                m_VertexMaker.End();
            }

            RefreshUI();
        }

        /// <summary>
        /// Recomputes control states and previews from m_CurrentObstacle, m_ModifiedObstacle and
        /// m_CurrentTab after each selection or edit.
        /// </summary>
        private void RefreshUI()
        {
            // With nothing selected, every button and field is disabled and the previews are
            // hidden.
            if (m_CurrentObstacle == null)
            {
                m_btnSave.interactable = false;
                m_btnPlace.interactable = false;
                m_btnDelete.interactable = false;
                m_btnRemove.interactable = false;
                m_btnCopy.interactable = false;

                m_InputDescription.interactable = false;
                m_InputOwner.interactable = false;
                m_InputID.interactable = false;
                m_InputArea.interactable = false;
                m_InputLocation.interactable = false;
                for (int i = 0; i < m_InputDimensions.Length; i++)
                {
                    m_InputDimensions[i].interactable = false;
                }

                m_ObstaclePreviewFill.enabled = false;
                m_ObstaclePreviewOutline.enabled = false;
                m_DimensionPreview.enabled = false;

                return;
            }

            // Check save state
            bool hasWriteAccess = UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles);

            if (m_CurrentTab == m_ExistingTab)
            {
                // Save needs write access, all required fields filled and a real change from the
                // selection.
                m_btnSave.interactable = hasWriteAccess && DidUserFillRequiredFields() && !m_CurrentObstacle.DataEquals(m_ModifiedObstacle);

                uint facilityID = m_ModifiedObstacle.GetFacilityID(DateTime.Today);
                // Remove and Place exclude each other: facility 0 today means unplaced, so only
                // Place is offered, while any other id offers only Remove.
                m_btnRemove.interactable = hasWriteAccess && facilityID != 0;
                m_btnPlace.interactable = hasWriteAccess && facilityID == 0;

                m_btnDelete.interactable = hasWriteAccess;
                m_btnCopy.interactable = hasWriteAccess;
            }
            else if (m_CurrentTab == m_NewTab)
            {
                // On the new tab Save needs only the required fields, because write access was
                // checked when the tab was entered.
                m_btnSave.interactable = DidUserFillRequiredFields();
                m_btnCancel.interactable = true;

                m_InputID.interactable = true;
            }

            m_InputDescription.interactable = hasWriteAccess;
            m_InputOwner.interactable = hasWriteAccess;

            // Enable/disable dimension fields
            float[] dimensions = m_ModifiedObstacle.Dimensions;

            // Editable dimension fields form the range [writeableStart, writeableEnd), starting
            // one past the type's autoConnectStartIndex and wrapping at the array length. For 4
            // dimensions with index 3, start 4 wraps to 0 and end is 3 + 0 = 3, so fields 0 to 2
            // are editable and field 3 is read-only. If the type is symmetrical, end is 2 and only
            // fields 0 and 1 are editable.
            int writeableStart = m_ModifiedObstacle.obstacleType.autoConnectStartIndex + 1;
            if (writeableStart >= dimensions.Length)
            {
                writeableStart -= dimensions.Length;
            }

            int writeableEnd = dimensions.Length - 1; // does not include final vertex
            if (m_ModifiedObstacle.obstacleType.isSymmetrical)
            {
                writeableEnd = dimensions.Length / 2; // does not include final vertex
            }
            writeableEnd += writeableStart;

            if (writeableEnd > dimensions.Length)
            {
                writeableEnd -= dimensions.Length;
            }

            for (int i = 0; i < m_InputDimensions.Length; i++)
            {
                m_InputDimensions[i].interactable = hasWriteAccess && writeableStart <= i && i < writeableEnd;
            }
            // Read-only fields show the current value with its unit symbol, while editable fields
            // keep what the user typed.
            for (int i = 0; i < m_InputDimensions.Length && i < dimensions.Length; i++)
            {
                if (!m_InputDimensions[i].interactable)
                {
                    m_InputDimensions[i].text = GetDimensionString(dimensions[i], true);
                }
            }

            // Update area field
            float areaInSqFt = MathUtility.GetAreaFromPolygon(m_ModifiedObstacle.GetVertices(), m_ModifiedObstacle.GetTriangles());

            // Area is computed in square feet from the working copy's vertices and triangles, then
            // converted and shown without decimals, followed by " sq " and the unit symbol.
            string unitSymbol = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
            m_InputArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(areaInSqFt).ToString("N0") + " sq " + unitSymbol;

            // Update visual preview
            m_ObstaclePreviewFill.Initialize(m_ModifiedObstacle.GetVertices(), m_ModifiedObstacle.GetTriangles(), m_ModifiedObstacle.GetUVs(), m_ModifiedObstacle.GetTexture());
            m_ObstaclePreviewOutline.Initialize(m_ModifiedObstacle.GetVertices(), 1f);

            m_ObstaclePreviewFill.enabled = true;
            // Only the obstacle type with id 8 shows an outline; all other types show only the
            // fill.
            m_ObstaclePreviewOutline.enabled = m_ModifiedObstacle.obstacleType.id == 8;

            m_DimensionPreview.sprite = m_ModifiedObstacle.GetDimensionsSprite();
            // The dimension diagram is shown only when the obstacle provides a sprite.
            m_DimensionPreview.enabled = m_DimensionPreview.sprite != null ? true : false;
        }

        /// <summary>
        /// Cancel belongs to the new tab, while Delete, Remove, Place and Copy belong to the
        /// existing tab.
        /// </summary>
        private void ShowTabButtons(Toggle selectedTab)
        {
            m_btnCancel.gameObject.SetActive(selectedTab == m_NewTab);
            m_btnDelete.gameObject.SetActive(selectedTab == m_ExistingTab);
            m_btnRemove.gameObject.SetActive(selectedTab == m_ExistingTab);
            m_btnPlace.gameObject.SetActive(selectedTab == m_ExistingTab);
            m_btnCopy.gameObject.SetActive(selectedTab == m_ExistingTab);
        }

        /// <summary>
        /// Required fields are every editable dimension field and the ID field, and any blank one
        /// keeps Save disabled.
        /// </summary>
        private bool DidUserFillRequiredFields()
        {
            for (int i = 0; i < m_InputDimensions.Length; i++)
            {
                if (m_InputDimensions[i].interactable && string.IsNullOrEmpty(m_InputDimensions[i].text))
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(m_InputID.text))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Debug

        /// <summary>
        /// Developer shortcut: Shift+Tab turns the vertex editor on or off for the selected
        /// obstacle while the tab is open.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!UserProfile.currentUser.isDeveloper) { return; }
            if (!isOpen) { return; }
            if (m_CurrentObstacle == null) { return; }

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Tab))
            {
                if (m_VertexMaker.isEditing)
                {
                    m_VertexMaker.End();
                }
                else
                {
                    // Scales the first two dimensions so the longer one matches the preview's
                    // shorter side. For dimensions of 40 by 20 in a 300 by 200 preview, the values
                    // are divided by 40 and multiplied by 200, giving 200 by 100.
                    Vector2 dim = new Vector2(m_CurrentObstacle.Dimensions[0], m_CurrentObstacle.Dimensions[1]);
                    Vector2 nativeSize = m_ObstaclePreviewFill.GetComponent<RectTransform>().rect.size;

                    float divVal = 1f;
                    if (dim.x > dim.y)
                    {
                        divVal = dim.x;
                    }
                    else
                    {
                        divVal = dim.y;
                    }

                    float scale = nativeSize.y;
                    if (nativeSize.x < nativeSize.y)
                    {
                        scale = nativeSize.x;
                    }

                    dim /= divVal;
                    dim *= scale;
                    m_VertexMaker.Begin(m_CurrentObstacle, m_ObstaclePreviewFill.offset, dim);
                }
            }
        }

        /// <summary>
        /// When the tab closes, closes help and, in the editor, ends any vertex editing.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();
            m_btnHelp.CloseHelp();

            if (Application.isEditor)
            {
                if (m_VertexMaker.isEditing)
                {
                    m_VertexMaker.End();
                }
            }
        }

        #endregion
    }
}
