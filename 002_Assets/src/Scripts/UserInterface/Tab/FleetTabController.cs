/*
 * Drives the Fleet tab, which lists the user's in-fleet aircraft, lets a user with write access
 * edit a selected aircraft's owner, purpose, in/out dates and rate, move it into a facility, or
 * remove it. Opening the tab locks the parent canvas group and fetches preferences, facilities and
 * aircraft; the completion callback unlocks it and fills both lists. Selecting an aircraft
 * downloads its images first, then loads its details and keeps two objects: the saved state in
 * m_CurrentAircraft and an editable copy in m_ModifiedAircraft. Edits go into the copy, and saves
 * run through a coroutine that, on success, copies the edits into the profile's stored aircraft.
 * Closing the tab saves the copy if it differs from the saved state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Data;
using Data.Json;
using Data.User;
using Lorderen.DateTimePicker;
using UserInterface.Help;

namespace UserInterface.Tab {
  public class FleetTabController : TabController {

    /// <summary>
    /// One row prefab serves both the aircraft list and the facility list.
    /// </summary>
    [SerializeField] GameObject m_PrefabListBoxTextItem = null;
    /// <summary>
    /// Text and background colours for aircraft rows; the background alternates with white from row
    /// to row.
    /// </summary>
    [SerializeField] Color m_ItemColorAircraftText;
    [SerializeField] Color m_ItemColorAircraftBackground;
    [SerializeField] Color m_ItemColorPlaceText;
    [SerializeField] Color m_ItemColorPlaceBackground;

    [SerializeField] ListBox m_ListBoxAircraft = null;
    [SerializeField] ListBox m_ListBoxFacilities = null;

    /// <summary>
    /// Panel with the remove choices; OnClick_Remove shows it, and any choice or cancel hides it
    /// again.
    /// </summary>
    [SerializeField] GameObject m_RemoveList = null;

    [SerializeField] InputField m_InputSearchList = null;  // Fleet list Search
    // Details
    [SerializeField] InputField m_InputOwner = null;
    [SerializeField] InputField m_InputPurpose = null;
    [SerializeField] InputField m_InputInDate = null;
    [SerializeField] InputField m_InputInTime = null;
    [SerializeField] InputField m_InputOutDate = null;
    [SerializeField] InputField m_InputOutTime = null;
    [SerializeField] InputField m_InputTail = null;
    [SerializeField] InputField m_InputRate = null;
    [SerializeField] InputField m_InputFacility = null;

    [SerializeField] PolygonRenderer m_AircraftPreview = null;

    [SerializeField] Button m_btnRemove = null;
    [SerializeField] Button m_btnMove = null;  // Move aircraft to a facility

    [SerializeField] HelpButton m_btnHelp;

    [SerializeField] DateTimePicker m_InDateTimePicker = null;
    [SerializeField] DateTimePicker m_OutDateTimePicker = null;

    /// <summary>
    /// Selected aircraft as last loaded or saved; null means nothing is selected, which makes
    /// RefreshUI disable every edit control.
    /// </summary>
    UserAircraft m_CurrentAircraft;
    /// <summary>
    /// Copy of the selection built with the copy constructor that collects edits; OnClose compares
    /// it with m_CurrentAircraft to decide whether to save.
    /// </summary>
    UserAircraft m_ModifiedAircraft;

    protected override void Awake () {
      base.Awake ();

      // Without Fleet access the object is deactivated, but the rest of Awake still runs, so the
      // list callbacks are registered either way.
      if ( !UserProfile.currentUser.HasTabAccess (TabPermission.Fleet)) {
        gameObject.SetActive ( false );
      }

      // Starts with empty, disabled detail fields before anything is selected.
      ClearSelectedAircraft ();

      m_ListBoxAircraft.onSelectedItemCB += OnClick_Aircraft;
      m_ListBoxFacilities.onSelectedItemCB += OnClick_Facility;
    }

    protected override void OnOpen () {
      base.OnOpen ();

      ClearSelectedAircraft ();
      m_ListBoxFacilities.gameObject.SetActive ( false );
      m_ListBoxFacilities.Clear ();
      m_RemoveList.SetActive ( false );
      m_InputSearchList.text = "";

      GetComponentInParent<CanvasGroup> ().interactable = false;  // Disable canvas group so user can't intereact until webrequest is complete

      // The three data types are combined as flags into one fetch, and OnFetchProfileComplete runs
      // when it finishes.
      UserProfile.currentUser.GetProfile ( this, OnFetchProfileComplete,
        UserProfile.DataType.Preferences | UserProfile.DataType.Facilities | UserProfile.DataType.Aircraft );
    }

    /// <summary>
    /// Undoes the lock set in OnOpen and rebuilds both lists from the freshly fetched profile.
    /// </summary>
    void OnFetchProfileComplete () {
      GetComponentInParent<CanvasGroup> ().interactable = true;

      PopulateAircraftList ();
      PopulateFacilitiesList ();
    }

    public void OnValueChanged_SearchList ( InputField searchField ) {
      // Changes are ignored while the search field is not interactable.
      if ( !searchField.interactable )
        return;

      PopulateAircraftList ( searchField.text );
    }

    /// <summary>
    /// Shows only aircraft with inFleet true whose tail contains the query, ignoring case; the
    /// default empty query matches every tail because IndexOf of an empty string returns 0.
    /// </summary>
    void PopulateAircraftList ( string searchQuery = "" ) {
      m_ListBoxAircraft.Clear ();

      for ( int i = 0; i < UserProfile.currentUser.userAircraft.Count; i++ ) {
        UserAircraft userAircraft = UserProfile.currentUser.userAircraft[ i ];
        if ( userAircraft.inFleet == false )
          continue;

        if ( userAircraft.tail.IndexOf ( searchQuery, StringComparison.InvariantCultureIgnoreCase ) < 0 )
          continue;

        // Two-line label: make and model name, then the ICAO code.
        string _label = userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName + "\n ICAO: " + userAircraft.aircraftModel.ICAO;
        ListBoxItem _item = ListBoxItem.Create ( m_PrefabListBoxTextItem, userAircraft.tail, _label );
        // Striping uses the number of rows already added rather than i, so filtered-out aircraft
        // don't break the alternation; if only aircraft 0 and 2 match they get counts 0 and 1, so
        // coloured then white.
        _item.SetColor ( m_ItemColorAircraftText, m_ListBoxAircraft.count % 2 == 0 ? m_ItemColorAircraftBackground : Color.white );
        _item.userData = userAircraft;

        m_ListBoxAircraft.AddItem ( _item );
      }
    }

    /// <summary>
    /// Every facility is listed with nameA as the main text and nameB as the second; nothing is
    /// skipped, so i alone drives the striping.
    /// </summary>
    void PopulateFacilitiesList () {
      m_ListBoxFacilities.Clear ();

      for ( int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++ ) {
        UserFacility userFacility = UserProfile.currentUser.userFacilities[ i ];
        ListBoxItem _item = ListBoxItem.Create ( m_PrefabListBoxTextItem, userFacility.nameA, userFacility.nameB );
        _item.SetColor ( m_ItemColorPlaceText, i % 2 == 0 ? m_ItemColorPlaceBackground : Color.white );
        _item.userData = userFacility;

        m_ListBoxFacilities.AddItem ( _item );
      }
    }

    /// <summary>
    /// Input stays locked until the aircraft's images are downloaded; only then does the callback
    /// unlock and fill the details, so the preview has its texture.
    /// </summary>
    void OnClick_Aircraft ( ListBoxItem item ) {
      UserAircraft _aircraft = (UserAircraft) item.userData;

      GetComponentInParent<CanvasGroup> ().interactable = false;

      Action _downloadImagesCB = () => {
        GetComponentInParent<CanvasGroup> ().interactable = true;
        SetSelectedAircraft ( _aircraft );
      };

      AppData.DownloadPlaneImages ( new UserAircraft[] { _aircraft }, _downloadImagesCB );
      
    }


    /// <summary>
    /// Clears everything first, then fills the fields from the snapshots that apply today; a
    /// missing snapshot or time leaves its field blank.
    /// </summary>
    void SetSelectedAircraft ( UserAircraft aircraft ) {
      ClearSelectedAircraft ();

      
      UserEntitySnapshot dateInSnapshot = aircraft.GetDateInSnapshotForDate ( DateTime.Today );
      UserEntitySnapshot dateOutSnapshot = aircraft.GetDateOutSnapshotForDate ( DateTime.Today );

      if ( dateInSnapshot != null ) {
        m_InputInDate.text = dateInSnapshot.date.ToString ( "MM-dd-yy" );
        // Times use the HHmm form, so 14:05 shows as "1405"; CreateDateTime later reads these same
        // text forms back.
        m_InputInTime.text = dateInSnapshot.TimeIn.HasValue ? dateInSnapshot.TimeIn.Value.ToString ( "HHmm" ) : "";
      } else {
        m_InputInDate.text = "";
        m_InputInTime.text = "";
      }

      if ( dateOutSnapshot != null ) {
        m_InputOutDate.text = dateOutSnapshot.date.ToString ( "MM-dd-yy" );
        m_InputOutTime.text = dateOutSnapshot.TimeOut.HasValue ? dateOutSnapshot.TimeOut.Value.ToString ( "HHmm" ) : "";
      } else {
        m_InputOutDate.text = "";
        m_InputOutTime.text = "";
      }

      m_InputOwner.text = aircraft.owner;
      m_InputPurpose.text = aircraft.purpose;
      m_InputTail.text = aircraft.tail;
      // N2 gives two decimals with group separators, so 1234.5 shows as "1,234.50" under a culture
      // that uses commas.
      m_InputRate.text = aircraft.rate.ToString ( "N2" );

      m_AircraftPreview.Initialize ( aircraft.GetVertices (), aircraft.GetTriangles (), aircraft.GetUVs (), aircraft.GetTexture () );
      m_AircraftPreview.enabled = true;

      m_CurrentAircraft = aircraft;
      // The edit copy is made after the saved reference is set, and RefreshUI then enables the
      // inputs according to write permission.
      m_ModifiedAircraft = new UserAircraft ( aircraft );

      RefreshUI ();
    }

    /// <summary>
    /// Shows a dialog only when the user lacks aircraft write access, and does nothing otherwise.
    /// </summary>
    public void OnClick_TryModify () {
      if ( UserProfile.currentUser.HasWriteAccess (WritePermission.Aircraft) == false )
        InfoDialog.Create ( AppConstants.infoPrefix + "You do not have permission to edit aircraft.", "OK" );
    }

    public void OnClick_Remove () {
      m_RemoveList.SetActive ( true );
    }

    /// <summary>
    /// Saves the edit copy with inFleet false; on success the response handler sees the aircraft is
    /// out of the fleet, clears the selection and rebuilds the list.
    /// </summary>
    public void OnClick_RemoveFromFleet () {
      GetComponentInParent<CanvasGroup> ().interactable = false;

      m_ModifiedAircraft.inFleet = false;
      UpdateAircraft ( m_ModifiedAircraft );

      m_RemoveList.SetActive ( false );
    }

    /// <summary>
    /// Sends the aircraft's id to the delete endpoint; the response coroutine then drops it from
    /// the profile's aircraft list.
    /// </summary>
    public void OnClick_RemoveFromFleetAndFacility () {
      GetComponentInParent<CanvasGroup> ().interactable = false;

      DeleteRequest deleteAircraftRequest = new DeleteRequest ( new uint[] { m_ModifiedAircraft.id } );
      TeldelixWebRequest<UserDataResponse> _webRequest = new TeldelixWebRequest<UserDataResponse> ( WebConfig.webHostAPI + "deleteAircraft.php", deleteAircraftRequest );

      StartCoroutine ( OnDeleteAircraftResponse ( _webRequest ) );

      m_RemoveList.SetActive ( false );
    }

    public void OnClick_RemoveCancel () {
      m_RemoveList.SetActive ( false );
    }

    public void OnClick_Move () {
      m_ListBoxFacilities.gameObject.SetActive ( !m_ListBoxFacilities.gameObject.activeSelf );
    }

    /// <summary>
    /// Move flow: check that the aircraft fits the facility door, work out the in and out times,
    /// check their order, then write the snapshot and save.
    /// </summary>
    void OnClick_Facility ( ListBoxItem item ) {
      UserFacility _facility = item.userData as UserFacility;
      AircraftModel _aircraftModel = m_ModifiedAircraft.aircraftModel;

      float _tailHeight = _aircraftModel.tailHeight;
      float _wingspan = _aircraftModel.wingspan;

      // Wingspan fills both x and y, with tail height as z; a wingspan of 11 and tail height of
      // 2.7 give (11, 11, 2.7).
      Vector3 _aircraftSize = new Vector3 ( _wingspan, _wingspan, _tailHeight );


      if ( !_facility.CanFitThroughDoor ( _aircraftSize ) ) {
        InfoDialog.Create ( AppConstants.infoPrefix + "Aircraft will not fit through the hangar door. Check wingspan and tail height.", "OK" );
        return;
      }

      // In time fallback: typed date and time, then typed date with the current time, then the
      // current moment, so _inDateCreated always has a value after this block.
      DateTime? _inDateCreated = m_ModifiedAircraft.CreateDateTime ( m_InputInDate.text, m_InputInTime.text );
      if ( !_inDateCreated.HasValue ) {
        _inDateCreated = m_ModifiedAircraft.CreateDateTime ( m_InputInDate.text, DateTime.Now.ToString ( "HHmm" ) );
      }
      if ( !_inDateCreated.HasValue )
        _inDateCreated = DateTime.Now;

      Debug.Log ( "inDate set to: " + _inDateCreated.Value.ToString () );

      // The out time tries the same first two steps but has no final fallback, so it can stay
      // null, and then no out date is written.
      DateTime? _outDateCreated = m_ModifiedAircraft.CreateDateTime ( m_InputOutDate.text, m_InputOutTime.text );
      if ( !_outDateCreated.HasValue ) {
        _outDateCreated = m_ModifiedAircraft.CreateDateTime ( m_InputOutDate.text, DateTime.Now.ToString ( "HHmm" ) );
      }

      if ( _inDateCreated.HasValue && _outDateCreated.HasValue && _outDateCreated < _inDateCreated ) {
        InfoDialog.Create ( AppConstants.infoPrefix + "Out date must be later than In date.", "OK" );
        return;
      }


      Debug.Log ( "Adding aircraft to " + _facility.nameA + " " + _facility.nameB );

      // The placement snapshot is keyed by the in time and holds the facility id and its centre
      // point; SetDateIn then records the arrival itself.
      m_ModifiedAircraft.SetSnapshot (_inDateCreated.Value, _facility.id, _facility.GetCenterPoint (), 0, 1 );
      m_ModifiedAircraft.SetDateIn (_inDateCreated.Value, _inDateCreated, false );

      if ( _outDateCreated.HasValue ) {
        m_ModifiedAircraft.SetDateOut (_inDateCreated.Value, _outDateCreated );
      }

      // The lock is lifted by OnUpdateAircraftResponse once the request completes.
      GetComponentInParent<CanvasGroup> ().interactable = false;
      UpdateAircraft ( m_ModifiedAircraft );

      // Resets every child Toggle without firing its change events.
      foreach ( Toggle toggle in GetComponentsInChildren<Toggle> () ) {
        toggle.SetIsOnWithoutNotify ( false );
      }

      m_ListBoxFacilities.gameObject.SetActive ( false );
    }

    /// <summary>
    /// Wraps the one aircraft in a modify request to the update endpoint; the coroutine handles the
    /// reply.
    /// </summary>
    void UpdateAircraft ( UserAircraft aircraft ) {
      ModifyUserAircraftRequest modifyAircraftRequest = new ModifyUserAircraftRequest (new UserAircraft[] { aircraft } );
      TeldelixWebRequest<UserDataResponse> _webRequest = new TeldelixWebRequest<UserDataResponse> ( WebConfig.webHostAPI + "updateAircraft.php", modifyAircraftRequest );

      StartCoroutine ( OnUpdateAircraftResponse ( _webRequest ) );
    }

    /// <summary>
    /// Called after fetching the webrequest and verifying the db_login.
    /// </summary>
    /// <returns>The web request.</returns>
    /// <param name="request">Request.</param>
    System.Collections.IEnumerator OnUpdateAircraftResponse ( TeldelixWebRequest<UserDataResponse> request ) {
      RequestQueue.Flush (); // Bypass queue;
      // The send waits until the queue reports empty after the flush.
      yield return new WaitUntil ( () => RequestQueue.IsEmpty () );

      yield return request.SendWebRequest ();

      GetComponentInParent<CanvasGroup> ().interactable = true; // Enable input after web request is complete. If app crashes before this chances are something is seriously wrong with the server's code.

      // A transport error logs the user out and leaves the local data untouched.
      if ( request.isError ) {
        request.LogOut ();
        yield break;
      }

      // An err_numb of 1 is treated as success: the profile's aircraft takes the edits, and the
      // saved reference becomes a fresh copy, so OnClose sees no pending changes.
      if ( request.response.error.err_numb == 1 ) {
        UserProfile.currentUser.GetUserAircraftByID ( m_ModifiedAircraft.id ).CopyFrom ( m_ModifiedAircraft );
        m_CurrentAircraft = new UserAircraft (m_ModifiedAircraft );

        // An aircraft taken out of the fleet no longer belongs in the list, so the selection is
        // cleared and the list rebuilt.
        if ( m_CurrentAircraft.inFleet == false ) {
          ClearSelectedAircraft ();
          PopulateAircraftList ();
        }

        RefreshUI ();
      }
      else {
        // For any other code the server error is shown, and the edit copy still differs from the
        // saved state, so OnClose will try the save again.
        request.ShowError ();
        yield break;
      }
    }

    System.Collections.IEnumerator OnDeleteAircraftResponse ( TeldelixWebRequest<UserDataResponse> request ) {
      RequestQueue.Flush (); // Bypass queue;
      yield return new WaitUntil ( () => RequestQueue.IsEmpty () );

      yield return request.SendWebRequest ();

      GetComponentInParent<CanvasGroup> ().interactable = true; // Enable input after web request is complete. If app crashes before this chances are something is seriously wrong with the server's code.

      if ( request.isError ) {
        request.LogOut ();
        yield break;
      }

      if ( request.response.error.err_numb == 1 ) {
        // Removes the profile entry with the deleted aircraft's id before clearing the selection
        // and rebuilding the list.
        for ( int i = 0; i < UserProfile.currentUser.userAircraft.Count; i++ ) {
          if ( UserProfile.currentUser.userAircraft[ i ].id == m_ModifiedAircraft.id ) {
            UserProfile.currentUser.userAircraft.RemoveAt ( i );
          }
        }
        ClearSelectedAircraft ();
        PopulateAircraftList ();
      } else {
        request.ShowError ();
        yield break;
      }
    }

    /// <summary>
    /// Runs on any detail field change: copies owner and purpose, parses both dates with the same
    /// fallback as the move flow minus the final "now", checks their order, and then parses the
    /// rate.
    /// </summary>
    public void OnValueChanged_InputField ( InputField changedField ) {
      if ( !changedField.interactable )
        return;

      // With nothing selected there is no edit copy to write into.
      if ( m_CurrentAircraft == null )
        return;

      // Get data from UI
      m_ModifiedAircraft.owner = m_InputOwner.text;
      m_ModifiedAircraft.purpose = m_InputPurpose.text;

      DateTime? _inDate = m_ModifiedAircraft.CreateDateTime ( m_InputInDate.text, m_InputInTime.text );
      if ( !_inDate.HasValue )
        _inDate = m_ModifiedAircraft.CreateDateTime ( m_InputInDate.text, DateTime.Now.ToString ( "HHmm" ) );

      DateTime? _outDate = m_ModifiedAircraft.CreateDateTime ( m_InputOutDate.text, m_InputOutTime.text );
      if ( !_outDate.HasValue )
        _outDate = m_ModifiedAircraft.CreateDateTime ( m_InputOutDate.text, DateTime.Now.ToString ( "HHmm" ) );

      bool _valid = true;

      // A bad order shows a dialog and skips writing the dates, but owner, purpose and rate are
      // still updated.
      if ( _inDate.HasValue && _outDate.HasValue && _outDate < _inDate ) {
        InfoDialog.Create ( AppConstants.infoPrefix + "Out date must be later than In date.", "OK" );
        _valid = false;
      }

      if ( _valid ) {
        // Changing an in field writes the in date and, when both exist, the out date paired to it;
        // changing an out field writes only the out date.
        if ( m_InputInDate == changedField || m_InputInTime == changedField ) {
          if ( _inDate.HasValue )
            m_ModifiedAircraft.SetDateIn ( _inDate.Value, _inDate, false );

          if ( _inDate.HasValue && _outDate.HasValue )
            m_ModifiedAircraft.SetDateOut ( _inDate.Value, _outDate );
        }

        if ( m_InputOutDate == changedField || m_InputOutTime == changedField ) {
          if ( _inDate.HasValue && _outDate.HasValue )
            m_ModifiedAircraft.SetDateOut ( _inDate.Value, _outDate );
        }
      }

      // Rate
      if ( double.TryParse ( m_InputRate.text, out double rateResult ) )
        m_ModifiedAircraft.rate = rateResult;

      // The rate keeps its previous value when the text does not parse as a double.
      RefreshUI ();
    }

    /// <summary>
    /// Drops both aircraft references, empties every field, hides the facility list and preview,
    /// and RefreshUI then disables the inputs.
    /// </summary>
    void ClearSelectedAircraft () {
      m_CurrentAircraft = null;
      m_ModifiedAircraft = null;

      m_InputOwner.text = "";
      m_InputPurpose.text = "";
      m_InputInDate.text = "";
      m_InputInTime.text = "";
      m_InputOutDate.text = "";
      m_InputOutTime.text = "";
      m_InputTail.text = "";
      m_InputRate.text = "";
      m_InputFacility.text = "";
      m_ListBoxFacilities.gameObject.SetActive ( false );

      m_AircraftPreview.enabled = false;

      RefreshUI ();
    }

    /// <summary>
    /// With no selection every edit control is disabled; otherwise write permission decides, and
    /// the facility field shows where the saved state, not the edit copy, places the aircraft right
    /// now.
    /// </summary>
    void RefreshUI () {
      if ( m_CurrentAircraft == null ) {
        m_InputOwner.interactable = false;
        m_InputPurpose.interactable = false;
        m_InputInDate.interactable = false;
        m_InputInTime.interactable = false;
        m_InputOutDate.interactable = false;
        m_InputOutTime.interactable = false;
        m_InputRate.interactable = false;
        m_btnMove.interactable = false;
        m_btnRemove.interactable = false;

        return;
      }

      bool _canModifyAircraft = UserProfile.currentUser.HasWriteAccess (WritePermission.Aircraft);

      m_InputOwner.interactable = _canModifyAircraft;
      m_InputPurpose.interactable = _canModifyAircraft;
      m_InputInDate.interactable = _canModifyAircraft;
      m_InputInTime.interactable = _canModifyAircraft;
      m_InputOutDate.interactable = _canModifyAircraft;
      m_InputOutTime.interactable = _canModifyAircraft;
      m_InputRate.interactable = _canModifyAircraft;
      m_btnMove.interactable = _canModifyAircraft;
      m_btnRemove.interactable = _canModifyAircraft;

      // Get the currently selected aircraft's facility
      uint _facilityID = m_CurrentAircraft.GetFacilityID ( DateTime.Now );
      // An id that matches no facility leaves the field empty.
      UserFacility _userFacility = UserProfile.currentUser.GetUserFacilityByID ( _facilityID );
      if ( _userFacility != null )
        m_InputFacility.text = _userFacility.nameA;
      else
        m_InputFacility.text = "";
    }

    /// <summary>
    /// Fills the in fields when the in picker is active, otherwise the out fields, using the same
    /// MM-dd-yy and HHmm forms that CreateDateTime reads.
    /// </summary>
    public void NewDateTimePicked ( DateTime newDate ) {
      if ( m_InDateTimePicker.isActiveAndEnabled ) {
        m_InputInDate.text = newDate.ToString ( "MM-dd-yy" );
        m_InputInTime.text = newDate.ToString ( "HHmm" );
      }
      else {
        m_InputOutDate.text = newDate.ToString ( "MM-dd-yy" );
        m_InputOutTime.text = newDate.ToString ( "HHmm" );
      }
    }

    protected override void OnClose () {
      base.OnClose ();

      m_btnHelp.CloseHelp ();

      // Nothing is sent when no aircraft is selected or the edit copy matches the saved state.
      if ( m_ModifiedAircraft == null || m_ModifiedAircraft.DataEquals ( m_CurrentAircraft ) )
        return;

      UpdateAircraft ( m_ModifiedAircraft );
    }
  }
}
