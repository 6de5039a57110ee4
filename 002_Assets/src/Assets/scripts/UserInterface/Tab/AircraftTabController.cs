/*
 * Lets the user browse aircraft models grouped into categories, filter them by name, preview a
 * chosen model's shape and dimensions, fill in details, and then add it to the fleet or place it
 * in one of their facilities through web API requests. On opening, the tab clears itself and locks
 * its CanvasGroup until the user's profile arrives, then builds the model and facility lists.
 * Clicking a model downloads its images before selecting it. Field edits are written into the
 * shared m_CurrentAircraft, and RefreshUI decides which inputs and buttons are usable.
 * m_CurrentAircraft is null while nothing is selected, and it is replaced by the server's copy
 * after a successful save.
 */
using Data;
using Data.Config;
using Data.Json;
using Data.User;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Generic;
using UserInterface.Help;

namespace UserInterface.Tab
{
	public class AircraftTabController : TabController
	{
		[SerializeField]
		private GameObject m_PrefabListBoxCategoryItem;
		[SerializeField]
		private ToggleGroup m_CategoryToggleGroup;
		[SerializeField]
		private ToggleGroup m_MakeToggleGroup;
		[SerializeField]
		private GameObject m_PrefabListBoxTextItem;
		[SerializeField]
		private Color m_ItemColorPlaceText;
		[SerializeField]
		private Color m_ItemColorPlaceBackground;
		[SerializeField]
		private ListBox m_ListBoxAircraftTypes;
		[SerializeField]
		private ListBox m_ListBoxFacilities;
		[SerializeField]
		private InputField m_InputSearchList;
		[SerializeField]
		private Transform m_ListBoxAircraftTypesContainer;
		[SerializeField]
		private InputField m_InputOwner;
		[SerializeField]
		private InputField m_InputPurpose;
		[SerializeField]
		private InputField m_InputInDate;
		[SerializeField]
		private InputField m_InputInTime;
		[SerializeField]
		private InputField m_InputOutDate;
		[SerializeField]
		private InputField m_InputOutTime;
		[SerializeField]
		private InputField m_InputWingspan;
		[SerializeField]
		private InputField m_InputLength;
		[SerializeField]
		private InputField m_InputHeight;
		[SerializeField]
		private InputField m_InputArea;
		[SerializeField]
		private InputField m_InputTail;
		[SerializeField]
		private InputField m_InputRate;
		[SerializeField]
		private InputField m_InputRevenue;
		[SerializeField]
		private InputField m_InputICAO;
		[SerializeField]
		private InputField m_InputNotes;
		[SerializeField]
		private PolygonRenderer m_AircraftPreview;
		[SerializeField]
		private Editor_VertexMaker m_VertexMaker;
		[SerializeField]
		private Button m_btnAddToFleet;
		[SerializeField]
		private Button m_btnAddToFacility;
		[SerializeField]
		private HelpButton m_btnHelp;
		[SerializeField]
		private Lorderen.DateTimePicker.DateTimePicker m_InDateTimePicker;
		[SerializeField]
		private Lorderen.DateTimePicker.DateTimePicker m_OutDateTimePicker;
		/// <summary>
		/// The aircraft being edited. Null means no selection, and RefreshUI then locks the
		/// editable fields. SetSelectedAircraft sets it, and a successful add or update response
		/// replaces it.
		/// </summary>
		private UserAircraft m_CurrentAircraft;
		/// <summary>
		/// Deactivates the whole tab for users without Aircraft tab access and hides Add to Fleet
		/// without Fleet access. The fields are cleared before the callbacks are wired, so the tab
		/// starts empty and locked.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			if (!UserProfile.currentUser.HasTabAccess(TabPermission.Aircraft))
			{
				base.gameObject.SetActive(false);
			}
			m_btnAddToFleet.gameObject.SetActive(UserProfile.currentUser.HasTabAccess(TabPermission.Fleet));
			ClearSelectedAircraft();
			m_ListBoxAircraftTypes.onSelectedItemCB += OnClick_AircraftType;
			m_ListBoxFacilities.onSelectedItemCB += OnClick_Facility;
			// onValidateInput replaces each typed character, so tail numbers are entered in upper
			// case.
			m_InputTail.onValidateInput = OnValidateInput_Tail;
			m_VertexMaker.onUpdatedVertices += OnUpdated_VertexMakerVertices;
		}
		/// <summary>
		/// Resets the tab on every open. The parent CanvasGroup stays non-interactable until
		/// OnFetchProfileComplete runs, so the user cannot act on lists that are not built yet.
		/// </summary>
		protected override void OnOpen()
		{
			base.OnOpen();
			ClearSelectedAircraft();
			m_ListBoxFacilities.gameObject.SetActive(false);
			m_ListBoxFacilities.Clear();
			m_InputSearchList.text = "";
			GetComponentInParent<CanvasGroup>().interactable = false;
			// Preferences supply the units used when formatting dimensions, facilities fill the
			// facility picker, and favorites feed the Favorites category.
			UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Preferences | UserProfile.DataType.Facilities | UserProfile.DataType.AircraftTypeFavorites);
		}
		private void OnFetchProfileComplete()
		{
			GetComponentInParent<CanvasGroup>().interactable = true;
			PopulateAircraftList();
			PopulateFacilitiesList();
		}
		public void OnValueChanged_SearchList(InputField searchField)
		{
			if (!searchField.interactable)
			{
				return;
			}
			PopulateAircraftList(searchField.text);
		}
		/// <summary>
		/// Rebuilds the category tree from scratch. Favorites comes first, then one category for
		/// each AppData category that has at least one match. An empty query matches every model
		/// because IndexOf("") returns 0. The query "ces" matches "Cessna 172" regardless of case.
		/// </summary>
		private void PopulateAircraftList(string searchQuery = "")
		{
			m_ListBoxAircraftTypes.Clear();
			// Object.Destroy takes effect at the end of the frame, so removing category and make
			// rows does not disturb the enumeration of the container.
			foreach (Transform item in m_ListBoxAircraftTypesContainer)
			{
				ListBoxItem_AircraftCategory categoryItem = item.GetComponent<ListBoxItem_AircraftCategory>();
				if (categoryItem != null)
				{
					UnityEngine.Object.Destroy(categoryItem.gameObject);
				}
				ListBoxItem_AircraftMake makeItem = item.GetComponent<ListBoxItem_AircraftMake>();
				if (makeItem != null)
				{
					UnityEngine.Object.Destroy(makeItem.gameObject);
				}
			}
			CreateFavoritesCategory();
			foreach (AircraftCategory category in AppData.aircraftCategories)
			{
				List<AircraftModel> models = AppData.aircraftModels.Where(delegate(AircraftModel model)
				{
					if (model.categoryId != category.id)
					{
						return false;
					}
					return (model.modelName.IndexOf(searchQuery, StringComparison.OrdinalIgnoreCase) >= 0) ? true : false;
				}).ToList();
				if (models.Count > 0)
				{
					CreateCategory(category.name, models);
				}
			}
		}
		/// <summary>
		/// Returns null when the user lacks the favorites permission or no favorite matches the
		/// current search text. The filter reads the search field directly, so a rebuild triggered
		/// by toggling a favorite keeps the active filter.
		/// </summary>
		private ListBoxItem_AircraftCategory CreateFavoritesCategory()
		{
			if (UserProfile.currentUser.HasPermission(UserPermission.AircraftTypeFavorites))
			{
				// When an id has no model, the null-conditional makes the comparison null >= 0,
				// which is false, so that id is dropped before the second lookup.
				List<AircraftModel> list = (from atid in UserProfile.currentUser.aircraftTypeFavorites
					where AppData.GetAircraftTypeByID(atid)?.modelName.IndexOf(m_InputSearchList.text, StringComparison.OrdinalIgnoreCase) >= 0
					select atid).Select((int atid) => AppData.GetAircraftTypeByID(atid)).OrderBy((AircraftModel m) => m.modelName)
					.ToList();
				if (list.Count > 0)
				{
					return CreateCategory("Favorites", list);
				}
			}
			return null;
		}
		/// <summary>
		/// The row's userData holds the category name, which OnChangedFavorite uses to find the
		/// "Favorites" row. Local scale is reset after SetParent because reparenting keeps world
		/// scale and can change the local scale.
		/// </summary>
		private ListBoxItem_AircraftCategory CreateCategory(string categoryName, List<AircraftModel> models)
		{
			ListBoxItem listBoxItem = ListBoxItem.Create(m_PrefabListBoxCategoryItem, categoryName);
			listBoxItem.userData = categoryName;
			listBoxItem.transform.SetParent(m_ListBoxAircraftTypesContainer);
			listBoxItem.transform.localScale = Vector3.one;
			ListBoxItem_AircraftCategory categoryItem = listBoxItem.GetComponent<ListBoxItem_AircraftCategory>();
			categoryItem.Initialize(models, m_ListBoxAircraftTypes, m_ListBoxAircraftTypesContainer, m_MakeToggleGroup, OnChangedFavorite);
			categoryItem.GetComponent<Toggle>().group = m_CategoryToggleGroup;
			return categoryItem;
		}
		/// <summary>
		/// Runs after the user toggles a favorite. Every row for that model is refreshed, because
		/// the model can appear both under Favorites and under its own category. The Favorites
		/// category is then patched or rebuilt.
		/// </summary>
		private void OnChangedFavorite(AircraftModel model)
		{
			// Read after the toggle, so true means the model has just been added.
			bool isFavorite = UserProfile.currentUser.aircraftTypeFavorites.Contains(model.id);
			foreach (ListBoxItem item in m_ListBoxAircraftTypes.GetItems())
			{
				ListBoxItem_AircraftModel modelItem = item.GetComponent<ListBoxItem_AircraftModel>();
				if (!(modelItem == null) && modelItem.Model.id == model.id)
				{
					modelItem.Refresh();
				}
			}
			ListBoxItem favoritesItem = null;
			foreach (Transform child in m_ListBoxAircraftTypesContainer)
			{
				ListBoxItem childItem = child.GetComponent<ListBoxItem>();
				if (!(childItem == null) && childItem.userData is string && (string)childItem.userData == "Favorites")
				{
					favoritesItem = childItem;
					break;
				}
			}
			bool recreateFavorites = true;
			if (favoritesItem != null)
			{
				ListBoxItem_AircraftCategory favoritesCategory = favoritesItem.GetComponent<ListBoxItem_AircraftCategory>();
				// An addition rebuilds the category so the new model lands in name order. An empty
				// favorites list rebuilds it too, and CreateFavoritesCategory then returns null,
				// leaving no category. A removal only drops that model's row.
				if (isFavorite || UserProfile.currentUser.aircraftTypeFavorites.Count == 0)
				{
					favoritesCategory.Release();
					recreateFavorites = true;
				}
				else
				{
					recreateFavorites = false;
					favoritesCategory.RemoveModel(model.id);
				}
			}
			if (recreateFavorites)
			{
				ListBoxItem_AircraftCategory favoritesCategory = CreateFavoritesCategory();
				if (favoritesCategory != null)
				{
					// A new category row is appended after the regular categories, so it has to be
					// moved back to the top.
					favoritesCategory.SortToTop();
				}
			}
		}
		/// <summary>
		/// Even indices use the background colour and odd ones white, so rows 0, 1 and 2 give
		/// background, white, background. userData carries the facility for OnClick_Facility.
		/// </summary>
		private void PopulateFacilitiesList()
		{
			m_ListBoxFacilities.Clear();
			for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
			{
				UserFacility userFacility = UserProfile.currentUser.userFacilities[i];
				ListBoxItem listBoxItem = ListBoxItem.Create(m_PrefabListBoxTextItem, userFacility.nameA, userFacility.nameB);
				listBoxItem.SetColor(m_ItemColorPlaceText, (i % 2 != 0) ? Color.white : m_ItemColorPlaceBackground);
				listBoxItem.userData = userFacility;
				m_ListBoxFacilities.AddItem(listBoxItem);
			}
		}
		/// <summary>
		/// Builds a fresh UserAircraft from the same model so the preview and area show the edited
		/// vertices. SetSelectedAircraft clears the fields first, so details already entered are
		/// discarded.
		/// </summary>
		private void OnUpdated_VertexMakerVertices()
		{
			SetSelectedAircraft(new UserAircraft(m_CurrentAircraft.aircraftModel.id));
		}
		/// <summary>
		/// Rows whose userData is not a model are ignored. The tab stays locked while the plane
		/// images download, and selection happens only in the completion callback.
		/// </summary>
		private void OnClick_AircraftType(ListBoxItem item)
		{
			if (!(item.userData is AircraftModel aircraftModel))
			{
				return;
			}
			UserAircraft selectedAircraft = new UserAircraft(aircraftModel.id);
			GetComponentInParent<CanvasGroup>().interactable = false;
			Action onComplete = delegate
			{
				GetComponentInParent<CanvasGroup>().interactable = true;
				SetSelectedAircraft(selectedAircraft);
			};
			AppData.DownloadPlaneImages(new UserAircraft[1]
			{
				selectedAircraft
			}, onComplete);
		}
		/// <summary>
		/// ClearSelectedAircraft nulls m_CurrentAircraft and locks the inputs, so the texts set
		/// here are not written back by OnValueChanged_InputField. The aircraft is assigned just
		/// before RefreshUI, which needs it. The In time defaults to now, so 3:05 PM becomes
		/// "1505".
		/// </summary>
		private void SetSelectedAircraft(UserAircraft aircraft)
		{
			ClearSelectedAircraft();
			m_InputWingspan.text = GetDimensionString(aircraft.aircraftModel.wingspan);
			m_InputLength.text = GetDimensionString(aircraft.aircraftModel.bodyLength);
			m_InputHeight.text = GetDimensionString(aircraft.aircraftModel.tailHeight);
			float area = aircraft.GetArea();
			// Area is converted as an area, while the lengths above go through the linear feet
			// conversion in GetDimensionString.
			area = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(area);
			m_InputArea.text = area.ToString("N0") + " sq " + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
			m_InputInDate.text = DateTime.Now.ToString("MM-dd-yy");
			m_InputInTime.text = DateTime.Now.ToString("HHmm");
			m_AircraftPreview.Initialize(aircraft.GetVertices(), aircraft.GetTriangles(), aircraft.GetUVs(), aircraft.GetTexture());
			m_AircraftPreview.enabled = true;
			m_CurrentAircraft = aircraft;
			RefreshUI();
		}
		/// <summary>
		/// Converts feet to the preferred unit and formats it to two decimals with culture
		/// grouping. With a preference of feet, 35.5 becomes "35.50" followed by a space and the
		/// unit symbol.
		/// </summary>
		private string GetDimensionString(float dimension, bool showSymbol = true)
		{
			float converted = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimension);
			string text = converted.ToString("N2");
			if (showSymbol)
			{
				text = text + " " + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
			}
			return text;
		}
		/// <summary>
		/// Acts only when the user lacks write access, by showing a notice. Otherwise it does
		/// nothing.
		/// </summary>
		public void OnClick_TryModify()
		{
			if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to add aircraft.", "OK", null);
			}
		}
		/// <summary>
		/// inFleet is set before the request is built so the server receives it. The response
		/// coroutine re-enables the tab, and it clears the flag again if a new aircraft's tail is
		/// rejected as a duplicate.
		/// </summary>
		public void OnClick_AddToFleet()
		{
			GetComponentInParent<CanvasGroup>().interactable = false;
			m_CurrentAircraft.inFleet = true;
			AddOrUpdateAircraft(m_CurrentAircraft);
			RefreshUI();
		}
		public void OnClick_AddToFacility()
		{
			m_ListBoxFacilities.gameObject.SetActive(!m_ListBoxFacilities.gameObject.activeSelf);
		}
		/// <summary>
		/// Hides the picker, then checks the hangar door using the wingspan for the first two size
		/// components and the tail height for the third.
		/// </summary>
		private void OnClick_Facility(ListBoxItem item)
		{
			UserFacility userFacility = item.userData as UserFacility;
			m_ListBoxFacilities.gameObject.SetActive(false);
			AircraftModel aircraftModel = m_CurrentAircraft.aircraftModel;
			if (!userFacility.CanFitThroughDoor(new Vector3(aircraftModel.wingspan, aircraftModel.wingspan, aircraftModel.tailHeight)))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.", "OK", null);
				return;
			}
			// CreateDateTime can yield no value. A missing In time falls back to now. A missing
			// Out value is retried with the current time, so an Out date without a time still
			// counts.
			DateTime? dateIn = m_CurrentAircraft.CreateDateTime(m_InputInDate.text, m_InputInTime.text);
			DateTime? dateOut = m_CurrentAircraft.CreateDateTime(m_InputOutDate.text, m_InputOutTime.text);
			if (!dateIn.HasValue)
			{
				dateIn = DateTime.Now;
			}
			if (!dateOut.HasValue)
			{
				dateOut = m_CurrentAircraft.CreateDateTime(m_InputOutDate.text, DateTime.Now.ToString("HHmm"));
			}
			// dateIn always has a value by this point, so only the Out value can skip this check.
			if (dateIn.HasValue && dateOut.HasValue && dateOut.Value < dateIn.Value)
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Out date must be later than In date.", "OK", null);
				return;
			}
			// The aircraft is placed at the facility's centre point, and the entry and exit dates
			// are keyed by the In date.
			m_CurrentAircraft.SetSnapshot(dateIn.Value, userFacility.id, userFacility.GetCenterPoint(), 0f);
			m_CurrentAircraft.SetDateIn(dateIn.Value, dateIn);
			if (dateOut.HasValue)
			{
				m_CurrentAircraft.SetDateOut(dateIn.Value, dateOut);
			}
			GetComponentInParent<CanvasGroup>().interactable = false;
			AddOrUpdateAircraft(m_CurrentAircraft);
			RefreshUI();
		}
		/// <summary>
		/// A positive id means the aircraft already exists on the server, so it is updated.
		/// Otherwise it is added. Each request wraps m_CurrentAircraft in a one-element array.
		/// </summary>
		private void AddOrUpdateAircraft(UserAircraft aircraft)
		{
			if (m_CurrentAircraft.id > 0)
			{
				ModifyUserAircraftRequest updateJson = new ModifyUserAircraftRequest(new UserAircraft[] { m_CurrentAircraft });
				TeldelixWebRequest<UserDataResponse> updateRequest = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateAircraft.php", updateJson);
				StartCoroutine(OnAddAircraftResponse(updateRequest, isAdding: false));
				return;
			}
			ModifyUserAircraftRequest addJson = new ModifyUserAircraftRequest(new UserAircraft[] { m_CurrentAircraft });
			TeldelixWebRequest<UserDataResponse> addRequest = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addAircraft.php", addJson);
			StartCoroutine(OnAddAircraftResponse(addRequest, isAdding: true));
		}
		/// <summary>
		/// The queue is flushed and waited on so earlier queued requests reach the server first.
		/// The tab is re-enabled whatever the outcome, and a transport error calls request.LogOut
		/// and stops.
		/// </summary>
		private IEnumerator OnAddAircraftResponse(TeldelixWebRequest<UserDataResponse> request, bool isAdding)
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
			// Error 2 is a duplicate tail. For a new aircraft, the fleet flag and today's facility
			// are reset so the user can correct the tail and retry.
			case 2:
				InfoDialog.Create(AppConstants.infoPrefix + "Aircraft tail already exists.", "OK", null);
				if (isAdding)
				{
					m_CurrentAircraft.inFleet = false;
					m_CurrentAircraft.SetFacilityID(DateTime.Today, 0u);
				}
				RefreshUI();
				break;
			// Code 1 is success. Each returned aircraft is added to the profile or copied onto the
			// existing record. The last one becomes current, so its server id turns the next save
			// into an update and locks the tail field.
			case 1:
			{
				UserAircraft userAircraft = null;
				for (int i = 0; i < response.aircraft.Length; i++)
				{
					userAircraft = response.aircraft[i];
					if (isAdding)
					{
						UserProfile.currentUser.AddAircraft(userAircraft);
					}
					else
					{
						UserProfile.currentUser.GetUserAircraftByID(userAircraft.id).CopyFrom(userAircraft);
					}
				}
				m_CurrentAircraft = userAircraft;
				RefreshUI();
				break;
			}
			default:
				request.ShowError();
				break;
			}
		}
		private char OnValidateInput_Tail(string text, int charIndex, char addedChar)
		{
			return char.ToUpper(addedChar);
		}
		/// <summary>
		/// Events from locked fields are ignored, which stops texts set in code while the inputs
		/// are locked from being written back. An Out change is stored only while the aircraft sits
		/// in a facility today. Rate text that does not parse keeps the previous rate.
		/// </summary>
		public void OnValueChanged_InputField(InputField changedField)
		{
			if (!changedField.interactable)
			{
				return;
			}
			if (m_CurrentAircraft == null)
			{
				return;
			}
			m_CurrentAircraft.owner = m_InputOwner.text;
			m_CurrentAircraft.purpose = m_InputPurpose.text;
			if (m_CurrentAircraft.GetFacilityID(DateTime.Today) > 0)
			{
				if (m_InputOutDate == changedField || m_InputOutTime == changedField)
				{
					DateTime? dateTime = m_CurrentAircraft.CreateDateTime(m_InputOutDate.text, m_InputOutTime.text);
					if (dateTime.HasValue)
					{
						m_CurrentAircraft.SetDateOut(DateTime.Today, dateTime);
					}
				}
			}
			m_CurrentAircraft.tail = m_InputTail.text;
			if (double.TryParse(m_InputRate.text, out var result))
			{
				m_CurrentAircraft.rate = result;
			}
			m_CurrentAircraft.generalNotes = m_InputNotes.text;
			RefreshUI();
		}
		/// <summary>
		/// Empties every field, disables both add buttons and drops the selection. Vertex editing
		/// is ended only in the editor.
		/// </summary>
		private void ClearSelectedAircraft()
		{
			m_InputOwner.text = "";
			m_InputPurpose.text = "";
			m_InputInDate.text = "";
			m_InputInTime.text = "";
			m_InputOutDate.text = "";
			m_InputOutTime.text = "";
			m_InputWingspan.text = "";
			m_InputLength.text = "";
			m_InputHeight.text = "";
			m_InputArea.text = "";
			m_InputTail.text = "";
			m_InputRate.text = "";
			m_InputRevenue.text = "";
			m_InputICAO.text = "";
			m_InputNotes.text = "";
			m_AircraftPreview.enabled = false;
			m_btnAddToFleet.interactable = false;
			m_btnAddToFacility.interactable = false;
			m_CurrentAircraft = null;
			if (Application.isEditor && m_VertexMaker.isEditing)
			{
				m_VertexMaker.End();
			}
			RefreshUI();
		}
		/// <summary>
		/// With no aircraft, only the inputs are locked, because ClearSelectedAircraft disables the
		/// buttons itself. The tail stays editable only while the id is 0, before the aircraft is
		/// saved. Revenue and ICAO are display-only and refreshed here.
		/// </summary>
		private void RefreshUI()
		{
			if (m_CurrentAircraft == null)
			{
				m_InputOwner.interactable = false;
				m_InputPurpose.interactable = false;
				m_InputInDate.interactable = false;
				m_InputInTime.interactable = false;
				m_InputOutDate.interactable = false;
				m_InputOutTime.interactable = false;
				m_InputTail.interactable = false;
				m_InputRate.interactable = false;
				m_InputNotes.interactable = false;
				return;
			}
			bool canWrite = UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft);
			m_InputOwner.interactable = canWrite;
			m_InputPurpose.interactable = canWrite;
			m_InputInDate.interactable = canWrite;
			m_InputInTime.interactable = canWrite;
			m_InputOutDate.interactable = canWrite;
			m_InputOutTime.interactable = canWrite;
			m_InputTail.interactable = canWrite && m_CurrentAircraft.id == 0;
			m_InputRate.interactable = canWrite;
			m_InputNotes.interactable = canWrite;
			m_InputRevenue.text = m_CurrentAircraft.GetRevenue().ToString("N0");
			m_InputICAO.text = m_CurrentAircraft.aircraftModel.ICAO;
			// Both add buttons need a tail. Add to Facility also needs no facility today, and Add
			// to Fleet needs an aircraft not yet in the fleet.
			if (DidUserFillRequiredFields())
			{
				m_btnAddToFacility.interactable = canWrite && m_CurrentAircraft.GetFacilityID(DateTime.Today) == 0;
				m_btnAddToFleet.interactable = canWrite && !m_CurrentAircraft.inFleet;
			}
			else
			{
				m_btnAddToFacility.interactable = false;
				m_btnAddToFleet.interactable = false;
			}
			m_ListBoxFacilities.resetItemToggles();
		}
		/// <summary>
		/// The tail is the only required field.
		/// </summary>
		private bool DidUserFillRequiredFields()
		{
			if (string.IsNullOrEmpty(m_InputTail.text))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// A developer shortcut: Shift+Tab toggles the vertex editor for the selected aircraft.
		/// Length and wingspan are scaled so the larger one spans the preview's shorter side.
		/// Length 40 and wingspan 36 in a 300×200 preview give a maximum of 40 and a side of 200,
		/// so the size is (200, 180).
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if (UserProfile.currentUser.isDeveloper && isOpen && m_CurrentAircraft != null && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Tab))
			{
				if (m_VertexMaker.isEditing)
				{
					m_VertexMaker.End();
					return;
				}
				Vector2 dimensions = new Vector2(m_CurrentAircraft.aircraftModel.bodyLength, m_CurrentAircraft.aircraftModel.wingspan);
				Vector2 size = m_AircraftPreview.GetComponent<RectTransform>().rect.size;
				float maxDimension = 1f;
				maxDimension = ((dimensions.x > dimensions.y) ? dimensions.x : dimensions.y);
				float minSize = size.y;
				if (size.x < size.y)
				{
					minSize = size.x;
				}
				dimensions /= maxDimension;
				dimensions *= minSize;
				m_VertexMaker.Begin(m_CurrentAircraft, m_AircraftPreview.offset, dimensions);
			}
		}
		/// <summary>
		/// Fills whichever pair of fields belongs to the active picker: In when the In picker is
		/// enabled, otherwise Out. It uses the same formats as SetSelectedAircraft.
		/// </summary>
		public void NewDateTimePicked(DateTime newDate)
		{
			if (m_InDateTimePicker.isActiveAndEnabled)
			{
				m_InputInDate.text = newDate.ToString("MM-dd-yy");
				m_InputInTime.text = newDate.ToString("HHmm");
			}
			else
			{
				m_InputOutDate.text = newDate.ToString("MM-dd-yy");
				m_InputOutTime.text = newDate.ToString("HHmm");
			}
		}
		/// <summary>
		/// Closes any open help and ends vertex editing in the editor so no edit session outlives
		/// the tab.
		/// </summary>
		protected override void OnClose()
		{
			base.OnClose();
			m_btnHelp.CloseHelp();
			if (Application.isEditor && m_VertexMaker.isEditing)
			{
				m_VertexMaker.End();
			}
		}
	}
}
