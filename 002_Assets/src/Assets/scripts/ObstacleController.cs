/*
 * Drives an obstacle editing panel. It lists the current user's saved obstacles, or obstacle types
 * while creating one, shows the selected obstacle's owner, description, location, area and
 * dimensions, and draws a filled preview of its shape. The obstacle list switches between two
 * modes by swapping which click handler it calls. CurrentObstacle is the state that every handler
 * reads and writes. Saves, updates, moves and deletes go to the server as web requests run in
 * coroutines, and the parent CanvasGroup stays non-interactive until the reply arrives; the local
 * profile changes only when the reply's err_numb is 1.
 */
using System.Collections;
using System;
using System.IO;
using UnityEngine;
using TMPro;

using UserInterface.Dialogs;
using UserInterface.Generic;
using Data;
using Data.Json;
using Data.User;
using Utility;
using System.Collections.Generic;
using UnityEngine.UI;

public class ObstacleController : MonoBehaviour
{
    /// <summary>
    /// _facilitiesList is the pop-up of target facilities for Move and Place; _obstaclesList holds
    /// either saved obstacles or obstacle types, depending on the mode.
    /// </summary>
    [SerializeField] UserInterface.Generic.ListBox _facilitiesList;
    [SerializeField] UserInterface.Generic.ListBox _obstaclesList;
    /// <summary>
    /// Text items are used for obstacles and facilities; image items are used only for obstacle
    /// types, which show a sprite.
    /// </summary>
    [SerializeField] GameObject _prefabListBoxTextItem;
    [SerializeField] GameObject _prefabListBoxImageItem;
    [SerializeField] private GameObject _drawPanel;
    /// <summary>
    /// True while the panel is in Create New mode; it decides which branch OnClickNew takes on its
    /// next click.
    /// </summary>
    private bool _creatingNewObstacle;
    /// <summary>
    /// Set when a not-yet-saved obstacle is placed, so that OnSaveObstacleResponse follows the add
    /// with a facility assignment to _lastChosenFacility.
    /// </summary>
    private bool _placingNewObstacle = false;
    /// <summary>
    /// Facility most recently picked from _facilitiesList; the save response reads it only when
    /// _placingNewObstacle is set.
    /// </summary>
    private UserFacility _lastChosenFacility;

    [Space]
    [HeaderAttribute("Obstacle Details")]
    [SerializeField] private TMP_InputField _obstacleDescription;
    [SerializeField] private TMP_InputField _obstacleLocation;
    [SerializeField] private TMP_InputField _obstacleOwner;
    [SerializeField] private TMP_InputField _obstacleArea;
    [SerializeField] private Image _currentObstacleImage;
    /// <summary>
    /// SetSelectedObstacle writes m_InputDimensions[i] for every dimension, so this array needs at
    /// least as many entries as the largest dimension count of any obstacle.
    /// </summary>
    [SerializeField] private TMP_InputField[] m_InputDimensions;
    [SerializeField] private PolygonRenderer m_ObstaclePreviewFill;
    [SerializeField] private LineRendererUI m_ObstaclePreviewOutline;
    [SerializeField] private Image m_DimensionPreview;
    [SerializeField] private UserInterface.Facility.Editor_VertexMaker m_VertexMaker;
    [Space]
    [HeaderAttribute("Buttons")]
    [SerializeField] private TMP_Text _newButtonText;
    [SerializeField] private Image _newButtonImage;
    [SerializeField] private UnityEngine.UI.Button _saveButton;
    [SerializeField] private TMP_Text _moveButtonText;
    [SerializeField] private GameObject _deleteButton;
    [SerializeField] private UnityEngine.UI.Button _moveButton;
    [SerializeField] private UserInterface.Facility.FacilityRenderer _facilityRenderer;
    [SerializeField] private FacilityController _facilityController;

    /// <summary>
    /// The obstacle shown in the detail fields, or null when nothing is selected. A new obstacle
    /// keeps id 0 until the server assigns one.
    /// </summary>
    public UserObstacle CurrentObstacle = null;

    void Awake()
    {
        // Asks for preferences, facilities and obstacles in one call; the panel is filled only in
        // OnFetchProfileComplete.
        UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Preferences | UserProfile.DataType.Facilities | UserProfile.DataType.Obstacles);
    }
	/// <summary>
	/// Clears the selection and rebuilds the facility pop-up while it is hidden. The handler is
	/// removed before it is added, so repeated Open calls leave exactly one subscription.
	/// </summary>
	public void Open()
	{
		CurrentObstacle = null;
		_obstaclesList.resetItemToggles();

		CurrentObstacle = null;

		_facilitiesList.gameObject.SetActive(false);
		PopulateFacilitiesList();
		_facilitiesList.onSelectedItemCB -= OnClick_MoveOrPlaceItem;
		_facilitiesList.onSelectedItemCB += OnClick_MoveOrPlaceItem;
		_moveButton.gameObject.SetActive(false);

	}
	/// <summary>
	/// Leaves create mode, rebuilds the saved-obstacle list and shows its first entry, so the
	/// details go back to a stored obstacle.
	/// </summary>
	public void Close()
    {
		CloseCreateNewObstacle();
        CurrentObstacle = null;
        _obstaclesList.resetItemToggles();
        _moveButton.gameObject.SetActive(false);

        PopulateUserObstacleList();

        // The index is set before the count check; on an empty list nothing is shown and
        // CurrentObstacle stays null.
        _obstaclesList.selectedIndex = 0;
        if (_obstaclesList.count != 0)
        {
            CurrentObstacle = _obstaclesList.selectedItem.userData as UserObstacle;
            SetSelectedObstacle(CurrentObstacle);
        }
    }
    /// <summary>
    /// Callback for the profile fetch started in Awake. It unlocks the panel and shows the first
    /// saved obstacle if one exists.
    /// </summary>
    private void OnFetchProfileComplete()
    {
        GetComponentInParent<CanvasGroup>().interactable = true;

        PopulateUserObstacleList();

        _obstaclesList.selectedIndex = 0;
        if (_obstaclesList.count != 0)
        {
            CurrentObstacle = _obstaclesList.selectedItem.userData as UserObstacle;
            SetSelectedObstacle(CurrentObstacle);
        }
        _moveButton.enabled = true;
		PopulateFacilitiesList();
    }
    /// <summary>
    /// Puts the obstacle list into saved-obstacle mode. It detaches the type handler and attaches
    /// the user-obstacle handler once; removing first avoids a double subscription. It then adds
    /// one text item per profile obstacle, with the obstacle stored as its userData.
    /// </summary>
    private void PopulateUserObstacleList()
    {
		_obstaclesList.onSelectedItemCB -= OnClick_ObstacleType;
        _obstaclesList.onSelectedItemCB -= OnClick_UserObstacle;
        _obstaclesList.onSelectedItemCB += OnClick_UserObstacle;
        _obstaclesList.Clear();

        for (int i = 0; i < UserProfile.currentUser.userObstacles.Count; i++)
        {
            UserObstacle userObstacle = UserProfile.currentUser.userObstacles[i];

            ListBoxItem item = ListBoxItem.Create(_prefabListBoxTextItem, userObstacle.description);
            item.userData = userObstacle;

            _obstaclesList.AddItem(item);
        }
    }
    /// <summary>
    /// Runs in create mode when a type is picked. It builds a fresh UserObstacle with that type's
    /// default dimensions and shows it. Every input that DrawObstacle left editable is then blanked
    /// so the user types new values; read-only inputs keep their derived text.
    /// </summary>
    private void OnClick_ObstacleType(ListBoxItem item)
    {
        ObstacleType obstacleType = item.userData as ObstacleType;
        UserObstacle userObstacle = new UserObstacle();
        userObstacle.typeID = obstacleType.id;
        userObstacle.Dimensions = obstacleType.GetDefaultDimensions();

        SetSelectedObstacle(userObstacle, false);

        for (int i = 0; i < m_InputDimensions.Length; i++)
        {
            if (m_InputDimensions[i].interactable)
            {
                m_InputDimensions[i].text = "";
            }
        }
    }
    /// <summary>
    /// Handler in saved-obstacle mode; it also reveals the Move button that Open hides.
    /// </summary>
    private void OnClick_UserObstacle(ListBoxItem item)
    {
        SetSelectedObstacle(item.userData as UserObstacle);
        
        _moveButton.gameObject.SetActive(true);

    }
    /// <summary>
    /// Rebuilds the facility pop-up from the profile; each item carries its UserFacility, which
    /// OnClick_MoveOrPlaceItem reads back.
    /// </summary>
    private void PopulateFacilitiesList()
    {
        _facilitiesList.Clear();
        for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
        {
            UserFacility userFacility = UserProfile.currentUser.userFacilities[i];

            ListBoxItem item = ListBoxItem.Create(_prefabListBoxTextItem, userFacility.nameA, userFacility.nameB, null);
            item.userData = userFacility;

            _facilitiesList.AddItem(item);
        }
    }
    /// <summary>
    /// Puts the obstacle list into type-picking mode with the same handler swap as
    /// PopulateUserObstacleList. The types are copied into a new list, so removing type id 8 leaves
    /// AppData.obstacleTypes untouched.
    /// </summary>
    private void PopulateObstacleTypeList()
    {
		_obstaclesList.onSelectedItemCB -= OnClick_UserObstacle;
        _obstaclesList.onSelectedItemCB -= OnClick_ObstacleType;
        _obstaclesList.onSelectedItemCB += OnClick_ObstacleType;
        _obstaclesList.Clear();

        List<ObstacleType> obstacleTypes = new List<ObstacleType>(AppData.obstacleTypes);
        obstacleTypes.RemoveAll(obstacleType => obstacleType.id == 8);

        for (int i = 0; i < obstacleTypes.Count; i++)
        {
            Sprite image = obstacleTypes[i].GetSprite();

            ListBoxItem item = ListBoxItem.Create(_prefabListBoxImageItem, obstacleTypes[i].name, image);
            item.userData = obstacleTypes[i];

            _obstaclesList.AddItem(item);
        }
    }
    /// <summary>
    /// Fills the detail fields from an obstacle and makes it current. The location comes from the
    /// facility the obstacle is assigned to for today's date, and is blank if the profile has no
    /// such facility. DrawObstacle runs last to set which inputs are editable and to redraw the
    /// preview.
    /// </summary>
    private void SetSelectedObstacle(UserObstacle userObstacle, bool showUnits = true)
    {
        ClearSelectedObstacle();

        uint userFacilityID = userObstacle.GetFacilityID(DateTime.Today);
        UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(userFacilityID);

        _obstacleOwner.text = userObstacle.owner;
        _obstacleDescription.text = userObstacle.description;
        // DrawObstacle, called at the end of this method, replaces this text with the polygon area
        // and a unit.
        _obstacleArea.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(userObstacle.GetArea()).ToString();
        // Save is enabled only if the description just written is non-empty.
        EnableSave();
        _obstacleLocation.text = userFacility != null ? userFacility.nameA + " " + userFacility.nameB : "";

        float[] dimensions = userObstacle.Dimensions;
        for (int i = 0; i < dimensions.Length; i++)
        {
            m_InputDimensions[i].text = GetDimensionString(dimensions[i], false);
        }

        // Symmetrical types show only half their inputs, using integer division: 6 dimensions show
        // inputs 0 to 2, and 5 show inputs 0 and 1.
        int modifiableDimensionInputCount = dimensions.Length;
        if (userObstacle.obstacleType.isSymmetrical)
        {
            modifiableDimensionInputCount /= 2;
        }
        for (int i = 0; i < m_InputDimensions.Length; i++)
        {
            m_InputDimensions[i].gameObject.SetActive(i < modifiableDimensionInputCount);
        }

        CurrentObstacle = userObstacle;
        DrawObstacle();
    }
    private void ClearSelectedObstacle()
    {
        CurrentObstacle = null;
    }
    /// <summary>
    /// Toggles Create New mode, but only for users with obstacle write access. Closing restores the
    /// buttons and the saved-obstacle list. Opening replaces CurrentObstacle with an unsaved 10 by
    /// 10 foot obstacle, lists obstacle types and hides Move.
    /// </summary>
    public void OnClickNew()
    {
		if(!UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles))
		{
			InfoDialog.Create(AppConstants.infoPrefix + "You do not have Obstacle Write Access", "OK");
			return;
		}
		else 
		if (_creatingNewObstacle)
        {
            // OnClick Close
            _newButtonImage.color = new Color32(31, 101, 251, 255);
            _newButtonText.text = "Create New";
            _creatingNewObstacle = false;
            _deleteButton.SetActive(true);
            CurrentObstacle = null;
            _moveButton.gameObject.SetActive(true);
            _moveButton.interactable = true;
            _moveButtonText.text = "Move";
            _facilitiesList.m_ToggleGroup.SetAllTogglesOff();
            _facilitiesList.gameObject.SetActive(false);

            PopulateUserObstacleList();
        } else
        {
            // OnClick Create New
            _facilitiesList.m_ToggleGroup.SetAllTogglesOff();
            _facilitiesList.gameObject.SetActive(false);

            _newButtonText.text = "Close";
            _newButtonImage.color = new Color32(242, 72, 34, 255);
            _creatingNewObstacle = true;
            _deleteButton.SetActive(false);
            CurrentObstacle = new UserObstacle();
            // Id 0 marks the obstacle as unsaved; OnClick_Save and OnClick_MoveOrPlaceItem send
            // such obstacles to the add endpoint instead of update.
            CurrentObstacle.id = 0;
            CurrentObstacle.Dimensions = new float[2];
            CurrentObstacle.Dimensions[0] = 10;
            CurrentObstacle.Dimensions[1] = 10;
            _moveButtonText.text = "Place";
            _moveButton.interactable = false;
            _moveButton.gameObject.SetActive(false);

            PopulateObstacleTypeList();
        }
    }
    /// <summary>
    /// Restores the same button state as the close branch of OnClickNew. It then forces the canvas,
    /// the layout and the text meshes to rebuild, so the new labels and sizes appear at once.
    /// </summary>
    void ResetNewButton()
	{
        _newButtonImage.color = new Color32(31, 101, 251, 255);
		_newButtonText.text = "Create New";
		_creatingNewObstacle = false;
		_deleteButton.SetActive(true);
		CurrentObstacle = null;
		_moveButton.gameObject.SetActive(true);
		_moveButton.interactable = true;
		_moveButtonText.text = "Move";
		
		_facilitiesList.m_ToggleGroup.SetAllTogglesOff();
		_facilitiesList.gameObject.SetActive(false);

		Canvas.ForceUpdateCanvases();
		UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(base.gameObject.GetComponent<RectTransform>());
        
        _newButtonText.ForceMeshUpdate();
        _moveButtonText.ForceMeshUpdate();
    }
    /// <summary>
    /// Leaves create mode without clearing CurrentObstacle, so SetListToSelectedObstacle can
    /// highlight that obstacle by id after the list is rebuilt.
    /// </summary>
    void CloseCreateNewObstacle()
    {
        _newButtonImage.color = new Color32(31, 101, 251, 255);
        _newButtonText.text = "Create New";
        _creatingNewObstacle = false;
        _deleteButton.SetActive(true);
        _moveButtonText.text = "Move";

        PopulateUserObstacleList();
        SetListToSelectedObstacle();
    }
    /// <summary>
    /// Makes the label and list changes for entering create mode; unlike OnClickNew, it leaves
    /// CurrentObstacle and the Move button unchanged.
    /// </summary>
    void OpenCreateNewObstacle()
    {
        _newButtonText.text = "Close";
        _newButtonImage.color = new Color32(242, 72, 34, 255);
        _creatingNewObstacle = true;
        _deleteButton.SetActive(false);
        _moveButtonText.text = "Place";

        PopulateObstacleTypeList();
    }
    public void EnableSave()
    {
        _saveButton.interactable = _obstacleDescription.text != string.Empty;
    }
    /// <summary>
    /// After the access and null checks it locks the panel. An obstacle with id above 0 is sent to
    /// the update endpoint. An unsaved one first gets a random tail and is sent to the add
    /// endpoint. The matching response coroutine unlocks the panel again.
    /// </summary>
    public void OnClick_Save()
    {
		if(!UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles))
		{
			InfoDialog.Create(AppConstants.infoPrefix + "You do not have Obstacle Write Access", "OK");
			return;
		}
        if (CurrentObstacle == null)
        {
            return;
        }
		GetComponentInParent<CanvasGroup>().interactable = false;
        string tail = string.Empty;
        // Eight characters are drawn from lowercase letters and digits; the tail is attached only
        // for a new obstacle, and a reply with err_numb 2 reports that it already exists.
        for (int i = 0; i < 8; i++)
        {
            tail += "abcdefghijklmnopqrstuvwxyz0123456789"[UnityEngine.Random.Range(0, "abcdefghijklmnopqrstuvwxyz0123456789".Length)];
        }

        if (CurrentObstacle.id > 0)
        {
            UpdateObstacle(CurrentObstacle);
        }
        else
        {
            CurrentObstacle.tail = tail;
            Debug.Log("Tail: " + tail);
            ModifyUserObstacleRequest modifyUserObstacleRequest = new ModifyUserObstacleRequest(new UserObstacle[] { CurrentObstacle });
            TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addObstacle.php", modifyUserObstacleRequest);
            StartCoroutine(OnSaveObstacleResponse(request));
        }
        
        _moveButton.interactable = true;

        // Refresh is called as soon as the request coroutine has started, before its response is
        // handled; a false result shows the hierarchy error dialog.
        if (!_facilityRenderer.Refresh())
        {
            ShowError_InvalidHierarchy();
        }
    }
    void ShowError_InvalidHierarchy()
    {
        InfoDialog.Create(AppConstants.errorPrefix + "Cannot view facility.\nA child facility contains this facility. Change this facility's parent to continue.", "OK");
    }
    /// <summary>
    /// Flushes the request queue and waits until it is empty, so earlier queued requests finish
    /// before this one is sent. A transport error logs the user out and skips the rest. Every other
    /// path ends in CloseCreateNewObstacle.
    /// </summary>
    IEnumerator OnSaveObstacleResponse(TeldelixWebRequest<UserDataResponse> request)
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
        switch (response.error.err_numb)
        {
            case 1:
                // Only the first returned obstacle is read, matching the single obstacle sent; its
                // server id is copied into CurrentObstacle before it is added to the profile.
                UserObstacle serverUserObstacle = response.obstacles[0];
                CurrentObstacle.id = serverUserObstacle.id;

                UserProfile.currentUser.AddObstacle(CurrentObstacle);
                
                Debug.Log(string.Format("ObstacleID {0}", CurrentObstacle.id));

                // When this save came from Place, the new obstacle is then assigned to the chosen
                // facility at the centre of its bounds, and OnClickNew takes its close branch to
                // leave create mode.
                if (_placingNewObstacle)
                {
                    UpdateObstacleFacility(CurrentObstacle, _lastChosenFacility.id, _lastChosenFacility.GetBounds().center);
                    _placingNewObstacle = false;
                    OnClickNew();
                }

                // Shows the server's copy, which also becomes CurrentObstacle again after
                // OnClickNew may have nulled it.
                SetSelectedObstacle(serverUserObstacle);

                break;
            case 2:
                InfoDialog.Create(AppConstants.infoPrefix + "Obstacle tail already exists.", "OK");
                break;
            default:
                request.ShowError();
                break;
        }
		CloseCreateNewObstacle();
	}
    /// <summary>
    /// Sends the whole obstacle to the update endpoint; on success the handler copies this same
    /// object into the profile.
    /// </summary>
    private void UpdateObstacle(UserObstacle userObstacle)
    {
        ModifyUserObstacleRequest modifyUserObstacleRequest = new ModifyUserObstacleRequest(new UserObstacle[] { userObstacle });
        TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateObstacle.php", modifyUserObstacleRequest);
        StartCoroutine(OnUpdateObstacleResponse(request, userObstacle));
    }
    /// <summary>
    /// On success it replaces each profile entry with a matching id by a copy made with new
    /// UserObstacle(userObstacle, true). It then rebuilds the list and reselects the obstacle. Any
    /// other code shows the request's error.
    /// </summary>
    IEnumerator OnUpdateObstacleResponse(TeldelixWebRequest<UserDataResponse> request, UserObstacle userObstacle)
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
        if (response.error.err_numb == 1)
        {
            for (int i = 0; i < UserProfile.currentUser.userObstacles.Count; i++)
            {
                if (UserProfile.currentUser.userObstacles[i].id == userObstacle.id)
                {
                    UserProfile.currentUser.userObstacles[i] = new UserObstacle(userObstacle, true);
                }
            }
            PopulateUserObstacleList();
            SetSelectedObstacle(userObstacle);
            SetListToSelectedObstacle();
        }
        else
        {
            request.ShowError();
        }
    }
    /// <summary>
    /// Selects the list row whose obstacle id matches CurrentObstacle; if ids repeat, the last
    /// match wins. The first loop only logs. Both callers rebuild the list in saved-obstacle mode
    /// first, because rows are read as UserObstacle.
    /// </summary>
    private void SetListToSelectedObstacle()
    {
        if(CurrentObstacle == null)
        {
            return;
        }
        Debug.Log(string.Format("List length: {0}", _obstaclesList.Items.Count));
        foreach(ListBoxItem item in _obstaclesList.Items)
        {
            UserObstacle listObstacle = item.userData as UserObstacle;
            Debug.Log(string.Format("OBSTACLE ID: {0}", listObstacle.id));
        }
        for (int i = 0; i < _obstaclesList.Items.Count; i++)
        {
            UserObstacle listObstacle = _obstaclesList.Items[i].userData as UserObstacle;
            Debug.Log(listObstacle.id);
            if (CurrentObstacle.id == listObstacle.id)
            {
                Debug.Log(string.Format("SEL OBST: {0} listObstacl: {1}", CurrentObstacle.id, listObstacle.id));
                _obstaclesList.selectedIndex = i;
            }
        }
    }
    /// <summary>
    /// Copies edits back into CurrentObstacle, reading only inputs that are interactable. Each
    /// parsed number is converted from the preferred unit to feet. An empty or unparsable entry
    /// stores the type's default for that index and suppresses the redraw.
    /// </summary>
    public void OnValueChanged_InputField()
    {
        if (CurrentObstacle == null)
        {
            return;
        }

        if (_obstacleOwner.interactable)
        {
            CurrentObstacle.owner = _obstacleOwner.text;
        }
        if (_obstacleDescription.interactable)
        {
            CurrentObstacle.description = _obstacleDescription.text;
        }

        bool allDimensionsEntered = true;
        for (int i = 0; i < m_InputDimensions.Length; i++)
        {
            if (m_InputDimensions[i].interactable)
            {
                float val;
                if (float.TryParse(m_InputDimensions[i].text, out val))
                {
                    CurrentObstacle.Dimensions[i] = UserProfile.currentUser.userPrefs.ConvertPreferredUnitToFeet(val);
                }
                else
                {
                    CurrentObstacle.Dimensions[i] = CurrentObstacle.obstacleType.GetDefaultDimension(i);
                    allDimensionsEntered = false;
                }
            }
        }
        // RefreshDimensions runs even when the input was incomplete; only DrawObstacle waits until
        // every editable value parses.
        CurrentObstacle.RefreshDimensions();
        if (allDimensionsEntered)
        {
            DrawObstacle();
        }
    }
    /// <summary>
    /// Editable inputs form a run that starts one past the type's autoConnectStartIndex and wraps
    /// to 0 past the end. For example, with 4 dimensions and start index 3 on a non-symmetrical
    /// type, fixedIndex 4 wraps to 0, dimensionCount is 3 and modIndex is 3, so inputs 0 to 2 are
    /// editable and input 3 is derived.
    /// </summary>
    void DrawObstacle()
    {
        float[] dimensions = CurrentObstacle.Dimensions;

        int fixedIndex = CurrentObstacle.obstacleType.autoConnectStartIndex + 1;
        if (fixedIndex >= dimensions.Length)
        {
            fixedIndex -= dimensions.Length;
        }

        int dimensionCount = dimensions.Length - 1;
        if (CurrentObstacle.obstacleType.isSymmetrical)
        {
            dimensionCount = dimensions.Length / 2;
        }

        int modIndex = fixedIndex + dimensionCount;
        if (modIndex > dimensions.Length)
        {
            modIndex -= dimensions.Length;
        }

        bool all_dims_gucci = true;

        for (int i = 0; i < m_InputDimensions.Length; i++)
        {
            m_InputDimensions[i].interactable = all_dims_gucci && fixedIndex <= i && i < modIndex;
        }
        // Read-only inputs show the stored value with a unit symbol; editable ones keep what the
        // user typed.
        for (int i = 0; i < m_InputDimensions.Length && i < dimensions.Length; i++)
        {
            if (!m_InputDimensions[i].interactable)
            {
                m_InputDimensions[i].text = GetDimensionString(dimensions[i], true);
            }
        }

        // The area is computed in square feet from the triangulated vertices and shown in the
        // preferred unit with no decimals.
        float area = MathUtility.GetAreaFromPolygon(CurrentObstacle.GetVertices(), CurrentObstacle.GetTriangles());
        string unitSymbol = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
        _obstacleArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(area).ToString("N0") + " sq " + unitSymbol;

        m_ObstaclePreviewFill.Initialize(CurrentObstacle.GetVertices(), CurrentObstacle.GetTriangles(), CurrentObstacle.GetUVs(), CurrentObstacle.GetTexture());
        m_ObstaclePreviewOutline.Initialize(CurrentObstacle.GetVertices(), 1f);

        m_ObstaclePreviewFill.enabled = true;
        // The outline is drawn only for obstacle type id 8, the same type left out of the
        // create-mode list.
        m_ObstaclePreviewOutline.enabled = (CurrentObstacle.obstacleType.id == 8);

        // The dimension preview image is shown only when a sprite has been assigned to it.
        m_DimensionPreview.enabled = m_DimensionPreview.sprite != null;
    }
    /// <summary>
    /// Converts a stored feet value to the preferred unit and formats it with "N2", for example
    /// 1234.5 as "1,234.50" under an en-US culture; the unit symbol is appended on request.
    /// </summary>
    private string GetDimensionString(float dimension, bool showSymbol)
    {
        float convertedDimension = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimension);

        string returnString = convertedDimension.ToString("N2");
        if (showSymbol)
        {
            returnString = returnString + " " + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
        }

        return returnString;
    }
    /// <summary>
    /// Locks the panel and asks for confirmation. Cancelling unlocks it again; confirming sends
    /// CurrentObstacle's id as it is when the dialog answers.
    /// </summary>
    public void OnClick_Delete()
    {
        if (CurrentObstacle == null)
        {
            return;
        }
        GetComponentInParent<CanvasGroup>().interactable = false;

        ConfirmDialog.Create("Confirm:  Delete Selected Obstacle?", "Remove", didConfirm =>
        {
            if (didConfirm)
            {
                DeleteRequest deleteRequest = new DeleteRequest(new uint[] { CurrentObstacle.id });
                TeldelixWebRequest<JsonResponse> request = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "deleteObstacle.php", deleteRequest);
                StartCoroutine(OnDeleteObstacleResponse(request));
            }
            else
            {
                GetComponentInParent<CanvasGroup>().interactable = true;
            }
        });
    }
    /// <summary>
    /// On success it removes the profile entries with CurrentObstacle's id, clears the selection
    /// and rebuilds the list. The id is read after the request finishes, so CurrentObstacle must
    /// still hold the deleted obstacle at that point.
    /// </summary>
    IEnumerator OnDeleteObstacleResponse(TeldelixWebRequest<JsonResponse> request)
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
        if (response.error.err_numb == 1)
        {
            // remove obstacle from profile
            for (int i = 0; i < UserProfile.currentUser.userObstacles.Count; i++)
            {
                if (UserProfile.currentUser.userObstacles[i].id == CurrentObstacle.id)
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
    /// Move and Place share the facility pop-up and toggle its visibility; each first moves it to
    /// its own fixed anchored position.
    /// </summary>
    public void OnClick_Move()
    {
		_facilitiesList.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(1296.6f,-1130.7f);
        _facilitiesList.gameObject.SetActive(!_facilitiesList.gameObject.activeSelf);
    }
    public void OnClick_Place()
	{ 
		_facilitiesList.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(2259f,-1130.7f);
        _facilitiesList.gameObject.SetActive(!_facilitiesList.gameObject.activeSelf);
    }
    /// <summary>
    /// Remembers the picked facility and hides the pop-up. A saved obstacle is updated, the list
    /// and the facility screen are refreshed, and then it is assigned to the facility. An unsaved
    /// one gets a tail and is added with _placingNewObstacle set, so the assignment waits for the
    /// server id.
    /// </summary>
    private void OnClick_MoveOrPlaceItem(ListBoxItem item)
    {
        UserFacility userFacility = item.userData as UserFacility;
        _lastChosenFacility = userFacility;
        _facilitiesList.m_ToggleGroup.SetAllTogglesOff();
        _facilitiesList.gameObject.SetActive(false);
        if (CurrentObstacle == null)
        {
            return;
        }

        if(CurrentObstacle.id > 0)
        {
            UpdateObstacle(CurrentObstacle);
			PopulateUserObstacleList();
			_facilitiesList.m_ToggleGroup.SetAllTogglesOff(true);
			_facilityController.RefreshFacilityScreen();
        }
        else
        {
            string tail = string.Empty;
            for (int i = 0; i < 8; i++)
            {
                tail += "abcdefghijklmnopqrstuvwxyz0123456789"[UnityEngine.Random.Range(0, "abcdefghijklmnopqrstuvwxyz0123456789".Length)];
            }
    
            CurrentObstacle.tail = tail;
            Debug.Log("Tail: " + tail);
            _placingNewObstacle = true;
            ModifyUserObstacleRequest modifyUserObstacleRequest = new ModifyUserObstacleRequest(new UserObstacle[] { CurrentObstacle });
            TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addObstacle.php", modifyUserObstacleRequest);
			StartCoroutine(OnSaveObstacleResponse(request));
            PopulateUserObstacleList();
            _facilitiesList.m_ToggleGroup.SetAllTogglesOff(true);
			return;
        }

        // Reached only for saved obstacles, since the unsaved branch returns above; the position
        // is the centre of the facility's bounds.
        UpdateObstacleFacility(CurrentObstacle, userFacility.id, userFacility.GetBounds().center);
    }
    /// <summary>
    /// Sends a copy carrying a snapshot for today at the given facility and position; the original
    /// obstacle changes only once the server accepts it.
    /// </summary>
    private void UpdateObstacleFacility(UserObstacle userObstacle, uint userFacilityID, Vector3 position)
    {
        GetComponentInParent<CanvasGroup>().interactable = false;

        UserObstacle updateUserObstacle = new UserObstacle(userObstacle, true);
        updateUserObstacle.SetSnapshot(DateTime.Today, userFacilityID, position);
        ModifyUserObstacleRequest modifyUserObstacleRequest = new ModifyUserObstacleRequest(new UserObstacle[] { updateUserObstacle });
        TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateObstacle.php", modifyUserObstacleRequest);
        StartCoroutine(OnUpdateObstacleFacilityResponse(request, userObstacle, userFacilityID, position));
    }
    /// <summary>
    /// On success it applies the same snapshot to the local obstacle and, if the ids match, to
    /// CurrentObstacle too. It then shows the facility's nameA as the location, redraws the preview
    /// and hides the pop-up.
    /// </summary>
    IEnumerator OnUpdateObstacleFacilityResponse(TeldelixWebRequest<UserDataResponse> request, UserObstacle userObstacle, uint userFacilityID, Vector3 position)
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
        if (response.error.err_numb == 1)
        {
            userObstacle.SetSnapshot(DateTime.Today, userFacilityID, position);

            if (CurrentObstacle.id == userObstacle.id)
            {
                CurrentObstacle.SetSnapshot(DateTime.Today, userFacilityID, position);
            }
           
            UserFacility userFacility = UserProfile.currentUser.GetUserFacilityByID(userFacilityID); 
            _obstacleLocation.text = userFacility != null ? userFacility.nameA : "";

            DrawObstacle();
            _facilitiesList.m_ToggleGroup.SetAllTogglesOff();
            _facilitiesList.gameObject.SetActive(false);
		}
	    else
        {
            request.ShowError();
        }
    }
}
