/*
 * Loads the collision buffer, the lookout distance and the sound setting from the current user's
 * preferences into the settings controls, and writes them back and saves them when the panel is
 * closed.
 */
using Data.User;
using UnityEngine;

using TMPro;

// Controls the controls in the SessionOptions SettingsPanel
public class CollisionOptions : MonoBehaviour
{
    [SerializeField] private Stepper _collisionBufferStepper = null;
    [SerializeField] private TMP_InputField _collisionBufferInput = null;
    [SerializeField] private Stepper _collisionLookoutStepper = null;
    [SerializeField] private TMP_InputField _collisionLookoutInput = null;
    [SerializeField] private TwoSegmentController _collisionSoundTwoSegment = null;
   

    // Called by OnClickOpen
    public void Initialize()
    {
        
        _collisionBufferStepper.Value = UserProfile.currentUser.userPrefs.collisionBuffer;
        _collisionBufferInput.text = _collisionBufferStepper.Value.ToString();
        // Text is set without notify so loading the stored values does not fire the fields' change
        // handlers.
        _collisionBufferInput.SetTextWithoutNotify(UserProfile.currentUser.userPrefs.collisionBuffer.ToString());
        _collisionLookoutInput.SetTextWithoutNotify(UserProfile.currentUser.userPrefs.collisionMaxDistance.ToString());
        // Segment 0 stands for sound on and segment 1 for sound off.
        _collisionSoundTwoSegment.SetToggleWithoutNotify(UserProfile.currentUser.userPrefs.collisionSoundEnabled ? 0 : 1);

    }

    // This settings dialog gets closed whenever a new dialog is created, so it does not need a close button
    public void Close()
    {
        float buffer;
        // A field that does not parse as a float leaves the stored value unchanged; for example,
        // an empty buffer field keeps the old buffer.
        if (float.TryParse(_collisionBufferInput.text, out buffer))
        {
            UserProfile.currentUser.userPrefs.collisionBuffer = buffer;
        }
      
        float lookout;
        if (float.TryParse(_collisionLookoutInput.text, out lookout))
        {
            UserProfile.currentUser.userPrefs.collisionMaxDistance = lookout;
        }

        UserProfile.currentUser.userPrefs.collisionSoundEnabled = _collisionSoundTwoSegment.EnabledToggle();
        Debug.Log($"collision : {UserProfile.currentUser.userPrefs.collisionSoundEnabled}");
        
        // Preferences are saved on every close, even when nothing changed.
        UserProfile.currentUser.userPrefs.SavePreferences();
    }
}
