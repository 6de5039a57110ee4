/*
 * Every handler does nothing when no entity is selected. Otherwise it moves the selected view
 * among its sibling transforms, copies every view's sibling index into its entity's sortLayer, and
 * then sends all entities of the moved entity's type to the server. Re-sorting only changes order
 * under the same parent, and sortLayer is rewritten for facilities, obstacles and aircraft alike
 * before the upload.
 */
using System;
using System.Collections.Generic;
using Data.Json;
using UnityEngine;
using UserInterface.Facility;
using Random = UnityEngine.Random;

/// <summary>
/// Changes the layering (rendering order) of entities based on button inputs.
/// </summary>
public class ChangeLayer : MonoBehaviour
{
    [SerializeField] private FacilityController _facilityController = null;
    [SerializeField] private FacilityRenderer _facilityRenderer = null;

    public void OnClickTop()
    {
        if (_facilityController.SelectedEntityView == null)
        {
            return;
        }

        // Re-sort entity in hierarchy
        _facilityController.SelectedEntityView.transform.SetAsLastSibling();

        // Update layering indices
        UpdateSortLayers();

        // Update server
        UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
    }

    public void OnClickUp()
    {
        if (_facilityController.SelectedEntityView == null)
        {
            return;
        }

        // Re-sort entity in hierarchy
        int newSiblingIndex = _facilityController.SelectedEntityView.transform.GetSiblingIndex() + 1;
        // Clamped to the last index, so Up on the top entity leaves it in place; for example,
        // index 4 of 5 children stays 4.
        if (newSiblingIndex >= _facilityController.SelectedEntityView.transform.parent.childCount)
        {
            newSiblingIndex = _facilityController.SelectedEntityView.transform.parent.childCount - 1;
        }

        _facilityController.SelectedEntityView.transform.SetSiblingIndex(newSiblingIndex);

        // Update layering indices
        UpdateSortLayers();

        // Update server
        UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
    }

    public void OnClickDown()
    {
        if (_facilityController.SelectedEntityView == null)
        {
            return;
        }

        // Re-sort entity in hierarchy
        int newSiblingIndex = _facilityController.SelectedEntityView.transform.GetSiblingIndex() - 1;
        // Clamped at 0, so Down on the bottom entity leaves it first.
        if (newSiblingIndex < 0)
        {
            newSiblingIndex = 0;
        }

        _facilityController.SelectedEntityView.transform.SetSiblingIndex(newSiblingIndex);

        // Update layering indices
        UpdateSortLayers();

        // Update server
        UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
    }

    public void OnClickBottom()
    {
        if (_facilityController.SelectedEntityView == null)
        {
            return;
        }

        // Re-sort entity in hierarchy
        _facilityController.SelectedEntityView.transform.SetAsFirstSibling();

        // Update layering indices
        UpdateSortLayers();

        // Update server
        UpdateAllEntitiesOfType(_facilityController.SelectedEntityView.userEntity);
    }

    private void UpdateSortLayers()
    {
        foreach (FacilityView facility in _facilityRenderer.facilityViews)
        {
            // sortLayer mirrors the sibling index, so it only orders views within one parent;
            // views under different parents can share a value.
            facility.userEntity.sortLayer = facility.transform.GetSiblingIndex();
        }

        foreach (ObstacleView obstacle in _facilityRenderer.obstacleViews)
        {
            obstacle.userEntity.sortLayer = obstacle.transform.GetSiblingIndex();
        }

        foreach (AircraftView aircraft in _facilityRenderer.aircraftViews)
        {
            aircraft.userEntity.sortLayer = aircraft.transform.GetSiblingIndex();
        }
    }
    
    private void UpdateAllEntitiesOfType(UserEntity userEntity)
    {
        // Only the moved entity's type is uploaded, although sortLayer was rewritten for all three
        // types above; a UserEntity of none of these types sends nothing.
        if (userEntity is UserFacility)
        {
            UpdateAllFacilities();
        }
        else if (userEntity is UserObstacle)
        {
            UpdateAllObstacles();
        }
        else if (userEntity is UserAircraft)
        {
            UpdateAllAircraft();
        }
    }

    private void UpdateAllAircraft()
    {
        // Every view's entity of this type is sent as one array, not just the moved one, because a
        // move shifts the sibling indices of the others.
        _facilityController.UpdateAircraft(new List<AircraftView>(_facilityRenderer.aircraftViews)
            .ConvertAll(view => view.userAircraft).ToArray());
    }

    private void UpdateAllObstacles()
    {
        _facilityController.UpdateObstacles(new List<ObstacleView>(_facilityRenderer.obstacleViews)
            .ConvertAll(view => view.userObstacle).ToArray());
    }

    private void UpdateAllFacilities()
    {
        _facilityController.UpdateFacilities(new List<FacilityView>(_facilityRenderer.facilityViews)
            .ConvertAll(view => view.userFacility).ToArray());
    }
}
