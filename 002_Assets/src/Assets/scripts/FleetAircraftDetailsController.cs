/*
 * Edits the fleet aircraft currently selected in FleetController. It fills the form from the
 * aircraft's fields and its date snapshots and lets the user change tail, owner, notes, in/out
 * dates and base rate. Save writes the valid values onto that aircraft and queues an update to the
 * server. Update polls every frame, enabling the save button from RequiredFieldComplete and the
 * tail field only while an aircraft is selected. Dates and times pass through text fields as
 * MM-dd-yyyy and HHmm strings, either typed or filled in by the date-time picker.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Data.User;
using Lorderen.DateTimePicker;
using Data.Json;
using Order66;

public class FleetAircraftDetailsController : MonoBehaviour
{
    [SerializeField]
    TMP_InputField _tail, _owner, _customerType, _purpose,
        _generalNotes;

    [SerializeField]
    private Button _saveChangesBtn;

    [SerializeField]
    private DateTimePicker _inDateTimePicker;

    [SerializeField]
    private TMP_InputField _inputInDate, _inputInTime, _inputOutDate, _inputOutTime, _baseRate;

    [SerializeField]
    private FleetController _fleetController;

    /// <summary>
    /// Cleared when the tail field is emptied; Update disables the save button while it is false.
    /// </summary>
    public bool RequiredFieldComplete = true;

    void Update()
    {
        if( RequiredFieldComplete )
        {
            _saveChangesBtn.interactable = true;
        }
        else
        {
            _saveChangesBtn.interactable = false;
        }

        if( _fleetController.CurrentAircraft != null )
        {
            _tail.interactable = true;
        }
        else
        {
            _tail.interactable = false;
        }
    }

    public void OnTailValueChanged()
    {
        // The tail is stored in upper case and written onto the aircraft at once, before Save, so
        // typing n123 sets N123.
        string tail = _tail.text.ToUpper();
        if( tail != string.Empty )
        {
            RequiredFieldComplete = true;
            _fleetController.CurrentAircraft.tail = tail.ToUpper();
        }
        else
        {
            RequiredFieldComplete = false;
        }
    }

    public void NewDateTimePicked( DateTime newDate )
    {
        // The active picker decides which fields are filled: the in picker fills the in fields and
        // anything else fills the out fields; 14:05 is written as 1405.
        if( _inDateTimePicker.isActiveAndEnabled )
        {
            _inputInDate.text = newDate.ToString( "MM-dd-yyyy" );
            _inputInTime.text = newDate.ToString( "HHmm" );
        }
        else
        {
            _inputOutDate.text = newDate.ToString( "MM-dd-yyyy" );
            _inputOutTime.text = newDate.ToString( "HHmm" );
        }
    }

    public void Save()
    {
        // Without aircraft write access nothing on the aircraft changes and no request is sent.
        if( !UserProfile.currentUser.HasWriteAccess( WritePermission.Aircraft ) )
        {
            UserInterface.Dialogs.InfoDialog.Create( AppConstants.infoPrefix + "You do not have Admin Access", "OK" );
            return;
        }

        bool hasOutDate = false;
        if( _inputOutDate.text != string.Empty )
        {
            hasOutDate = true;
        }

        // Empty tail or owner text keeps the stored value, while notes are always copied, so
        // clearing the notes field does clear them.
        if( !string.IsNullOrEmpty( _tail.text ) )
        {
            _fleetController.CurrentAircraft.tail = _tail.text;
        }

        if( !string.IsNullOrEmpty( _owner.text ) )
        {
            _fleetController.CurrentAircraft.owner = _owner.text;
        }

        _fleetController.CurrentAircraft.generalNotes = _generalNotes.text;

        // CREATE DATETIMES
        if( string.IsNullOrEmpty( _inputOutDate.text ) )
        {
            // With the out field empty, SetDateOut is called with a null value at the current time
            // before any field is parsed.
            _fleetController.CurrentAircraft.SetDateOut( DateTime.Now, null );
        }
        DateTime? inDateTime = _fleetController.CurrentAircraft.CreateDateTime( _inputInDate.text, _inputInTime.text );
        DateTime? outDateTime = _fleetController.CurrentAircraft.CreateDateTime( _inputOutDate.text, _inputOutTime.text );

        // CHECK IF DATETIMES ARE VALID
        if( ( ( !outDateTime.HasValue ) && hasOutDate ) || !inDateTime.HasValue )
        {
            UserInterface.Dialogs.InfoDialog.Create( "Dates and times must be in the format of MM-DD-YYYY and HHMM.", "OK" );
            return;
        }

        if( inDateTime.HasValue && outDateTime.HasValue )
        {
            Debug.Log( string.Format( "INDATE: {0} OUTDATE: {1}", inDateTime.Value, outDateTime.Value ) );

            // Both dates change only when in is strictly before out; otherwise a dialog reports it
            // and neither is set, yet the rate update and the request below still go ahead.
            if( inDateTime < outDateTime )
            {
                _fleetController.CurrentAircraft.SetDateIn( DateTime.Now, inDateTime, false );
                _fleetController.CurrentAircraft.SetDateOut( DateTime.Now, outDateTime );
            }
            else
            {
                Debug.Log( string.Format( "IN: {0}  OUT: {1}", inDateTime.Value, outDateTime.Value ) );
                UserInterface.Dialogs.InfoDialog.Create( AppConstants.infoPrefix + "Dates not changed.\n\nOut date must be later than In date.", "OK" );
            }
        }
        else if( inDateTime.HasValue )
        {
            _fleetController.CurrentAircraft.SetDateIn( DateTime.Now, inDateTime, false );
        }
        else if( outDateTime.HasValue )
        {
            _fleetController.CurrentAircraft.SetDateOut( DateTime.Now, outDateTime );
        }
        decimal newRate;
        // A rate that does not parse as a number leaves the stored rate as it was.
        if( decimal.TryParse( _baseRate.text, out newRate ) )
        {
            _fleetController.CurrentAircraft.rate = ( double ) newRate;
        }

        UpdateAircraft( _fleetController.CurrentAircraft );
    }

    /// <summary>
    /// Sends only this one aircraft and does no permission check itself, so callers handle access.
    /// </summary>
    public void UpdateAircraft( UserAircraft userAircraft )
    {
        Debug.Log( "Updating aircraft" );
        var request = new ModifyUserAircraftRequest( new UserAircraft[]{ userAircraft } );
        RequestQueue.AddRequest(
            new TeldelixWebRequest<JsonResponse>(
                WebConfig.webHostAPI + "updateAircraft.php",
                request ) );
    }

    public void UpdatePanelDetails( UserAircraft currentAircraft )
    {
        ClearAircraftDetails();

        _tail.text = currentAircraft.tail;
        _owner.text = currentAircraft.owner;

        // Fields show the snapshots in effect at the current time; if there is none, or it has no
        // time, the field stays empty from the clear above.
        var inSnapshot = currentAircraft.GetDateInSnapshotForDate( DateTime.Now );
        if( inSnapshot != null )
        {
            if( inSnapshot.TimeIn != null )
            {
                _inputInDate.text = inSnapshot.TimeIn.Value.ToString( "MM-dd-yyyy" );
                _inputInTime.text = inSnapshot.TimeIn.Value.ToString( "HHmm" );
            }
        }

        var outSnapshot = currentAircraft.GetDateOutSnapshotForDate( DateTime.Now );
        if( outSnapshot == null )
        {
            Debug.Log( "DATE OUT SNAPSHOT IS NULL" );
        }
        if( outSnapshot != null )
        {
            if( outSnapshot.TimeOut != null )
            {
                _inputOutDate.text = outSnapshot.TimeOut.Value.ToString( "MM-dd-yyyy" );
                _inputOutTime.text = outSnapshot.TimeOut.Value.ToString( "HHmm" );
            }
        }
        _generalNotes.text = currentAircraft.generalNotes;
        _baseRate.text = currentAircraft.rate.ToString();

    }

    private void ClearAircraftDetails()
    {
        // The chained assignment sets all seven fields to empty; the base rate is left out here
        // because UpdatePanelDetails always overwrites it afterwards.
        _tail.text =
            _owner.text =
                _generalNotes.text =
                    _inputInDate.text =
                        _inputInTime.text =
                            _inputOutDate.text =
                                _inputOutTime.text = string.Empty;
    }
}
