using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Data;
using Data.Json;
using Data.Config;
using Data.User;
using Systems.Analytics;
using Systems.Networking;
using UserInterface.Facility;
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Facility.Timeline;
using Crosstales.FB;
using Utility;

namespace UserInterface.Tab
{
	public class FacilitiesTabController : TabController
	{
		[SerializeField] private Color m_ListBoxItemBackgroundColor = new Color(240/255f, 240/255f, 252/255f, 1);
		[SerializeField] private Color m_ListBoxHangarTextColor = new Color(0, 0, 0.5f, 1);
		[SerializeField] private Color m_ListBoxRampTextColor = new Color(160/255f, 0, 0, 1);
		[SerializeField] private Color m_ListBoxFleetTextColor = new Color(0, 0, 0.5f, 1);
		
		[SerializeField] private GameObject m_PrefabListBoxTextItem;
		[SerializeField] private GameObject m_PrefabListBox_FacilityFolder;
		[SerializeField] private ListBox m_ListBoxFacilities;
		[SerializeField] private ListBox m_ListBoxFacilitiesMove;
		[SerializeField] private ListBox m_ListBoxRampsMove;
		[SerializeField] private ListBox m_ListBoxFleetAircraft;
		[SerializeField] private ListBox m_ListBoxStatuses;
		[SerializeField] private GameObject m_RemoveListContainer;

		[SerializeField] private Toggle m_ToggleTruTow;
		[SerializeField] private Toggle m_ToggleCAD;
		[SerializeField] private Toggle m_ToggleCalendar;
		[SerializeField] private Toggle m_ToggleBackground;
		[SerializeField] private Button m_btnDisplayLabels;
		[SerializeField] private Button m_btnMoveMenu;
		[SerializeField] private Button m_btnFleetMenu;
		[SerializeField] private Button m_btnStatusMenu;
		[SerializeField] private Button m_btnRemoveMenu;
		[SerializeField] private Button m_btnRemoveEntity;

		[SerializeField] private GameObject m_StatusLegendContainer;
		[SerializeField] private Image[] m_StatusLegendBackgrounds;
		[SerializeField] private Text[] m_StatusLegendTexts;

		[SerializeField] private Text m_txtSelectedEntityLabel;
		[SerializeField] private Image m_FloorPlanBackground;

		[SerializeField] private Transform m_FacilityViewContainer;
		[SerializeField] private FacilityRenderer m_FacilityRenderer;
		[SerializeField] private TimelineController m_TimelineController;

		[SerializeField] private Image m_TabBackground;
		[SerializeField] private GameObject[] m_DisableForScreenshot;
		[SerializeField] private Image m_ScreenshotWatermark;

		public Image facilityListScrollBar;
		public Image facilityListBoxHandle;

		[SerializeField] private Text m_txtScreenshotSubText;

		[SerializeField] private Text m_removeText;

		[SerializeField] private Help.HelpButton m_btnHelp;

		[SerializeField] private GameObject m_TruTowDialog;

		[SerializeField] private InputField m_Facility_Folder_Name_Input;
		[SerializeField] private InputField m_Fleet_Search_Input;

		[HideInInspector]
		public ListBoxItem_Facility_Folder folderToDelete;
		public GameObject deleteFolderDialog;
		public Text deleteFolderText;

		public void turnOnFolderInputField() {
			EventSystem.current.SetSelectedGameObject (m_Facility_Folder_Name_Input.gameObject);
		}
	
		private ProgressDialog m_ProgressDialog;
		private FacilityEfficiencyDialog m_EfficiencyDialog;
		public BackgroundEditMode m_AddBackgroundDialog;

		public Sprite greenReticle;
		public Sprite redReticle;

		public UserFacility m_CurrentUserFacility;

		private DateTime selectedDate => m_TimelineController.selectedDate;

		private EntityView m_SelectedEntityView;

		private bool m_WillDiscardChanges_Aircraft = false;
		private bool m_WillDiscardChanges_Obstacles = false;

		private bool m_TruTowActive = false;
		private bool m_ShowNameLabels = false;

		protected override void Awake()
		{
			base.Awake();

			if (!UserProfile.currentUser.HasTabAccess(TabPermission.Facilities))
				gameObject.SetActive(false);

			m_ListBoxFacilities.onSelectedItemCB += OnSelect_Facility;
			m_ListBoxFacilitiesMove.onSelectedItemCB += OnSelect_MoveToFacility;	
			m_ListBoxRampsMove.onSelectedItemCB += OnSelect_MoveToFacility;	
			m_ListBoxFleetAircraft.onSelectedItemCB += OnSelect_AddFleetAircraft;
			m_ListBoxStatuses.onSelectedItemCB += OnSelect_Status;

			m_FacilityRenderer.onSelectedEntityCB += OnSelect_Entity;
			m_FacilityRenderer.onChangedEntityCB += OnChanged_Entity;
			m_FacilityRenderer.onOpenFacilityCB += SelectFacility;

			m_TimelineController.onDateChangedCB += OnChanged_Date;

			m_ScreenshotWatermark.gameObject.SetActive(false);
		}

		protected override void OnOpen()
		{
			base.OnOpen();

			m_StatusLegendContainer.SetActive(false);

			ClearSelectedFacility();

			m_ListBoxFacilities.Clear();
			m_ListBoxFacilitiesMove.Clear();
			m_ListBoxRampsMove.Clear();
			m_ListBoxFleetAircraft.Clear();

			m_ListBoxFacilitiesMove.gameObject.SetActive(false);
			m_ListBoxRampsMove.gameObject.SetActive(false);
			m_ListBoxFleetAircraft.gameObject.SetActive(false);
			m_ListBoxStatuses.gameObject.SetActive(false);

			m_RemoveListContainer.gameObject.SetActive(false);
            
			GetComponentInParent<CanvasGroup>().interactable = false;

			UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Essential);

		}

		private void OnFetchProfileComplete()
		{
			m_FloorPlanBackground.color = UserProfile.currentUser.userPrefs.useGrayBackground ? new Color(160/255f, 160/255f, 160/255f, 1) : Color.white;

			m_ProgressDialog = ProgressDialog.Create("Downloading Images...");
			m_ProgressDialog.SetProgress(AppData.DownloadPlaneImages(UserProfile.currentUser.userAircraft.ToArray(), OnDownloadImagesComplete));

			m_ToggleTruTow.SetIsOnWithoutNotify(UserProfile.currentUser.userPrefs.TruTowEnabled);
			m_TruTowActive = m_ToggleTruTow.isOn;
		}

		private void OnDownloadImagesComplete()
		{
			GetComponentInParent<CanvasGroup>().interactable = true;

			m_ProgressDialog.Close();
			PopulateFacilitiesList();
			PopulateStatusList();
		}

		public void OnClick_Close(Scenes.MainMenuController mmc)
		{
			TryAlertChangesWillNotBeSaved(() => mmc.OnClick_Tab(this));
		}
        
		protected override void OnClose()
		{
			base.OnClose();

			m_StatusLegendContainer.SetActive(false);

			ClearSelectedFacility();

			m_ListBoxFacilitiesMove.gameObject.SetActive(false);
			m_ListBoxRampsMove.gameObject.SetActive(false);
			m_ListBoxFleetAircraft.gameObject.SetActive(false);
			m_ListBoxStatuses.gameObject.SetActive(false);

			m_RemoveListContainer.gameObject.SetActive(false);

			m_TimelineController.gameObject.SetActive(false);

			m_ToggleCalendar.isOn = false;

			m_ToggleCAD.isOn = false;

			m_btnHelp.CloseHelp();

			m_ScreenshotWatermark.gameObject.SetActive(false);
		}

		private void PopulateFacilitiesList()
		{
			m_ListBoxFacilities.Clear();
			m_ListBoxFacilitiesMove.Clear();

			for (var i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
			{
				UserFacility userFacility = UserProfile.currentUser.userFacilities[i];

				m_ListBoxFacilities.AddItem(CreateFacilityItem(userFacility, i));
				m_ListBoxFacilitiesMove.AddItem(CreateFacilityItem(userFacility, i));
			}
		}

		private void PopulateRampsList(UserFacility selectedFacility)
		{
			m_ListBoxRampsMove.Clear();

			var noneFacility = new UserFacility();
			noneFacility.nameA = "None";
			noneFacility.segments = new UserFacility.Segment[12];

			for (int i = 0; i < noneFacility.segments.Length; i++)
			{
				noneFacility.segments[i] = new UserFacility.Segment();
			}

			m_ListBoxRampsMove.AddItem(CreateFacilityItem(noneFacility, 0));

			for (var i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
			{
				UserFacility userFacility = UserProfile.currentUser.userFacilities[i];
                
				if (userFacility.id == selectedFacility.id || userFacility.IsDescendentOf(selectedFacility, selectedDate))
					continue;

				if (userFacility.type != UserFacility.FacilityType.Ramp)
					continue;

				m_ListBoxRampsMove.AddItem(CreateFacilityItem(userFacility, i+1));
			}
		}

		private ListBoxItem CreateFacilityItem(UserFacility userFacility, int itemIndex)
		{
			var listBoxItem = ListBoxItem.Create(m_PrefabListBoxTextItem, userFacility.nameA, userFacility.nameB, null);

			var color = userFacility.type == UserFacility.FacilityType.Hangar ? m_ListBoxHangarTextColor : m_ListBoxRampTextColor;
			listBoxItem.SetColor(color, itemIndex % 2 == 0 ? m_ListBoxItemBackgroundColor : Color.white);
			listBoxItem.userData = userFacility;

			return listBoxItem;
		}

		//creates an empty facility folder
		private ListBoxItem_Facility_Folder CreateFolder(string folderName)
		{
			var folderListItem = ListBoxItem.Create(m_PrefabListBox_FacilityFolder, folderName);
			folderListItem.userData = folderName;

			m_ListBoxFacilities.AddFacilityFolder(folderListItem);
			folderListItem.transform.localScale = Vector3.one;

			//grab the gameobject folder from the listboxitem, add name info to the folder
			var folder = folderListItem.GetComponent<ListBoxItem_Facility_Folder>();
			folder.folderName = folderName;

			UserProfile.currentUser.saveFolder(this,null,null,UserProfile.currentUser.orgID,folderName);

			return folder;
		}

		public void OnClick_DeleteFolder()
		{
			//The OnClick function for the "Yes" Button on the Confirm Delete Folder Window
			for (int i = 0; i < folderToDelete.m_FacilityItems.Count; ++i)
			{
				var child = folderToDelete.m_FacilityItems[i].gameObject.GetComponent<DraggableListBoxItem>();
				child.gameObject.SetActive(true);
				child.parentList = folderToDelete.transform.parent;
			}
			var folderListItem = folderToDelete.gameObject.GetComponent<UserInterface.Generic.ListBoxItem>();
			m_ListBoxFacilities.RemoveItem(folderListItem);
			Destroy(folderToDelete.gameObject);
		}

		public void OnClick_CreateFolder()
		{
			CreateFolder(m_Facility_Folder_Name_Input.text);
		}

		private void PopulateStatusList()
		{
			m_ListBoxStatuses.Clear();

			for (var i = 0; i < UserProfile.currentUser.userPrefs.statusCategories.Count; i++)
			{
				StatusCategory statusCategory = UserProfile.currentUser.userPrefs.statusCategories[i];

				var newListBoxItem = ListBoxItem.Create(m_PrefabListBoxTextItem, statusCategory.statusName);
				newListBoxItem.SetColor(statusCategory.textColor, statusCategory.backgroundColor);
				newListBoxItem.userData = i;

				m_ListBoxStatuses.AddItem(newListBoxItem);

				m_StatusLegendBackgrounds[i].color = statusCategory.backgroundColor;
				m_StatusLegendTexts[i].color = statusCategory.textColor;
				m_StatusLegendTexts[i].text = statusCategory.statusName;
			}
		}

		private void ClearSelectedFacility()
		{
			if (m_EfficiencyDialog != null)
				m_EfficiencyDialog.Close();

			m_EfficiencyDialog = null;

			SetEntityLabelVisibility(false);

			m_FacilityRenderer.Clear();

			m_CurrentUserFacility = null;

			m_WillDiscardChanges_Aircraft = false;
			m_WillDiscardChanges_Obstacles = false;

			OnSelect_Entity(null);
		}

		private void SelectFacility(UserFacility facility)
		{
			ListBoxItem[] items = m_ListBoxFacilities.GetItems();
			for (int i = 0; i < items.Length; ++i)
			{
				if (items[i].userData == facility)
					m_ListBoxFacilities.selectedIndex =  i;
			}
		}
		private void TryAlertChangesWillNotBeSaved(Action onContinueCB)
		{
			string msg;

			if (m_WillDiscardChanges_Aircraft && m_WillDiscardChanges_Obstacles)
				msg = "Your changes will be discarded.";
			else if (m_WillDiscardChanges_Aircraft)
				msg = "Your changes to aircraft will be discarded.";
			else if (m_WillDiscardChanges_Obstacles)
				msg = "Your changes to obstacles will be discarded.";
			else
			{
				onContinueCB();
				return;
			}

			ConfirmDialog.Create("" + AppConstants.infoPrefix  + msg, "OK", (didConfirm) => 
			{
				if (didConfirm) 
					onContinueCB();
			});
		}

		private void OnSelect_Facility(ListBoxItem item)
		{
			TryAlertChangesWillNotBeSaved(() => 
			{
				ClearSelectedFacility();

				m_CurrentUserFacility = (UserFacility)item.userData;

				GetComponentInParent<CanvasGroup>().interactable = false;

				UserProfile.currentUser.GetUserFacility(
					m_CurrentUserFacility.id, 
					this, 
					OnGetFacilityComplete, 
					OnGetFacilityComplete);
			});

			m_TimelineController.Refresh();
		}

		private void OnGetFacilityComplete()
		{
			if (!UserProfile.currentUser.isLoggedIn)
				return;

			m_ProgressDialog = ProgressDialog.Create("Downloading Images...");

			List<ImageDownloader.Request> downloadRequests = AppData.GetPlaneImageRequests(UserProfile.currentUser.userAircraft.ToArray());

			if (m_CurrentUserFacility.hasBackground)
				downloadRequests.Add(m_CurrentUserFacility.backgroundMeta.GetDownloadRequestData());

			var imageDownloader = new ImageDownloader(
				downloadRequests.ToArray(), 
				CoroutineBehaviour.instance, 
				(downloader) => 
				{
					OnGetFacilityImagesComplete();
				});

			imageDownloader.DownloadImages();
			m_ProgressDialog.SetProgress(imageDownloader);
		}

		private void OnGetFacilityImagesComplete()
		{
			GetComponentInParent<CanvasGroup>().interactable = true;

			m_ProgressDialog.Close();
			InitializeFacility();
			RefreshUI();
		}

		private void InitializeFacility()
		{
			if (!m_FacilityRenderer.Initialize(m_CurrentUserFacility, selectedDate))
				ShowError_InvalidHierarchy();

			m_TimelineController.ResetTimeline();
			m_TimelineController.SetFacility(m_CurrentUserFacility.id);
			m_TimelineController.ColorMonthsAndDays();

			//watermark details
			var watermarkSubTxt = BuildConfig.current.watermarkSubText;
			watermarkSubTxt = watermarkSubTxt.Replace("{width}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(m_CurrentUserFacility.GetWidth()).ToString("0.##"));
			watermarkSubTxt = watermarkSubTxt.Replace("{depth}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(m_CurrentUserFacility.GetHeight()).ToString("0.##"));

			var doors = m_CurrentUserFacility.GetDoors();
			if (doors.Length > 0)
			{
				//find main door, which is the default selected config
				var mainDoorIndex = Array.FindIndex(doors, d => d.isMainDoor);
				//if none found, take the first one, default
				if (mainDoorIndex < 0)  
					mainDoorIndex = 0;
				
				var mainDoor = doors[mainDoorIndex];

				watermarkSubTxt = watermarkSubTxt.Replace("{door-width}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(mainDoor.dimension).ToString("0.##"));
				watermarkSubTxt = watermarkSubTxt.Replace("{door-height}", UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(mainDoor.height).ToString("0.##"));
			}
			else
			{
				watermarkSubTxt = watermarkSubTxt.Replace("{door-width}", "");
				watermarkSubTxt = watermarkSubTxt.Replace("{door-height}", "");
			}

			//replace any encoded newline characters
			watermarkSubTxt = watermarkSubTxt.Replace("\\n", "\n");

			m_txtScreenshotSubText.text = watermarkSubTxt;
			m_txtScreenshotSubText.color = BuildConfig.current.watermarkSubTextColor;

			m_ScreenshotWatermark.sprite = BuildConfig.current.watermarkLogo;
			m_ScreenshotWatermark.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, BuildConfig.current.watermarkLogoSize.x);
			m_ScreenshotWatermark.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, BuildConfig.current.watermarkLogoSize.y);

			if (m_ScreenshotWatermark.sprite != null)
			{
				m_ScreenshotWatermark.gameObject.SetActive(BuildConfig.current.watermarkAlwaysVisible && UserProfile.currentUser.userPrefs.displayFacilityWatermark);
				m_ScreenshotWatermark.transform.SetAsLastSibling();	
			}
		}

		private void ShowError_InvalidHierarchy()
		{
			InfoDialog.Create("" + AppConstants.errorPrefix + "Cannot view facility.\nA child facility contains this facility. Change this facility's parent to continue.", "OK");
		}

		public void OnClick_TakeScreenshot()
		{
			if (m_CurrentUserFacility == null)
				return;

			var file = m_CurrentUserFacility.nameA;
			
			if (m_CurrentUserFacility.nameB.Length > 0)
				file += "_" + m_CurrentUserFacility.nameB;

			file += "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm");

			var filePath = Application.persistentDataPath + "/" + file + ".png";

			filePath = FileBrowser.Instance.SaveFile("Save screenshot", "", file, new string[]{"png"});

			if (string.IsNullOrEmpty(filePath))
				return;

			StartCoroutine(OnCaptureScreenshotDelayed(filePath));
		}

		private IEnumerator OnCaptureScreenshotDelayed(string filePath)
		{
			//disable stuff for screenshot
			foreach (GameObject screenshotVisibility in m_DisableForScreenshot)
			{
				screenshotVisibility.SetActive(false);
			}
			m_TabBackground.enabled = false;

			//enable watermark for screenshot
			if (m_ScreenshotWatermark.sprite != null)
			{
				m_ScreenshotWatermark.gameObject.SetActive(true);
				m_ScreenshotWatermark.transform.SetAsLastSibling();	
			}

			BackgroundController.visible = false;

			if (!UserProfile.currentUser.userPrefs.useGrayBackground)
				m_FacilityRenderer.SetScreenshotMode(true);

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			var texture = ScreenCapture.CaptureScreenshotAsTexture();
			var rect = new RectInt();

			//crop
			var found = false;
			for (int y = 0; y < texture.height && !found; y++) {
				for (int x = 0; x < texture.width; x++) {
					if (texture.GetPixel(x,y).a > 0) {
						rect.yMin = y;
						found = true;
						break;
					}
				}
			}

			found = false;
			for (int x = 0; x < texture.width && !found; x++) {
				for (int y = 0; y < texture.height; y++) {
					if (texture.GetPixel(x,y).a > 0) {
						rect.xMin = x;
						found = true;
						break;
					}
				}
			}

			found = false;
			for (int y = texture.height-1; y >= 0 && !found; y--) {
				for (int x = texture.width-1; x >= 0; x--) {
					if (texture.GetPixel(x,y).a > 0) {
						rect.yMax = y + 1;
						found = true;
						break;
					}
				}
			}

			found = false;
			for (int x = texture.width-1; x >= 0 && !found; x--) {
				for (int y = texture.height-1; y >= 0; y--) {
					if (texture.GetPixel(x,y).a > 0) {
						rect.xMax = x + 1;
						found = true;
						break;
					}
				}
			}

			var newPixels = texture.GetPixels(rect.x, rect.y, rect.width, rect.height);
			var newTexture = new Texture2D(rect.width, rect.height);
			newTexture.SetPixels(newPixels);
			newTexture.Apply();

			//screenshot should be taken by this point, reenable stuff
			foreach (GameObject screenshotVisibility in m_DisableForScreenshot)
			{
				screenshotVisibility.SetActive(true);
			}
			m_TabBackground.enabled = true;
			m_ScreenshotWatermark.gameObject.SetActive(BuildConfig.current.watermarkAlwaysVisible);

			//turn off screenshot mode for facilities	
			m_FacilityRenderer.SetScreenshotMode(false);

			BackgroundController.visible = true;

			//save screenshot
			File.WriteAllBytes(filePath, ImageConversion.EncodeToPNG(newTexture));

			#if !UNITY_EDITOR && UNITY_IOS
			StartCoroutine(delayedShare(filePath));
			#endif
		}

		IEnumerator delayedShare(string filePath) {
			while (!File.Exists(filePath)) {
				yield return new WaitForSeconds(0.05f);
			}
			NativeShare.Share("share", filePath, "", "", "image/png", true, "");
		}

		public void OnClick_TruTow()
		{
			if (!UserProfile.currentUser.HasPermission(UserPermission.TruTow))
			{
				InfoDialog.Create("" + AppConstants.infoPrefix + "Your access level does not include TruTow.", "OK");
				return;
			}

			var doConfirm = false;
			foreach (AircraftView view in m_FacilityRenderer.aircraftViews)
			{
				if (view.redReticle) doConfirm = true;
			}

			m_TruTowActive = m_ToggleTruTow.isOn;	
			if (doConfirm) m_TruTowDialog.SetActive(m_TruTowActive);

			UserProfile.currentUser.userPrefs.TruTowEnabled = m_TruTowActive;
			UserProfile.currentUser.userPrefs.SavePreferences();

			RefreshUI();
		}

		private void OnConfirmTruTow(bool didConfirm)
		{
			m_TruTowDialog.SetActive(false);
			if (!didConfirm)
				return;

			AircraftView view  = m_SelectedEntityView as AircraftView;	
			view.SetTruTow(m_TruTowActive);

			TeldelixAnalytics.TrackUsedFeature(TeldelixAnalytics.Feature.TruTow);
		}

		public void OnClick_Collision(bool isOn)
		{
			if (m_CurrentUserFacility == null)
			{
				m_ToggleCAD.isOn = false;
				return;
			}

			if (isOn && !UserProfile.currentUser.HasPermission(UserPermission.CAD))
			{
				InfoDialog.Create("" + AppConstants.infoPrefix + "Your access level does not include CAD (Collision Avoidance and Detection).", "OK");
				m_ToggleCAD.isOn = false;
				return;
			}

			m_FacilityRenderer.detectCollisions = isOn;

			if (isOn) TeldelixAnalytics.TrackUsedFeature(TeldelixAnalytics.Feature.CAD);

		}

		public void OnClick_Calendar(bool isOn)
		{
			if (m_CurrentUserFacility == null)
			{
				m_ToggleCalendar.isOn = false;
				return;
			}

			if (isOn && !UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
			{
				InfoDialog.Create("" + AppConstants.infoPrefix + "Your access level does not include Hangar4caster.", "OK");
				m_ToggleCalendar.isOn = false;
				return;
			}

			m_TimelineController.gameObject.SetActive(isOn);
			if (!isOn) m_TimelineController.ResetTimeline(); 

			if (isOn) TeldelixAnalytics.TrackUsedFeature(TeldelixAnalytics.Feature.Timeline);
		}

		public void OnClick_ShowFacilityEfficiency()
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities))
			{
				InfoDialog.Create("" + AppConstants.infoPrefix + "You need write-access to open facility details.", "OK");
				return;
			}

			if (m_CurrentUserFacility == null)
				return;

			if (m_EfficiencyDialog == null)
			{
				m_EfficiencyDialog = FacilityEfficiencyDialog.Create(m_CurrentUserFacility, true, selectedDate, m_FacilityViewContainer);
			}
			else
			{
				m_EfficiencyDialog.Close();
				m_EfficiencyDialog = null;
			}
		}

		public void OnClick_ShowAddBackground()
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities))
			{
				InfoDialog.Create("" + AppConstants.infoPrefix + "You need write-access to open facility details.", "OK");
				return;
			}

			if (m_CurrentUserFacility == null)
				return;

			if (m_AddBackgroundDialog == null)
			{
				m_AddBackgroundDialog = BackgroundEditMode.Create(
					m_CurrentUserFacility,
					m_FacilityRenderer,
					m_ToggleBackground,
					m_FacilityViewContainer
				);
			}
			else
			{
				m_AddBackgroundDialog.OnClick_Cancel();
				m_AddBackgroundDialog = null;
			}
		}

		public void OnClick_ShowStatusLegend()
		{
			m_StatusLegendContainer.SetActive(!m_StatusLegendContainer.activeSelf);
		}
		
		private void OnSelect_Entity(EntityView view) 
		{
			//deselect the current aircraft stuff
			var entityName = "";
			if (m_SelectedEntityView != view)
			{
				var acv = m_SelectedEntityView as AircraftView;

				if (acv)
					acv.SetTruTow(false);

				CloseMenus();
			}

			m_SelectedEntityView = view;

			if (m_SelectedEntityView)
				entityName = m_SelectedEntityView.gameObject.name;

			m_removeText.text = "Remove " + entityName;
			RefreshUI();
		}

		public void OnClick_SortTop()
		{
			if (m_SelectedEntityView == null)
				return;

			m_SelectedEntityView.transform.SetAsLastSibling();
			UpdateSortLayers();
			UpdateAllEntitiesOfType(m_SelectedEntityView.userEntity);
		}

		public void OnClick_SortUp()
		{
			if (m_SelectedEntityView == null)
				return;

			var maxIndex = m_SelectedEntityView.transform.GetSiblingIndex() + 1;

			if (maxIndex >= m_SelectedEntityView.transform.parent.childCount)
				maxIndex = m_SelectedEntityView.transform.parent.childCount-1;

			m_SelectedEntityView.transform.SetSiblingIndex(maxIndex);
			UpdateSortLayers();
			UpdateAllEntitiesOfType(m_SelectedEntityView.userEntity);
		}

		public void OnClick_SortDown()
		{
			if (m_SelectedEntityView == null)
				return;

			var minIndex = m_SelectedEntityView.transform.GetSiblingIndex() - 1;

			if (minIndex < 0)
				minIndex = 0;

			m_SelectedEntityView.transform.SetSiblingIndex(minIndex);
			UpdateSortLayers();
			UpdateAllEntitiesOfType(m_SelectedEntityView.userEntity);
		}

		public void OnClick_SortBottom()
		{
			if (m_SelectedEntityView == null)
				return;

			m_SelectedEntityView.transform.SetAsFirstSibling();
			UpdateSortLayers();
			UpdateAllEntitiesOfType(m_SelectedEntityView.userEntity);
		}

		private void UpdateSortLayers()
		{
			foreach (FacilityView facilityView in m_FacilityRenderer.facilityViews)
				facilityView.userEntity.sortLayer = facilityView.transform.GetSiblingIndex();

			foreach (ObstacleView obstacleView in m_FacilityRenderer.obstacleViews)
				obstacleView.userEntity.sortLayer = obstacleView.transform.GetSiblingIndex();

			foreach (AircraftView aircraftView in m_FacilityRenderer.aircraftViews)
				aircraftView.userEntity.sortLayer = aircraftView.transform.GetSiblingIndex();
		}
		
		public void OnClick_ShowRemoveMenu()
		{
			m_RemoveListContainer.gameObject.SetActive(!m_RemoveListContainer.gameObject.activeSelf);
		}

		public void OnClick_ShowNameLabels()
		{
			SetEntityLabelVisibility(!m_ShowNameLabels);

			UserProfile.currentUser.userPrefs.showDisplayLabels = m_ShowNameLabels;
			UserProfile.currentUser.userPrefs.SavePreferences();
		}

		private void SetEntityLabelVisibility(bool isVisible)
		{
			m_ShowNameLabels = isVisible;

			if (m_ShowNameLabels)
				m_FacilityRenderer.ShowEntityLabels();
			else
				m_FacilityRenderer.HideEntityLabels();
		}
		
		public void OnClick_ShowStatusMenu()
		{
			if (m_SelectedEntityView == null)
				return;
			
			m_ListBoxStatuses.gameObject.SetActive(!m_ListBoxStatuses.gameObject.activeSelf);
		}

		public void OnClick_ShowMoveMenu()
		{
			UserFacility userFacility = m_SelectedEntityView != null ? m_SelectedEntityView.userEntity as UserFacility : m_CurrentUserFacility;

			if (userFacility != null)
			{
				if (m_ListBoxRampsMove.gameObject.activeSelf)
					m_ListBoxRampsMove.gameObject.SetActive(false);
				else
				{
					PopulateRampsList(userFacility);
					m_ListBoxRampsMove.gameObject.SetActive(true);
				}
			}
			else
				m_ListBoxFacilitiesMove.gameObject.SetActive(!m_ListBoxFacilitiesMove.gameObject.activeSelf);
		}

		public void OnClick_ShowFleetMenu()
		{
			PopulateFleetList();

			m_ListBoxFleetAircraft.gameObject.SetActive(!m_ListBoxFleetAircraft.gameObject.activeSelf);
		}

		public void OnValueChanged_SearchList(InputField searchField)
		{
			if (!searchField.interactable) return;
			PopulateFleetList(searchField.text);
		}

		private void PopulateFleetList()
		{
			m_ListBoxFleetAircraft.Clear();

			for (int i = 0; i < UserProfile.currentUser.userAircraft.Count; i++)
			{
				Data.Json.UserAircraft userAircraft = UserProfile.currentUser.userAircraft[i];

				if (!userAircraft.inFleet		// grounded
					|| userAircraft.GetFacilityID(selectedDate) == m_CurrentUserFacility.id)	// facility
					continue;

				m_ListBoxFleetAircraft.AddItem(CreateFleetItem(userAircraft, i));
			}
		}

		private void PopulateFleetList(string searchQuery = "")
		{
			m_ListBoxFleetAircraft.Clear();

			for (int i = 0; i < UserProfile.currentUser.userAircraft.Count; i++)
			{
				Data.Json.UserAircraft userAircraft = UserProfile.currentUser.userAircraft[i];

				if (!userAircraft.inFleet) continue;
				if (userAircraft.tail.IndexOf(searchQuery, StringComparison.InvariantCultureIgnoreCase) < 0) continue;

				m_ListBoxFleetAircraft.AddItem(CreateFleetItem(userAircraft, i));
			}
		}

		private ListBoxItem CreateFleetItem(UserAircraft userAircraft, int itemIndex)
		{
			var listBoxItem = ListBoxItem.Create(m_PrefabListBoxTextItem, 
				userAircraft.tail, 
				userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName);
			listBoxItem.SetColor(m_ListBoxFleetTextColor, itemIndex % 2 == 0 ? m_ListBoxItemBackgroundColor : Color.white);
			listBoxItem.userData = userAircraft;

			return listBoxItem;
		}

        public void OnClick_Remove_Cancel()
        {
            m_RemoveListContainer.SetActive(false);
        }

        public void OnClick_Remove_Entity()
        {
            if (m_SelectedEntityView == null)
                return;

            //if its an aircraft, and it's not in a fleet, delete it entirely
            if (m_SelectedEntityView.userEntity is UserAircraft)
            {
                var plane = (UserAircraft)m_SelectedEntityView.userEntity;
                var isInOtherFacility = plane.GetFacilityIDs().Any(fid => fid != m_CurrentUserFacility.id);

                if (!plane.inFleet && !isInOtherFacility)
                {
                    ConfirmDialog.Create("The selected aircraft is not in a fleet and will be deleted.", "Delete", delegate(bool didConfirm)
                    {
                        if (didConfirm)
                        {
                            RemoveSelectedEntity();
                        }
                    });
                    return;
                }
            }
            RemoveSelectedEntity();
        }

        private void RemoveSelectedEntity()
        {
            bool useHInterface = UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster);

            m_SelectedEntityView.userEntity.RemoveSnapshotsForFacility(m_CurrentUserFacility.id);
            var groundSnapshots = m_SelectedEntityView.userEntity.m_Snapshots.FindAll(x => x.FacilityID == 0 && x.TimeOut.HasValue);
            foreach (var snapshot in groundSnapshots)
            {
                m_SelectedEntityView.userEntity.RemoveSnapshot(snapshot);
            }

            OnChanged_Entity(m_SelectedEntityView);
        }

        public void OnClick_Remove_All()
        {
            if (m_CurrentUserFacility == null)
                return;
            int aircraftNotInFleet = 0;
            var planeobjs = UserProfile.currentUser.GetAircraftInFacility(m_TimelineController.selectedDate, m_CurrentUserFacility.id);
            for (int i = 0; i < planeobjs.Length; ++i)
            {
                if (!planeobjs[i].Snapshots.Any(snapshot => snapshot.FacilityID > 0 && snapshot.date != m_TimelineController.selectedDate) && !planeobjs[i].inFleet)
                {
                    ++aircraftNotInFleet;
                }
            }

            var didEditAircraft = UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft);
            var didEditObstacles = UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles);

            var verb = aircraftNotInFleet == 1 ? "is" : "are";
            var additionalAircraft = didEditAircraft && aircraftNotInFleet > 0 ? $" {aircraftNotInFleet} aircraft {verb} not in the fleet and will be deleted." : "";
            string msg = "All aircraft and obstacles in this facility will be removed for this date.";
            if (!didEditAircraft) { msg = "All obstacles in this facility will be removed for this date."; }
            if (!didEditObstacles) { msg = "All aircraft in this facility will be removed for this date."; }

            ConfirmDialog.Create(msg + additionalAircraft, "Remove All", delegate(bool didConfirm)
			{
				if (didConfirm)
				{
                    RemoveAllEntities();
                }
			});
		}

		private void RemoveAllEntities()
		{
			if (UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles))
			{
				UserObstacle[] userObstacles = UserProfile.currentUser.GetObstaclesInFacilityOnAnyDate(m_CurrentUserFacility.id);

				foreach (UserObstacle userObstacle in userObstacles)
					userObstacle.RemoveSnapshotsForFacility(m_CurrentUserFacility.id);
                foreach (EntityView view in m_FacilityRenderer.obstacleViews) {
                    var groundSnapshots = view.userEntity.m_Snapshots.FindAll(x => x.FacilityID == 0 && x.TimeOut.HasValue);
                    foreach (var snapshot in groundSnapshots) {
                        view.userEntity.RemoveSnapshot(snapshot);
                    }                    
                }
				UpdateObstacles(userObstacles);
				m_FacilityRenderer.RemoveAllObstacles();
			}

			if (UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
			{
				UserAircraft[] userAircrafts = UserProfile.currentUser.GetAircraftInFacilityOnAnyDate(m_CurrentUserFacility.id);

				foreach (UserAircraft userAircraft in userAircrafts)
					userAircraft.RemoveSnapshotsForFacility(m_CurrentUserFacility.id);
                foreach (EntityView view in m_FacilityRenderer.aircraftViews) {
                    var groundSnapshots = view.userEntity.m_Snapshots.FindAll(x => x.FacilityID == 0 && x.TimeOut.HasValue);
                    foreach (var snapshot in groundSnapshots) {
                        view.userEntity.RemoveSnapshot(snapshot);
                    }                    
                }

                UpdateAircraft(userAircrafts);
				m_FacilityRenderer.RemoveAllAircraft();
			}
            
			m_TimelineController.Refresh();

			m_RemoveListContainer.SetActive(false);
			RefreshUI();
		}

		private void OnSelect_MoveToFacility(ListBoxItem item)
		{
			CloseMenus();

			UserEntity snapshotUserEntity = m_SelectedEntityView != null ? m_SelectedEntityView.userEntity : m_CurrentUserFacility;
			UserFacility userFacility = item.userData as UserFacility;
			UserFacility parentFacility = m_CurrentUserFacility;

			if (snapshotUserEntity is UserAircraft)
			{
				AircraftModel aircraftModel = ((UserAircraft)snapshotUserEntity).aircraftModel;
				var aircraftDimensions = new Vector3(aircraftModel.wingspan, aircraftModel.wingspan, aircraftModel.tailHeight);

				if (!userFacility.CanFitThroughDoor(aircraftDimensions))
				{
					InfoDialog.Create("" + AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.", "OK");
					return;
				}
			}

			
			if (UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
			{
			    var date = DateTime.Today + new TimeSpan(DateTime.Now.Hour, 0, 0);
			    snapshotUserEntity.SetSnapshot(date, userFacility.id, userFacility.GetBounds().center, 0, 1);
                    snapshotUserEntity.RemoveSnapshotsForFacility(parentFacility.id);
            }
			else
			{
			    snapshotUserEntity.SetSnapshot(DateTime.Today, userFacility.id, userFacility.GetBounds().center, 0, 1);
                snapshotUserEntity.RemoveSnapshotsForFacility(parentFacility.id);
            }
            UpdateEntity(snapshotUserEntity);

			if (m_SelectedEntityView != null)
			{
				Destroy(m_SelectedEntityView.gameObject);
				OnSelect_Entity(null);
			}
			else
				RefreshUI();

			if (!m_FacilityRenderer.Refresh())
				ShowError_InvalidHierarchy();

			m_TimelineController.Refresh();
		}

		private void OnSelect_AddFleetAircraft(ListBoxItem item)
		{
			UserAircraft userAircraft = item.userData as UserAircraft;

			userAircraft.SetSnapshot(selectedDate, m_CurrentUserFacility.id, m_CurrentUserFacility.GetBounds().center, 0, 1);

			m_FacilityRenderer.AddAircraft(userAircraft);

			UpdateAircraft(userAircraft);

			CloseMenus();
			RefreshUI();
		}

		private void OnSelect_Status(ListBoxItem item)
		{
			if (m_SelectedEntityView == null)
				return;

            var statusCategoryIndex = (int)item.userData;
            m_SelectedEntityView.userEntity.status = statusCategoryIndex;
            m_SelectedEntityView.RefreshColor();

            OnChanged_Entity(m_SelectedEntityView);

            //send event that entity was deselected, to remove highlight
            m_FacilityRenderer.DeselectEntity();

            CloseMenus();
		}

		private void OnChanged_Date(DateTime newDate)
		{
			m_FacilityRenderer.SetSnapshotDate(newDate);
			if (m_EfficiencyDialog != null)
				m_EfficiencyDialog.SetSnapshotDate(newDate);

			RefreshUI();
		}

		private void OnChanged_Entity(EntityView entity)
		{
			UpdateEntity(entity.userEntity);

			m_TimelineController.Refresh();

			if (entity.userEntity.GetFacilityID(selectedDate) == 0)
			{
				Destroy(entity.gameObject);

				if (m_SelectedEntityView == entity)
					OnSelect_Entity(null);

                m_RemoveListContainer.SetActive(false);
			}
		}

		private void UpdateEntity(UserEntity userEntity)
		{
			if (userEntity is UserFacility)
				UpdateFacility((UserFacility)userEntity);

			if (userEntity is UserAircraft)
				UpdateAircraft((UserAircraft)userEntity);
			else if (userEntity is UserObstacle)
				UpdateObstacle((UserObstacle)userEntity);
		}

		private void UpdateFacility(UserFacility userFacility)
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities))
			{
				return;
			}

			var request = new ModifyUserFacilityRequest(new UserFacility[]{userFacility});
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI+"updateFacility.php", request));
		}

		private void UpdateObstacle(UserObstacle userObstacle)
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles))
			{
				m_WillDiscardChanges_Obstacles = true;
				return;
			}

			var request = new ModifyUserObstacleRequest(new UserObstacle[]{userObstacle});
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI+"updateObstacle.php", request));
		}

		private void UpdateAircraft(UserAircraft userAircraft)
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
			{
				m_WillDiscardChanges_Aircraft = true;
				return;
			}

			var request = new ModifyUserAircraftRequest(new UserAircraft[]{userAircraft});
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI+"updateAircraft.php", request));
		}

		private void UpdateAllEntitiesOfType(UserEntity userEntity)
		{
			if (userEntity is UserFacility)
				UpdateAllFacilities();

			if (userEntity is UserObstacle)
				UpdateAllObstacles();
			else if (userEntity is UserAircraft)
				UpdateAllAircraft();
		}

		private void UpdateAllFacilities()
		{
			UpdateFacilities(new List<FacilityView>(m_FacilityRenderer.facilityViews).ConvertAll(view => (view).userFacility).ToArray());
		}

		private void UpdateFacilities(UserFacility[] userFacilities)
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities))
				return;
            
			var request = new ModifyUserFacilityRequest(userFacilities);
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI+"updateFacility.php", request));
		}

		private void UpdateAllObstacles()
		{
			UpdateObstacles(new List<ObstacleView>(m_FacilityRenderer.obstacleViews).ConvertAll(view => (view).userObstacle).ToArray());
		}

		private void UpdateObstacles(UserObstacle[] userObstacles)
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles))
			{
				m_WillDiscardChanges_Obstacles = true;
				return;
			}
            
			var request = new ModifyUserObstacleRequest(userObstacles);
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI+"updateObstacle.php", request));
		}
		
		private void UpdateAllAircraft()
		{
			UpdateAircraft(new List<AircraftView>(m_FacilityRenderer.aircraftViews).ConvertAll(view => (view).userAircraft).ToArray());
		}

		private void UpdateAircraft(UserAircraft[] userAircraft)
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
			{
				m_WillDiscardChanges_Aircraft = true;
				return;
			}
            
			var request = new ModifyUserAircraftRequest(userAircraft);
			RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI+"updateAircraft.php", request));
		}

		private void RefreshUI()
		{
			var isActiveFacility = UserProfile.currentUser.HasPermission(UserPermission.ActiveCampus);
			var obstacleCount = 0;
			var aircraftCount = 0;
			
			if (m_CurrentUserFacility != null)
			{
				obstacleCount = UserProfile.currentUser.GetObstaclesInFacility(selectedDate, m_CurrentUserFacility.id).Length;
				aircraftCount = UserProfile.currentUser.GetAircraftInFacility(selectedDate, m_CurrentUserFacility.id).Length;
			}
			        
			UserFacility currentFacility = null;
			
			if (m_SelectedEntityView is FacilityView)
				currentFacility = (UserFacility)m_SelectedEntityView.userEntity;
			else if (m_SelectedEntityView == null)
				currentFacility = m_CurrentUserFacility;
            
			// apply the TruTow toggle state to every aircraft
			foreach (AircraftView aircraftView in m_FacilityRenderer.aircraftViews)
				aircraftView.SetTruTow(m_ToggleTruTow.isOn);
            
			var canEditFacilities = true;
			if (currentFacility != null)
			{
				if (!isActiveFacility)
					canEditFacilities = false;
				else if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities))
				{
					canEditFacilities = false;
				}
			}

			var canEditAircraft = UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft);
			var canEditObstacles = UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles);

			var canEditSelected = CanEditSelectedEntity();

			if (!UserProfile.currentUser.HasPermission(UserPermission.TruTow))
			{
				m_TruTowActive = false;
			}
			
			m_ToggleTruTow.SetIsOnWithoutNotify(m_TruTowActive);
			
			m_btnDisplayLabels.interactable = (m_CurrentUserFacility != null);
			m_btnRemoveMenu.interactable = (m_CurrentUserFacility != null && (obstacleCount > 0 && canEditObstacles || aircraftCount > 0 && canEditAircraft));
			m_btnMoveMenu.interactable = canEditSelected && canEditFacilities;
			m_btnMoveMenu.GetComponentInChildren<Text>().text = m_SelectedEntityView == null && isActiveFacility ? "Place" : "Move";
			m_btnMoveMenu.GetComponent<Help.TooltipButton>().TooltipText = m_SelectedEntityView == null && isActiveFacility ? "Place Facility" : "Move to facility";
			m_btnFleetMenu.interactable = canEditAircraft && m_CurrentUserFacility != null;
			m_btnStatusMenu.interactable = canEditSelected && m_SelectedEntityView != null;
			m_btnRemoveEntity.interactable = canEditSelected && m_SelectedEntityView != null;
			
			if (m_CurrentUserFacility != null)
			{
				if (m_SelectedEntityView != null)
				{
					if (m_SelectedEntityView is AircraftView)
					{
						var view = m_SelectedEntityView as AircraftView;
						if (view == null)
							Debug.LogError("Aircraft View IS Null");
						
						view.SetTruTow(m_TruTowActive);
						if(view.activeTruTow) TeldelixAnalytics.TrackUsedFeature(TeldelixAnalytics.Feature.TruTow);
					}
					
					m_txtSelectedEntityLabel.text = m_SelectedEntityView.name;
				}
				else
				{
					var facilityId = m_CurrentUserFacility.GetFacilityID(selectedDate);
					var activeFacility = UserProfile.currentUser.GetUserFacilityByID(facilityId);
					if (activeFacility != null)
					{
						m_txtSelectedEntityLabel.text = activeFacility.nameA + " " + activeFacility.nameB;
					}
					else
						m_txtSelectedEntityLabel.text = "";
				}

				SetEntityLabelVisibility(UserProfile.currentUser.userPrefs.showDisplayLabels);
			}
			else
				m_txtSelectedEntityLabel.text = "";

			if (m_SelectedEntityView == null)//nothing is selected, so just close all the sub-menus
		    {
			    CloseMenus();
		    }
		}

		private bool CanEditSelectedEntity()
		{
			if (m_SelectedEntityView is AircraftView)
				return UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft);
			if (m_SelectedEntityView is ObstacleView)
				return UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles);
			if (m_SelectedEntityView is FacilityView)
				return UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities);

			return true;
		}

		private void CloseMenus()
		{
			m_ListBoxFacilitiesMove.gameObject.SetActive(false);
            m_ListBoxRampsMove.gameObject.SetActive(false);
            m_ListBoxFleetAircraft.gameObject.SetActive(false);
            m_ListBoxStatuses.gameObject.SetActive(false);

            m_RemoveListContainer.gameObject.SetActive(false);

			foreach (ListBoxItem item in m_ListBoxFacilitiesMove.GetItems())
				item.GetComponent<Toggle>().isOn = false;

			foreach (ListBoxItem item in m_ListBoxRampsMove.GetItems())
				item.GetComponent<Toggle>().isOn = false;
            
			foreach (ListBoxItem item in m_ListBoxFleetAircraft.GetItems())
				item.GetComponent<Toggle>().isOn = false;

			foreach (ListBoxItem item in m_ListBoxStatuses.GetItems())
				item.GetComponent<Toggle>().isOn = false;
		}
	}
}
