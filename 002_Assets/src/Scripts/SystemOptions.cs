/*
 * Copies the current user's preferences into the System settings panel's controls when it opens
 * and writes them back when it closes. On close it then sets the AudioManager volume and saves the
 * preferences. Initialize sets each control without notifying, so no change handlers run while the
 * panel is filled.
 */
using Data.User;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

// Controls the controls in the System SettingsPanel: the preferences the other panels leave out
public class SystemOptions : MonoBehaviour
{
    [SerializeField] private Slider _soundSlider = null;
    [SerializeField] private TMP_InputField _sessionTimeOutInput = null;       // minutes, 0 = never
    [SerializeField] private TwoSegmentController _tooltipsTwoSegment = null;
    [SerializeField] private TwoSegmentController _watermarkTwoSegment = null;
    [SerializeField] private TwoSegmentController _grayBackgroundTwoSegment = null;

    // Called by OptionsMenu when the panel is displayed
    public void Initialize()
    {
        var userPrefs = UserProfile.currentUser.userPrefs;
        _soundSlider.value = userPrefs.soundLevel;
        _sessionTimeOutInput.SetTextWithoutNotify(userPrefs.sessionTimeOutInMinutes.ToString());
        // Each switch maps true to segment 0 and false to segment 1, and EnabledToggle in Close
        // reads segment 0 back, so opening and closing the panel unchanged keeps every preference
        // as it was.
        _tooltipsTwoSegment.SetToggleWithoutNotify(userPrefs.displayTooltips ? 0 : 1);
        _watermarkTwoSegment.SetToggleWithoutNotify(userPrefs.displayFacilityWatermark ? 0 : 1);
        _grayBackgroundTwoSegment.SetToggleWithoutNotify(userPrefs.useGrayBackground ? 0 : 1);
    }

    // Called by OptionsMenu when the panel is closed
    public void Close()
    {
        var userPrefs = UserProfile.currentUser.userPrefs;
        userPrefs.soundLevel = _soundSlider.value;

        ushort timeOut;
        // Text that is not a whole number from 0 to 65535, such as "-5", "" or "90000", fails the
        // parse and leaves the stored timeout unchanged.
        if (ushort.TryParse(_sessionTimeOutInput.text, out timeOut))
        {
            userPrefs.sessionTimeOutInMinutes = timeOut;
        }

        userPrefs.displayTooltips = _tooltipsTwoSegment.EnabledToggle();
        userPrefs.displayFacilityWatermark = _watermarkTwoSegment.EnabledToggle();
        userPrefs.useGrayBackground = _grayBackgroundTwoSegment.EnabledToggle();

        // Runs after every preference has been copied from the controls, so the new volume takes
        // effect and the save includes this panel's edits.
        AudioManager.volume = userPrefs.soundLevel;
        userPrefs.SavePreferences();
    }
}
