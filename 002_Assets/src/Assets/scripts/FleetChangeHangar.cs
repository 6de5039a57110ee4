/*
 * Moves the selected fleet aircraft into another facility picked from a list box, or clears its
 * placement when the None entry is picked. Enabling the component fills the list and hooks the
 * selection callback. The handler rewrites the aircraft's snapshots from the in and out date
 * fields and sends the aircraft to the server through a coroutine. That coroutine waits for the
 * request queue to drain and copies the server's reply into the user profile. The change-hangar
 * toggle shows and hides the list, and after each move the facility renderer and the fleet list
 * are refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UserInterface.Dialogs;
using Data.Json;
using Data.User;
using UserInterface.Generic;
using UserInterface.Facility;
using System;
using TMPro;
using Order66;

public class FleetChangeHangar : MonoBehaviour
{
    [SerializeField]
    private FleetController _fleetController;

    [SerializeField]
    private FacilityController _facilityController;

    [SerializeField]
    private FacilityRenderer _facilityRenderer;

    [SerializeField]
    private FacilityAircraftDetailsPanel _AircraftDetailsPanel;

    [SerializeField]
    private GameObject _facilityListBoxItem;

    [SerializeField]
    private ListBox _facilityList;

    [SerializeField]
    private Toggle _changeHangarToggle;

    [SerializeField]
    private TMP_InputField _dateInText, _timeInText, _dateOutText, _timeOutText;

    [SerializeField]
    private Color _listBoxItemBackgroundColor = new Color( 240f / 255, 240f / 255, 252f / 255 );
    [SerializeField]
    private Color _listBoxHangarTextColor = new Color( 0f, 0f, 0.5f );
    [SerializeField]
    private Color _listBoxRampTextColor = new Color( 160f / 255, 0f, 0f );

    private UserEntity _currentEntity;

    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable so re-enabling does not add the handler twice;
        // removing a new delegate instance works because delegates compare by target and method.
        PopulateFacilitiesList();
        _facilityList.onSelectedItemCB += new ListBox.OnSelectedItemCallback( OnSelect_MoveToFacility );
    }

    private void OnDisable()
    {
        _facilityList.onSelectedItemCB -= new ListBox.OnSelectedItemCallback( OnSelect_MoveToFacility );
    }

    public void PopulateFacilitiesList()
    {
        _facilityList.Clear();

        // A made-up facility named None heads the list so the user can take the aircraft out of
        // every facility; the handler recognizes it by that name.
        UserFacility noneFacility = new UserFacility();
        noneFacility.nameA = "None";
        noneFacility.nameB = string.Empty;
        _facilityList.AddItem( CreateFacilityItem( noneFacility, 0 ) );

        for( int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++ )
        {
            UserFacility currentFacility = UserProfile.currentUser.userFacilities[ i ];

            _facilityList.AddItem( CreateFacilityItem( currentFacility, i ) );
        }

    }

    private ListBoxItem CreateFacilityItem( UserFacility userFacility, int itemIndex )
    {
        var item = ListBoxItem.Create( _facilityListBoxItem, userFacility.nameA, userFacility.nameB, null );
        // Hangars show in the hangar text color and every other facility type in the ramp color.
        Color textColor = (userFacility.type == UserFacility.FacilityType.Hangar) ? _listBoxHangarTextColor : _listBoxRampTextColor;
        item.SetColor( textColor, _listBoxItemBackgroundColor );
        // The facility is kept on the item so the selection handler can read it back.
        item.userData = userFacility;

        return item;
    }

    private void OnSelect_MoveToFacility( ListBoxItem item )
    {
        UserFacility facility = item.userData as UserFacility;

        if( facility.nameA == "None" )
        {
            _facilityList.m_ToggleGroup.SetAllTogglesOff( false );

            // Removing from the end keeps the indices still to be visited valid while the list
            // shrinks.
            for( int i = _fleetController.CurrentAircraft.m_Snapshots.Count - 1; i >= 0; i-- )
            {
                _fleetController.CurrentAircraft.RemoveSnapshot( _fleetController.CurrentAircraft.m_Snapshots[ i ] );
            }

            _facilityList.gameObject.SetActive( false );
        }
        else
        {
            _changeHangarToggle.SetIsOnWithoutNotify( false );
            _facilityList.gameObject.SetActive( false );

            // Picking the facility the aircraft is in right now changes nothing: the toggle is
            // turned back on, the item is unchecked and no request is sent.
            uint currentHangarId = _fleetController.CurrentAircraft.GetFacilityID( DateTime.Now );
            if( facility.id == currentHangarId )
            {
                _changeHangarToggle.SetIsOnWithoutNotify( true );
                item.GetComponent<Toggle>().SetIsOnWithoutNotify( false );
                return;
            }

            var model = _fleetController.CurrentAircraft.aircraftModel;
            // If the aircraft does not fit, the list is already hidden and the toggle off, and the
            // aircraft's snapshots stay untouched.
            if( !facility.CanFitThroughDoor(
                    new Vector3( model.wingspan, model.wingspan, model.tailHeight ) ) )
            {
                InfoDialog.Create( AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.", "OK" );
                return;
            }


            // Existing snapshots are dropped so the new placement replaces the old history rather
            // than adding to it.
            for( int i = _fleetController.CurrentAircraft.m_Snapshots.Count - 1; i >= 0; i-- )
            {
                _fleetController.CurrentAircraft.RemoveSnapshot( _fleetController.CurrentAircraft.m_Snapshots[ i ] );
            }

            _fleetController.CurrentAircraft.RemoveSnapshotsForFacility( 0 );

            // If we have date in field not filled, default it to NOW.
            DateTime timeIn = SetTimeInForFacilityMove();

            // If we have date out field not filled, default it to the MaxValue.
            DateTime timeOut = SetTimeOutForFacilityMove();

            // Set snapshot for given hangar at timeIn
            _fleetController.CurrentAircraft.SetSnapshot(
                timeIn,
                facility.id,
                facility.GetBounds().center,
                0,
                timeIn
                );

            // If the time out has been modified, create another snap shot
            if( timeOut != DateTime.MaxValue )
            {
                // This second snapshot, at the out time, carries facility 0 and the DateOut
                // description, ending the stay that began at timeIn.
                _fleetController.CurrentAircraft.SetSnapshot(
                    timeOut,
                    0,
                    Vector3.zero,
                    0,
                    timeOut,
                    null,
                    UserEntitySnapshot.SnapshotDescription.DateOut
                    );
            }
        }


        // Both the None branch and a successful move reach this point.
        ModifyUserAircraftRequest request = new ModifyUserAircraftRequest( new UserAircraft[]{ _fleetController.CurrentAircraft } );
        TeldelixWebRequest<UserDataResponse> serverRequest = new TeldelixWebRequest<UserDataResponse>(
            WebConfig.webHostAPI + "updateAircraft.php",
            request );
        // The request does not go into the queue; the coroutine sends it itself once earlier
        // queued requests finish.
        StartCoroutine( OnAddAircraftResponse( serverRequest, false ) );

        // A false result from Refresh is shown as a facility hierarchy error, but the move has
        // already been sent by then.
        if( !_facilityRenderer.Refresh() )
        {
            ShowError_InvalidHierarchy();
        }

        // The list is rebuilt now from local data and again when the server reply arrives.
        _fleetController.PopulateAircraftList();
        _fleetController.ReselectCurrentAircraft();
    }

    private IEnumerator OnAddAircraftResponse( TeldelixWebRequest<UserDataResponse> request, bool isAdding )
    {
        // Flushing and then waiting for an empty queue makes changes queued earlier reach the
        // server before this one.
        RequestQueue.Flush();

        yield return new WaitUntil( () =>
        {
            return RequestQueue.IsEmpty();
        } );

        yield return request.SendWebRequest();

        // The parent canvas group is made interactable again whether the request failed or
        // succeeded.
        GetComponentInParent<CanvasGroup>().interactable = true;

        if( request.isError )
        {
            request.LogOut();
        }
        else
        {
            UserDataResponse response = request.response;

            switch( response.error.err_numb )
            {
                // Code 1 is success: each returned aircraft overwrites the profile's copy with the
                // same id, so the profile matches what the server stored.
                case 1:
                    UserAircraft userAircraft = null;
                    for( int i = 0; i < response.aircraft.Length; ++i )
                    {
                        userAircraft = response.aircraft[ i ];
                        Debug.Log( "NEW AIRCRAFT TAIL: " + userAircraft.tail );
                        UserProfile.currentUser.GetUserAircraftByID( userAircraft.id ).CopyFrom( userAircraft );

                    }
                    _fleetController.PopulateAircraftList();
                    _fleetController.ReselectCurrentAircraft();
                    break;
                // Code 2 means another aircraft already uses this tail.
                case 2:
                    InfoDialog.Create( AppConstants.infoPrefix + "Aircraft tail already exists.", "OK" );
                    break;
                default:
                    request.ShowError();
                    break;
            }
        }
    }

    private DateTime SetTimeInForFacilityMove()
    {
        // The date is defaulted to now only when the date field is empty, and the time only if
        // that field is empty too; the filled values stay visible in the fields.
        if( _dateInText.text == string.Empty )
        {
            _dateInText.text = DateTime.Now.ToString( "MM-dd-yyyy" );

            if( _timeInText.text == string.Empty )
            {
                _timeInText.text = DateTime.Now.ToString( "HHmm" );
            }
        }

        DateTime? inDateTime = _fleetController.CurrentAircraft.CreateDateTime( _dateInText.text, _timeInText.text );

        // Text that does not parse also falls back to the current time, while the field keeps the
        // unparsed text.
        return inDateTime ?? DateTime.Now;
    }

    private DateTime SetTimeOutForFacilityMove()
    {
        // Empty and unparsable out fields both yield MaxValue, so no out snapshot is made.
        DateTime? outDateTime = _fleetController.CurrentAircraft.CreateDateTime( _dateOutText.text, _timeOutText.text );

        if( outDateTime.HasValue )
        {
            return ( DateTime )outDateTime;
        }

        return DateTime.MaxValue; // this is our signal for the next part of the code
    }

    private void ShowError_InvalidHierarchy()
    {
        InfoDialog.Create( AppConstants.errorPrefix + "Cannot view facility.\nA child facility contains this facility. Change this facility's parent to continue.", "OK", null );
    }

    // if the user clicks on a different aircraft from the list, it resets our UI state
    public void TurnOffChangeHangarMenu()
    {
        this._changeHangarToggle.SetIsOnWithoutNotify( false );
        this._facilityList.gameObject.SetActive( false );
    }

    public void OnClickMoveToggle()
    {
        // With no aircraft selected the click does nothing; otherwise the list is shown exactly
        // while the toggle is on.
        if( this._fleetController.CurrentAircraft == null )
        {
            return;
        }

        if( this._changeHangarToggle.isOn )
        {
            this._facilityList.gameObject.SetActive( true );
        }
        else
        {
            this._facilityList.gameObject.SetActive( false );
        }

    }

}
