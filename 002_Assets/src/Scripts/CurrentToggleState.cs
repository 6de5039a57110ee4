using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stores current state of user interface to reopen UI after popups.
/// </summary>
public class CurrentToggleState : MonoBehaviour
{
    // Keep track of toggled buttons to restore after popups.
    [SerializeField]
    private Toggle[] _collapsedMenuToggles;
    [SerializeField]
    private Toggle[] _expandedMenuToggles;

    public int CurrentToggle;
    public int PreviousToggle;
    public bool MenuPanelExpanded = true;
    public bool FacilityRightPanelExpanded;         //defaults to false, and starts closed
    public bool ForecasterRightPanelExpanded;
    public bool rightPanelExpandedPriorToViewingDetails = true;
    public bool AircraftDetailsPanelOpen;
    public bool ObstaclesDetailsPanelOpen;
    public bool FacilityDetailsOpen;
    public bool AircraftActionsMenuIsOpen;
    public bool ForecasterActionsMenuIsOpen;
    public bool ChangeHangarPanelOpen;
    public bool ChangeLayerPanelOpen;
    public bool ChangeStatusPanelOpen;

    public uint FacilityCurrentEntityViewID;

    public bool MenuResize;
    public bool LeftCollapsed;
    public bool RightCollapsed;

    private void Awake()
    {
        // Forces the closed state even if the Inspector serialized true.
        FacilityRightPanelExpanded = false;
    }

    public void SetCurrentToggle()
    {
        // CurrentToggle indexes whichever array matches the menu state, so it must be in range for
        // both.
        if (MenuPanelExpanded)
        {
            // Sets the toggle without firing onValueChanged, so restoring after a popup does not
            // rerun its handlers.
            _expandedMenuToggles[CurrentToggle].SetIsOnWithoutNotify(true);
        }
        else
        {
            _collapsedMenuToggles[CurrentToggle].SetIsOnWithoutNotify(true);
        }
    }
}
