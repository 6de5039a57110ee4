/*
 * Handles the toolbar toggles above the facility view: grid lines, safety zone, towing, name
 * labels, collision avoidance and the background editor. Each handler reads its Toggle's isOn and
 * pushes the result into FacilityRenderer fields or child objects. The tow and label choices are
 * also written to the user's preferences and saved, and Awake restores them from there. Other
 * components reset toggles through the TurnOff/TurnOn/UpdateToggles methods, mostly with
 * SetIsOnWithoutNotify so the click handlers are not triggered. Permission checks gate towing,
 * collision detection and background editing.
 */
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Facility;
using Systems.Analytics;
using Data.User;
using FacilityType = Data.Json.UserFacility.FacilityType;

public class FacilitiesTopPanel : MonoBehaviour
{
    [SerializeField]
    private FacilityController _facilityController;
    [SerializeField]
    private FacilityRenderer _facilityRenderer;

    [SerializeField]
    private GameObject _truTowDialog;
    [SerializeField]
    private GameObject[] m_DisableForScreenshot;
    [SerializeField]
    private Image m_TabBackground;
    [SerializeField]
    private Image m_ScreenshotWatermark;

    [SerializeField]
    private Transform _facilityViewContainer;

    [Header("Toggles")]
    [SerializeField]
    private Toggle _gridLines;
    [SerializeField]
    private Toggle _toggleTruTow;
    [SerializeField]
    private Toggle _toggleNameLabels;
    [SerializeField]
    public Toggle _toggleCollisionAvoidance;
    [SerializeField]
    private Toggle _toggleSafetyZone;

    [SerializeField]
    private Toggle _toggleSetBackground;

    /// <summary>
    /// Mirrors the tow toggle and the saved TruTowEnabled preference.
    /// </summary>
    private bool _truTowActive = false;
    /// <summary>
    /// Remembers the user's last safety-zone choice, which lets TurnOnSafetyZoneToggle restore it
    /// after TurnOffSafetyZoneToggle. It starts as on.
    /// </summary>
    public bool _safetyZoneOn = true;

    public bool ShowNameLabels = false;

    /// <summary>
    /// Holds the open background editor, and is null when none is open, which lets
    /// OnClick_ShowAddBackground act as an open/close switch.
    /// </summary>
    public BackgroundEditMode _addBackgroundDialog = null;

    void Awake()
    {
        // With no preferences loaded, the toggles keep their scene defaults.
        if (UserProfile.currentUser.userPrefs != null)
        {
            // The saved tow state is restored only for users who still hold the permission.
            if (UserProfile.currentUser.HasPermission(UserPermission.TruTow))
            {
                _truTowActive = UserProfile.currentUser.userPrefs.TruTowEnabled;
                if (_truTowActive)
                {
                    _toggleTruTow.isOn = true;
                }
            }
            ShowNameLabels = UserProfile.currentUser.userPrefs.showDisplayLabels;
            if (ShowNameLabels)
            {
                // Set without notify so restoring the preference does not rerun
                // OnClick_ShowNameLabels and save it again.
                _toggleNameLabels.SetIsOnWithoutNotify(true);
            }
        }
 
    }

    public void TurnOffSafetyZoneToggle()
    {
        _toggleSafetyZone.SetIsOnWithoutNotify(false);
    }

    public void TurnOnSafetyZoneToggle()
    {
        // Restores the remembered choice without firing OnClick_SafetyZone.
        _toggleSafetyZone.SetIsOnWithoutNotify(_safetyZoneOn);
    }

    public void UpdateLabelFormat()
    {
        _facilityRenderer.ShowEntityLabels();
    }

    // Gridlines toggle
    public void OnClick_ShowGridLines()
    {
        if (_gridLines.isOn)
        {
            _facilityRenderer.m_MajorGridRenderer.gameObject.SetActive(true);
            _facilityRenderer.m_MinorGridRenderer.gameObject.SetActive(true);
        }
        else
        {
            _facilityRenderer.m_MajorGridRenderer.gameObject.SetActive(false);
            _facilityRenderer.m_MinorGridRenderer.gameObject.SetActive(false);
        }
    }

    // Safety zone toggle
    public void OnClick_SafetyZone()
    {
        if (_toggleSafetyZone.isOn)
        {
            // The zone is drawn only for Airport facilities; for other types the toggle snaps back
            // off. _safetyZoneOn is still set true, so a later TurnOnSafetyZoneToggle shows the
            // toggle on again.
            if (_facilityController.CurrentUserFacility.type == FacilityType.Airport)
            {
                _facilityRenderer.m_SafetyRenderer.gameObject.SetActive(true);
            }
            else
            {
                _toggleSafetyZone.SetIsOnWithoutNotify(false);
            }

            _safetyZoneOn = true; 
        }

        else
        {
            _facilityRenderer.m_SafetyRenderer.gameObject.SetActive(false);
            _safetyZoneOn = false;
        }
    }

    public void OnClick_TruTow()
    {
        // Check TruTow permission first
        if (!UserProfile.currentUser.HasPermission(UserPermission.TruTow))
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Your access level does not include TruTow.", "OK");
            _toggleTruTow.SetIsOnWithoutNotify(false);
            return;
        }

        // The warning dialog is shown or hidden only when at least one aircraft view has a red
        // reticle.
        bool anyRedReticle = false;
        foreach (var entityView in _facilityRenderer.aircraftViews)
        {
            if (entityView.redReticle)
            {
                anyRedReticle = true;
            }
        }

        _truTowActive = _toggleTruTow.isOn;
        if (_truTowActive)
        {
            _toggleTruTow.isOn = true;
        }

        if (anyRedReticle)
        {
            _truTowDialog.SetActive(_truTowActive);
        }

        // The tow choice is saved on every click.
        UserProfile.currentUser.userPrefs.TruTowEnabled = _truTowActive;
        UserProfile.currentUser.userPrefs.SavePreferences();

        foreach (var entityView in _facilityRenderer.aircraftViews)
        {
            // Every aircraft view takes the new tow state.
            entityView.SetTruTow(_toggleTruTow.isOn);
        }
    }

    public void UpdateToggles()
    {
        if (UserProfile.currentUser.userPrefs != null)
        {
            _truTowActive = UserProfile.currentUser.userPrefs.TruTowEnabled;
        }

        if (_truTowActive)
            _toggleTruTow.isOn = true;
        else
            _toggleTruTow.isOn = false;
    }

    public void TurnOffCollisions()
    {
        _toggleCollisionAvoidance.SetIsOnWithoutNotify(false);
    }

    public void OnClick_ShowNameLabels()
    {
        ShowNameLabels = _toggleNameLabels.isOn;
        SetEntityLabelVisibility(ShowNameLabels);
        // Saving on every change keeps the label preference in step with what Awake will restore.
        UserProfile.currentUser.userPrefs.showDisplayLabels = ShowNameLabels;
        UserProfile.currentUser.userPrefs.SavePreferences();
    }

    public void SetEntityLabelVisibility(bool isVisible)
    {
        if (ShowNameLabels)
        {
            // Visibility follows the ShowNameLabels field.
            _facilityRenderer.ShowEntityLabels();
        }
        else
        {
            _facilityRenderer.HideEntityLabels();
        }
    }


    // Warn: this code assumes that there is only one obstacleview that is selected
    // at a time. This isn't unreasonable, but would be easy to change
    public void OnClick_Collision()
    {
        // Check CAD permission first
        if (_toggleCollisionAvoidance.isOn && !UserProfile.currentUser.HasPermission(UserPermission.CAD))
        {
            InfoDialog.Create(AppConstants.infoPrefix + "Your access level does not include CAD (Collision Avoidance and Detection).", "OK");
            _toggleCollisionAvoidance.isOn = false;
            return;
        }

        _facilityRenderer.detectCollisions = _toggleCollisionAvoidance.isOn;

        // Only the selected entity view's outline is shown or hidden; other views are not touched
        // here.
        if (_facilityRenderer.detectCollisions)
        {
            if (_facilityRenderer.m_SelectedEntityView != null)
            {
                _facilityRenderer.m_SelectedEntityView.ShowCollisionOutline();
            }
        }
        else
        {
            if (_facilityRenderer.m_SelectedEntityView != null)
            {
                _facilityRenderer.m_SelectedEntityView.m_CollisionOutline.gameObject.SetActive(false);
            }
        }

        if (_toggleCollisionAvoidance.isOn)
        {
            // A feature-use event is recorded each time detection is switched on.
            TeldelixAnalytics.TrackUsedFeature(TeldelixAnalytics.Feature.CAD, 1);
        }
    }

    // Toggle the "Add Background" menu
    public void OnClick_ShowAddBackground()
    {
        if (_facilityController.CurrentUserFacility == null)
        {
            return;
        }

        // Opening the editor needs facility write access; closing an already open editor is never
        // reached without it.
        if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities))
        {
            InfoDialog.Create(AppConstants.infoPrefix + "You need write-access to open facility details.", "OK");
            return;
        }

        if (_addBackgroundDialog == null)
        {
            // The editor receives the toggle and container it works with, and the early return
            // leaves it open. The next click cancels it and drops the reference, so a new one is
            // created after that.
            _addBackgroundDialog = BackgroundEditMode.Create(
                _facilityController.CurrentUserFacility, _facilityRenderer, _toggleSetBackground, _facilityViewContainer);
            return;
        }

        _addBackgroundDialog.OnClick_Cancel();
        _addBackgroundDialog = null;
    }
}
