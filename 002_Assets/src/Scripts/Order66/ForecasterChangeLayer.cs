/*
 * Changes the draw order of the selected entity's view by moving it among its siblings to the top,
 * up one, down one or to the bottom. Afterwards every rendered view's sibling index is copied into
 * its entity's sortLayer, so the new order is stored in the data. When the moved entity is an
 * aircraft, all aircraft from the renderer are passed to the controller's UpdateAircraft.
 */
using System.Collections.Generic;
using UnityEngine;
using Data.Json;
using UserInterface.Dialogs;
using UserInterface.Facility;

namespace Order66
{
	public class ForecasterChangeLayer : MonoBehaviour
	{
		[SerializeField] private ForecasterHangarController _facilityController;
		[SerializeField] private FacilityRenderer _facilityRenderer;
		
		public void OnClickTop()
		{
			if (_facilityController.SelectedEntityView == null) return;
					
			_facilityController.SelectedEntityView.transform.SetAsLastSibling();
			UpdateSortLayers();
			UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
		}
		
		public void OnClickUp()
		{
			if (_facilityController.SelectedEntityView == null) return;
					
			// The index is clamped to the last child, so a view already on top stays there; for
			// example, with 5 children, index 4 becomes 5 and is clamped back to 4.
			int index = _facilityController.SelectedEntityView.transform.GetSiblingIndex() + 1;
					
			if (index >= _facilityController.SelectedEntityView.transform.parent.childCount)
			{
				index = _facilityController.SelectedEntityView.transform.parent.childCount - 1;
			}
					
			_facilityController.SelectedEntityView.transform.SetSiblingIndex(index);

			UpdateSortLayers();
			UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
		}
		
		public void OnClickDown()
		{
			if (_facilityController.SelectedEntityView == null) return;
					
			// Clamped at 0, so the bottom view stays in place.
			int index = _facilityController.SelectedEntityView.transform.GetSiblingIndex() - 1;
					
			if (index < 0) index = 0;
					
			_facilityController.SelectedEntityView.transform.SetSiblingIndex(index);
					
			UpdateSortLayers();
			UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
		}
		
		public void OnClickBottom()
		{
			if (_facilityController.SelectedEntityView == null) return;
					
			_facilityController.SelectedEntityView.transform.SetAsFirstSibling();
			UpdateSortLayers();
			UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
		}
		
		/// <summary>
		/// sortLayer is the sibling index within each view's own parent, so views under different
		/// parents can end up with the same value.
		/// </summary>
		private void UpdateSortLayers()
        {
            foreach (FacilityView facilityView in _facilityRenderer.facilityViews)
            {
                facilityView.userEntity.sortLayer = facilityView.transform.GetSiblingIndex();
            }

            foreach (ObstacleView obstacleView in _facilityRenderer.obstacleViews)
            {
                obstacleView.userEntity.sortLayer = obstacleView.transform.GetSiblingIndex();
            }

            foreach (AircraftView aircraftView in _facilityRenderer.aircraftViews)
            {
                aircraftView.userEntity.sortLayer = aircraftView.transform.GetSiblingIndex();
            }
        }
		
		/// <summary>
		/// Only aircraft lead to a further update; the facility and obstacle branches contain no
		/// statements.
		/// </summary>
		private void UpdateAllEntitiesOfType(UserEntity userEntity)
		{
			if (userEntity is UserFacility)
			{
			}
			else if (userEntity is UserObstacle)
			{
			}
			else if (userEntity is UserAircraft)
			{
				UpdateAllAircraft();
			}
		}
		
		/// <summary>
		/// Collects the userAircraft of every aircraft view in the renderer's order and sends them
		/// in one array.
		/// </summary>
		private void UpdateAllAircraft()
		{
			_facilityController.UpdateAircraft(
				new List<AircraftView>(_facilityRenderer.aircraftViews).ConvertAll<UserAircraft>(view => view.userAircraft).ToArray());
		}
	}
}
