/*
 * Binds label-display controls to UserProfile.currentUser.userPrefs, which is the only shared
 * state. Awake loads the two toggles and Start loads the four dropdowns, both without firing their
 * callbacks. Each public handler writes one value, calls SavePreferences and then calls
 * FacilityRenderer.Refresh, so the facility view redraws using the stored setting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Facility;
using Data.User;

/// <summary>
/// Handles Display labels setup
/// </summary>
public class DisplayLabelsSetter : MonoBehaviour
{
    [Header("Custom Label Elements")]
    [SerializeField] private TMP_Dropdown m_CustomLabelOptions1;
    [SerializeField] private TMP_Dropdown m_CustomLabelOptions2;
    [SerializeField] private TMP_Dropdown m_CustomLabelOptions3;
    [SerializeField] private TMP_Dropdown m_LabelSizeOptions;

    [Space]
    [Header("Default Labels Options")]
    [SerializeField] private Toggle _aircraftLabelsDefault;
    [SerializeField] private Toggle _obstaclesLabelsDefault;

    [Space]
    [Header("Facility Renderer")]
    [SerializeField] private FacilityRenderer _facilityRenderer;
    [SerializeField] private Toggle _facilityShowLabelsToggle;

    private void Awake()
    {
        // The without-notify setters keep loading from triggering the handlers, which would save
        // and refresh again.
        _obstaclesLabelsDefault.SetIsOnWithoutNotify(UserProfile.currentUser.userPrefs.displayObstacleLabels);
        _aircraftLabelsDefault.SetIsOnWithoutNotify(UserProfile.currentUser.userPrefs.showDisplayLabels);
    }

    /// <summary>
    /// The saved flag mirrors the toggle's isOn. After the refresh, the facility's own show-labels
    /// toggle is set to match.
    /// </summary>
    public void OnAircraftDetailsToggleChange()
    {
        if(_aircraftLabelsDefault.isOn)
        {
            UserProfile.currentUser.userPrefs.showDisplayLabels = true;

            UserProfile.currentUser.userPrefs.SavePreferences();
        }
        else
        {
            UserProfile.currentUser.userPrefs.showDisplayLabels = false;

            UserProfile.currentUser.userPrefs.SavePreferences();
        }

        _facilityRenderer.Refresh();

        // Assigning isOn fires that toggle's onValueChanged listeners when the value actually
        // changes, unlike the without-notify setters.
        _facilityShowLabelsToggle.isOn = UserProfile.currentUser.userPrefs.showDisplayLabels;
    }

    /// <summary>
    /// Same save-and-refresh flow as the aircraft toggle, but there is no second toggle to mirror.
    /// </summary>
    public void OnObstacleDetailsToggleChange()
    {
        if (_obstaclesLabelsDefault.isOn)
        {
            UserProfile.currentUser.userPrefs.displayObstacleLabels = true;

            UserProfile.currentUser.userPrefs.SavePreferences();
        }
        else
        {
            UserProfile.currentUser.userPrefs.displayObstacleLabels = false;

            UserProfile.currentUser.userPrefs.SavePreferences();
        }

        _facilityRenderer.Refresh();
    }

    public void OnDropDownOneValueChanged()
    {
        // Stores the option index rather than its text, so reordering the dropdown options changes
        // what existing saved values mean.
        UserProfile.currentUser.userPrefs.labelTagline1 = m_CustomLabelOptions1.value;

        UserProfile.currentUser.userPrefs.SavePreferences();

        _facilityRenderer.Refresh();
    }

    public void OnDropDownTwoValueChanged()
    {
        UserProfile.currentUser.userPrefs.labelTagline2 = m_CustomLabelOptions2.value;

        UserProfile.currentUser.userPrefs.SavePreferences();

        _facilityRenderer.Refresh();
    }

    public void OnDropDownThreeValueChanged()
    {
        UserProfile.currentUser.userPrefs.labelTagline3 = m_CustomLabelOptions3.value;

        UserProfile.currentUser.userPrefs.SavePreferences();

        _facilityRenderer.Refresh();
    }

    public void OnDropDownLabelSizeValueChanged()
    {
        // Falls back to index 1 when no size dropdown is assigned.
        UserProfile.currentUser.userPrefs.labelTagSize = m_LabelSizeOptions != null ? m_LabelSizeOptions.value : 1;

        UserProfile.currentUser.userPrefs.SavePreferences();

        _facilityRenderer.Refresh();
    }

    /// <summary>
    /// Runs after Awake and restores the saved indices into the dropdowns.
    /// </summary>
    private void Start()
    {
        m_CustomLabelOptions1.SetValueWithoutNotify(UserProfile.currentUser.userPrefs.labelTagline1);
        m_CustomLabelOptions2.SetValueWithoutNotify(UserProfile.currentUser.userPrefs.labelTagline2);
        m_CustomLabelOptions3.SetValueWithoutNotify(UserProfile.currentUser.userPrefs.labelTagline3);
        m_LabelSizeOptions.SetValueWithoutNotify(UserProfile.currentUser.userPrefs.labelTagSize);
    }
}
