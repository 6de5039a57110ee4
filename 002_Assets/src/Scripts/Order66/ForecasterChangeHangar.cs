/*
 * Moves the entity selected in ForecasterHangarController to another facility picked from a list
 * of all the user's facilities. The list is rebuilt and the selection handler subscribed on every
 * enable, and the handler is removed on disable so it is never attached twice. A move writes a
 * Start snapshot at the new facility's bounds center and removes the entity's snapshots for the
 * current facility. It then passes the entity to the controller, destroys its view, refreshes the
 * renderer and hides this menu and its parent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Data.Json;
using Data.User;
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Facility;

namespace Order66
{
	public class ForecasterChangeHangar : MonoBehaviour
	{
		[SerializeField] private ForecasterHangarController _facilityController;
		[SerializeField] private FacilityRenderer _facilityRenderer;
		[SerializeField] private GameObject _facilityListBoxItem;
		[SerializeField] private ListBox _facilityList;
		[SerializeField] private Toggle _changeHangarToggle;
		[SerializeField] private ToggleGroup _facilityListToggleGroup;

		/// <summary>
		/// Defaults only; values set in the Inspector take their place.
		/// </summary>
		[SerializeField] private Color _listBoxItemBackgroundColor = new Color(0.94117647f, 0.94117647f, 0.98823529f);
		[SerializeField] private Color _listBoxHangarTextColor = new Color(0f, 0f, 0.5f, 1f);
		[SerializeField] private Color _listBoxRampTextColor = new Color(0.62745098f, 0f, 0f, 1f);

		private void OnEnable()
		{
			// All rows are unticked without firing callbacks, so no earlier pick shows as selected
			// and the move handler does not run.
			_facilityListToggleGroup.SetAllTogglesOff(safeForCallbacks:true);
			PopulateFacilitiesList();
			_facilityList.onSelectedItemCB += OnSelect_MoveToFacility;
		}
		
		private void OnDisable()
		{
			_facilityListToggleGroup.SetAllTogglesOff(safeForCallbacks:true);
			_facilityList.onSelectedItemCB -= OnSelect_MoveToFacility;
		}

		private void PopulateFacilitiesList()
		{
			_facilityList.Clear();
			for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
			{
				UserFacility userFacility = UserProfile.currentUser.userFacilities[i];
				_facilityList.AddItem(CreateFacilityItem(userFacility, i));
			}
		}
		
		/// <summary>
		/// Every facility row gets the hangar text color, and its userData holds the facility that
		/// OnSelect_MoveToFacility reads back.
		/// </summary>
		private ListBoxItem CreateFacilityItem(UserFacility userFacility, int itemIndex)
		{
			ListBoxItem item;
			item = ListBoxItem.Create(_facilityListBoxItem, userFacility.nameA, userFacility.nameB);
			item.SetColor(_listBoxHangarTextColor, _listBoxItemBackgroundColor);
			item.userData = userFacility;
			
			return item;
		}

		/// <summary>
		/// The move toggle is switched off first, and nothing else happens when no entity is
		/// selected.
		/// </summary>
		private void OnSelect_MoveToFacility(ListBoxItem item)
		{
			_changeHangarToggle.SetIsOnWithoutNotify(false);
			
			if (_facilityController.SelectedEntityView == null) return;

			_facilityController.CloseMenus();

			UserEntity userEntity = _facilityController.SelectedEntityView != null
				? _facilityController.SelectedEntityView.userEntity
				: _facilityController.CurrentUserFacility;
			UserFacility selectedUserFacility = item.userData as UserFacility;

			// Picking the facility the entity is already in turns the move toggle back on and
			// unticks that row, leaving the entity unchanged.
			if (selectedUserFacility == _facilityController.CurrentUserFacility)
			{
				_changeHangarToggle.SetIsOnWithoutNotify(true);
				item.GetComponent<Toggle>().SetIsOnWithoutNotify(false);
				return;
			}

			if (userEntity is UserAircraft)
			{
				AircraftModel aircraftModel = ((UserAircraft) userEntity).aircraftModel;
				// The door check passes wingspan for both of the first two components and tail
				// height as the third; a failure keeps the entity where it is.
				if (!selectedUserFacility.CanFitThroughDoor(new Vector3(aircraftModel.wingspan, aircraftModel.wingspan,
					aircraftModel.tailHeight)))
				{
					InfoDialog.Create(AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.");
					return;
				}
			}

			// Without the Hangar4caster permission, the new snapshot is dated at midnight today;
			// with it, the snapshot is dated at the start of the current hour. In both cases the
			// old facility's snapshots are removed after the new one is set.
			if (!UserProfile.currentUser.HasPermission(UserPermission.Hangar4caster))
			{
				userEntity.SetSnapshot(
					DateTime.Today,
					selectedUserFacility.id,
					selectedUserFacility.GetBounds().center,
					0f,
					(int)UserEntity.ActionType.Start);
			
				userEntity.RemoveSnapshotsForFacility(_facilityController.CurrentUserFacility.id);
			}
			
			else
			{
				// For example, at 14:37 this gives 14:00 today.
				var currentHour = DateTime.Today + new TimeSpan(DateTime.Now.Hour, 0, 0);
				foreach(UserEntitySnapshot snapshot in userEntity.m_Snapshots)
				{
					if (snapshot.FacilityID == _facilityController.CurrentUserFacility.id)
					{
						Debug.Log($"RSN: {snapshot}");
					}
				}
				userEntity.SetSnapshot(
					currentHour,
					selectedUserFacility.id,
					selectedUserFacility.GetBounds().center,
					0f,
					(int)UserEntity.ActionType.Start);
			
				userEntity.RemoveSnapshotsForFacility(_facilityController.CurrentUserFacility.id);
			}

			_facilityController.UpdateEntity(userEntity);

			if (_facilityController.SelectedEntityView != null)
			{
				Destroy(_facilityController.SelectedEntityView.gameObject);
				_facilityController.OnSelect_Entity(null);
			}

			// A false result means the facility hierarchy is invalid; the error dialog is shown,
			// and the menu still closes.
			if (!_facilityRenderer.Refresh())
			{
				ShowError_InvalidHierarchy();
			}
			
			gameObject.SetActive(false);
			transform.parent.gameObject.SetActive(false);
		}
		
		private static void ShowError_InvalidHierarchy()
		{
			InfoDialog.Create(AppConstants.errorPrefix +
			                  "Cannot view facility.\nA child facility contains this facility. Change this facility's parent to continue.");
		}
		
		/// <summary>
		/// Keeps the facility list visible only while the move toggle is on.
		/// </summary>
		public void OnClickMoveToggle()
		{
			if (_changeHangarToggle.isOn)
			{
				_facilityList.gameObject.SetActive(true);
			}
			else
			{
				_facilityList.gameObject.SetActive(false);
			}
		}
	}
}
