/*
 * Drives a fleet screen that lists the user's aircraft, filtered by tail text, and shows the
 * details, preview mesh and facility of the picked aircraft. Awake clears the selection, asks the
 * user profile for preferences, facilities and aircraft, and routes list selection to
 * OnClick_Aircraft. The profile callback makes the parent canvas group interactable and rebuilds
 * the list. Picking a row stores the aircraft in CurrentAircraft, which FleetDeleteButton and
 * ReselectCurrentAircraft also read. RefreshUI then resolves where the aircraft is from its dated
 * snapshots, and RefreshNeeded lets OnOpen reset selection and search text once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Data.Json;
using Data.User;
using UserInterface.Generic;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Help;

namespace Order66
{
	public class FleetController : MonoBehaviour
	{
		/// <summary>
		/// Prefab cloned for every row through ListBoxItem.CreateFleetListItem.
		/// </summary>
		[SerializeField] private GameObject m_PrefabListBoxTextItem;
		[SerializeField] private Color _itemColorAircraftText;
		[SerializeField] private Color _itemColorAircraftBackground;
		/// <summary>
		/// Text color given only to aircraft whose customerType equals CustomerType.Base; every
		/// other aircraft row uses _itemColorAircraftText.
		/// </summary>
		[SerializeField] private Color _itemColorBaseAircraftText;
		[SerializeField] private Color _itemColorPlaceText;
		[SerializeField] private Color _itemColorPlaceBackground;
		[SerializeField] private ListBox _listBoxAircraft;
		[SerializeField] private ListBox _listBoxFacilities;
		[SerializeField] private GameObject _removeList;
		[SerializeField] private TMP_InputField _inputSearchList;
		[SerializeField] private TMP_Text _aircraftCurrentHangarText;
		[SerializeField] private TMP_Text _manufacturerText;
		[SerializeField] private TMP_Text _modelText;
		[SerializeField] private TMP_Text _ICAOText;
		[SerializeField] private TMP_Text _RevenueText;
		[SerializeField] private TMP_Text _wingspanText;
		[SerializeField] private TMP_Text _heightText;
		[SerializeField] private TMP_Text _lengthText;
		[SerializeField] private TMP_Text _areaText;
		[SerializeField] private TMP_InputField _inputFacility;
		[SerializeField] private Button _btnRemove;
		[SerializeField] private Toggle _btnMove;
		[SerializeField] private HelpButton _btnHelp;
		[SerializeField] private PolygonRenderer _aircraftPreview;
		[SerializeField] private FacilityAircraftDetailsPanel _aircraftDetailsController;
		[SerializeField] private FleetChangeHangar _changeHangarMenu;

		/// <summary>
		/// Facility that SetCurrentAircraftFacility resolves for CurrentAircraft at the present
		/// time; null when nothing is selected or no facility matches.
		/// </summary>
		private UserFacility _currentAircraftFacility;
		
		/// <summary>
		/// Selected aircraft, null after ClearSelectedAircraft; FleetDeleteButton reads it to
		/// choose what to delete.
		/// </summary>
		public UserAircraft CurrentAircraft;

		/// <summary>
		/// True when the resolved facility came from a snapshot dated now or later, so RefreshUI
		/// labels it as a future facility. SetCurrentAircraftFacility only ever sets it to true,
		/// and OnClick_Aircraft resets it.
		/// </summary>
		private bool _futureEntry = false;
		/// <summary>
		/// While true, the next OnOpen clears the selection, the details panel and the search text,
		/// then sets it back to false.
		/// </summary>
		public bool RefreshNeeded = true;
		
		/// <summary>
		/// Cleared together with the selection; OnClick_Facility reads its model for the door
		/// check.
		/// </summary>
		private UserAircraft _modifiedAircraft;

		public FleetController(UserAircraft currentAircraft)
		{
			this.CurrentAircraft = currentAircraft;
		}

		/// <summary>
		/// OnOpen at the end builds the list from whatever aircraft are already loaded, and
		/// OnFetchProfileComplete builds it again when the profile callback fires.
		/// </summary>
		void Awake()
		{
			ClearSelectedAircraft();
			UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Preferences | UserProfile.DataType.Facilities | UserProfile.DataType.Aircraft);
			_listBoxAircraft.onSelectedItemCB += OnClick_Aircraft;
			RefreshNeeded = true;
			OnOpen();
		}

		public void OnOpen()
		{
			if (RefreshNeeded)
			{
				ClearSelectedAircraft();
				_aircraftDetailsController.ClearFields();
				_inputSearchList.text = "";
				RefreshNeeded = false;
			}

			_changeHangarMenu.TurnOffChangeHangarMenu();
			PopulateAircraftList();
		}

		/// <summary>
		/// Rows are matched by label text against the tail, so this relies on the label showing the
		/// tail; the first match is selected, and nothing changes when there is no selection or no
		/// match.
		/// </summary>
		public void ReselectCurrentAircraft()
		{
			if(CurrentAircraft == null) return;
			var items = _listBoxAircraft.GetItems();
			int i = 0;
			foreach(ListBoxItem item in items)
			{
				if(item._textLabel.text == CurrentAircraft.tail)
				{
					_listBoxAircraft.selectedIndex = i;
					return;
				}
				i++;
			}
		}

		public void Close()
		{
			ClearSelectedAircraft();
			_listBoxAircraft.resetItemToggles();
		}
		
		/// <summary>
		/// Runs as the GetProfile callback from Awake, after facilities and aircraft are available
		/// to the list.
		/// </summary>
		private void OnFetchProfileComplete()
		{
			GetComponentInParent<CanvasGroup>().interactable = true;
			PopulateAircraftList();
		}

		/// <summary>
		/// Edits arriving while the search field is not interactable are ignored.
		/// </summary>
		public void OnValueChanged_SearchList(TMP_InputField searchField)
		{
			if (!searchField.interactable) return;
			PopulateAircraftList(searchField.text);
		}

		/// <summary>
		/// Rebuilds the list with base-customer aircraft first, then all the others, each group in
		/// userAircraft order. A row is kept when its tail contains the query, ignoring case; an
		/// empty query keeps every tail because IndexOf of an empty string returns 0. For example,
		/// query "ab" keeps tail "N1AB". Each row shows the tail, "make model" and the facility the
		/// aircraft is in at DateTime.Now.
		/// </summary>
		public void PopulateAircraftList(string searchQuery="")
		{
			_listBoxAircraft.Clear();
			List<UserAircraft> baseAircraft = UserProfile.currentUser.userAircraft.Where(x=>x.customerType == (int)CustomerType.Base).ToList();
			List<UserAircraft> contractAircraft = UserProfile.currentUser.userAircraft.Where(x=>x.customerType != (int)CustomerType.Base).ToList();
			foreach (UserAircraft aircraft in baseAircraft)
			{
				if (aircraft.tail.IndexOf(searchQuery, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					uint currentFacilityId = aircraft.GetFacilityID(DateTime.Now);
					UserFacility currentFacility =
						UserProfile.currentUser.GetUserFacilityByID(currentFacilityId);
					string facilityName;
					
					

					// Facility ID 0 means the aircraft is in no facility right now, so the column
					// stays blank and the looked-up facility is not dereferenced.
					if (currentFacilityId == 0)
					{
						facilityName = string.Empty;
					}
					else
					{
						// The two name parts are joined with no separator here, whereas RefreshUI
						// puts a space between them.
						facilityName = currentFacility.nameA + currentFacility.nameB;
					}

					ListBoxItem aircraftItem =
						ListBoxItem.CreateFleetListItem(m_PrefabListBoxTextItem, aircraft.tail, aircraft.aircraftModel.make.makeName + " " + aircraft.aircraftModel.modelName, facilityName);
					aircraftItem.SetColor(_itemColorBaseAircraftText, _itemColorAircraftBackground);
					aircraftItem.userData = aircraft;
					_listBoxAircraft.AddItem(aircraftItem);
				}
			}
			foreach (UserAircraft aircraft in contractAircraft)
			{
				if (aircraft.tail.IndexOf(searchQuery, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					uint currentFacilityId = aircraft.GetFacilityID(DateTime.Now);
					UserFacility currentFacility =
						UserProfile.currentUser.GetUserFacilityByID(currentFacilityId);
					string facilityName;
					
					

					if (currentFacilityId == 0)
					{
						facilityName = string.Empty;
					}
					else
					{
						facilityName = currentFacility.nameA + currentFacility.nameB;
					}

					ListBoxItem aircraftItem =
						ListBoxItem.CreateFleetListItem(m_PrefabListBoxTextItem, aircraft.tail, aircraft.aircraftModel.make.makeName + " " + aircraft.aircraftModel.modelName, facilityName);
					// Non-base aircraft use the general aircraft text color, which sets them apart
					// from the base rows above.
					aircraftItem.SetColor(_itemColorAircraftText, _itemColorAircraftBackground);
					aircraftItem.userData = aircraft;
					_listBoxAircraft.AddItem(aircraftItem);
				}
			}
		}

		private void ClearSelectedAircraft()
		{
			CurrentAircraft = null;
			_modifiedAircraft = null;
		}
		/// <summary>
		/// _futureEntry is reset before the selection is set, so the facility label reflects only
		/// the newly picked aircraft's snapshots.
		/// </summary>
		private void OnClick_Aircraft(ListBoxItem item)
		{
			UserAircraft aircraft = (UserAircraft) item.userData;
			_futureEntry = false;
			SetSelectedAircraft(aircraft);
			
			_aircraftDetailsController.ClearFields();
			_aircraftDetailsController.InitializePanel(aircraft);
		}
		/// <summary>
		/// Both selection fields are cleared before assigning, so _modifiedAircraft never carries
		/// over from the previous aircraft.
		/// </summary>
		private void SetSelectedAircraft(UserAircraft aircraft)
		{
			ClearSelectedAircraft();
			CurrentAircraft = aircraft;
			Debug.Log("CURRENT AIRCRAFT: "+aircraft.tail);
			RefreshUI();
		}
		
		/// <summary>
		/// The label is chosen in order: "Unassigned" when no facility resolved, "Future Facility"
		/// when it came from a future snapshot, otherwise "Current Facility". It can then be
		/// blanked by the time-out check, and finally the preview mesh and spec fields are filled.
		/// </summary>
		private void RefreshUI()
		{
			SetCurrentAircraftFacility();

			if (_currentAircraftFacility == null)
			{
				_aircraftCurrentHangarText.text = "Current Facility:  Unassigned";
			}
			else if(_futureEntry)
			{
				_aircraftCurrentHangarText.text = "Future Facility:  " + _currentAircraftFacility.nameA + " " +
				                                  _currentAircraftFacility.nameB;
			}
			
			else
			{
				_aircraftCurrentHangarText.text = "Current Facility:  " + _currentAircraftFacility.nameA + " " +
				                                  _currentAircraftFacility.nameB;
			}

			// Uses the last enter or exit snapshot. If its TimeOut has already passed, the label
			// is emptied and overrides the text set above; for example, a TimeOut of yesterday
			// blanks the label even though a facility was found.
			UserEntitySnapshot snapshot = CurrentAircraft.m_Snapshots.FindLast(x => x.actionType == UserEntity.EnterFacilityActionType || x.actionType == UserEntity.ExitFacilityActionType);
			if (snapshot != null)
			{
				if(snapshot.TimeOut.HasValue)
				{
					if (snapshot.TimeOut.Value < DateTime.Now)
					{
						_aircraftCurrentHangarText.text = string.Empty;
					}
				}
			}

			if (CurrentAircraft != null)
			{
				_aircraftPreview.Initialize(CurrentAircraft.GetVertices(), CurrentAircraft.GetTriangles(),
					CurrentAircraft.GetUVs(), CurrentAircraft.GetTexture());
				_aircraftPreview.enabled = true;
				_manufacturerText.text = CurrentAircraft.aircraftModel.make.makeName;
				_modelText.text = CurrentAircraft.aircraftModel.modelName;
				_ICAOText.text = CurrentAircraft.aircraftModel.ICAO;
				// "F0" rounds to a whole number, so a revenue of 1234.56 shows as "1235".
				_RevenueText.text = CurrentAircraft.GetRevenue().ToString("F0");
				_wingspanText.text = CurrentAircraft.aircraftModel.wingspan.ToString();
				_heightText.text = CurrentAircraft.aircraftModel.tailHeight.ToString();
				_lengthText.text = CurrentAircraft.aircraftModel.bodyLength.ToString();
				_areaText.text = CurrentAircraft.GetArea().ToString();
			}
		}
		
		/// <summary>
		/// Prefers the snapshot covering the present moment, then falls back to the first
		/// enter-facility snapshot dated now or later. If neither exists, the ID stays 0 and the
		/// lookup gives null unless some facility has id 0.
		/// </summary>
		private void SetCurrentAircraftFacility()
		{
			if (CurrentAircraft == null)
			{
				_currentAircraftFacility = null;
				return;
			}

			UserEntitySnapshot snapshot = CurrentAircraft.GetDateInSnapshotForDate(DateTime.Now) ?? CurrentAircraft.m_Snapshots.Find(x => x.actionType == UserEntity.EnterFacilityActionType && x.date >= DateTime.Now);
			uint currentFacilityId = 0;
			if(snapshot != null)
			{
				currentFacilityId = snapshot.FacilityID;

				// A snapshot dated at or after now describes an entry that has not happened yet.
				if (snapshot.date >= DateTime.Now)
				{
					_futureEntry = true;
				}
			}
			_currentAircraftFacility = UserProfile.currentUser.userFacilities.FirstOrDefault(x => x.id == currentFacilityId);
		}
		
		/// <summary>
		/// Shows a dialog and stops when the chosen facility's door cannot take the aircraft; the
		/// size vector passes wingspan for both of its first two components and tail height as the
		/// third.
		/// </summary>
		private void OnClick_Facility(ListBoxItem item)
		{
			UserFacility selectedUserFacility = item.userData as UserFacility;

			AircraftModel aircraftModel = _modifiedAircraft.aircraftModel;
			if (!selectedUserFacility.CanFitThroughDoor(new Vector3(aircraftModel.wingspan, aircraftModel.wingspan,
				    aircraftModel.tailHeight)))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.");
				
				return;
			}
		}
	}
}
