/*
 * Edits one UserAircraft through a Unity panel of inputs, toggles and date pickers that several
 * screens share, with flags set in the editor choosing which screen's rules apply. InitializePanel
 * stores the aircraft, clears the fields, fills them from the aircraft and its date-in and
 * date-out snapshots, and locks some fields for users without aircraft write access. The save
 * handlers check that permission, then Save copies non-empty field values back onto the same
 * aircraft object, parses the date and time text, and writes in and out snapshots anchored to a
 * date that depends on the screen. AddOrUpdateAircraft then posts the aircraft to the add or
 * update endpoint, and a coroutine merges the server copy into the user profile and refreshes
 * labels for the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lorderen.DateTimePicker;
using Data.Json;
using Data.User;
using UserInterface.Dialogs;
using UserInterface.Facility;

public class FacilityAircraftDetailsPanel : MonoBehaviour
{
	//Available on Aircraft and WorldFacility Details Panels.
	[Header("General")]
	[SerializeField] private TMP_InputField _tail;
	[SerializeField] private TMP_InputField _owner;
	/// <summary>
	/// The selected index is stored directly as the aircraft's integer customerType, so the option
	/// order in the dropdown must match the stored values.
	/// </summary>
	[SerializeField] private TMP_Dropdown _customerType;
	[SerializeField] private TMP_InputField _purpose;
	[SerializeField] private TMP_InputField _make;
	[SerializeField] private TMP_InputField _model;
	/// <summary>
	/// Date text uses MM-dd-yyyy and time text uses HHmm, so 14:30 is shown and parsed as "1430".
	/// </summary>
	[SerializeField] private TMP_InputField _dateIn;
	[SerializeField] private TMP_InputField _timeIn;
	[SerializeField] private TMP_InputField _dateOut;
	[SerializeField] private TMP_InputField _timeOut;
	/// <summary>
	/// NewDateTimePicked writes into the In fields while this picker is active and enabled, and
	/// into the Out fields otherwise.
	/// </summary>
	[SerializeField] private DateTimePicker _inDateTimePicker;
	[SerializeField] private DateTimePicker _outDateTimePicker;
	[SerializeField] private TMP_InputField _generalNotes;

	//Aircraft Only
	[Header("Revenue")]
	[SerializeField] private TMP_InputField _rate;
	[SerializeField] private Toggle _chargeForBuffer;

	[Header("Customer Value")]
	[SerializeField] private Toggle _fuel;
	[SerializeField] private Toggle _ground;
	[SerializeField] private Toggle _cabin;
	[SerializeField] private Toggle _food;
	[SerializeField] private Toggle _gpu;
	[SerializeField] private Toggle _mtc;
	[SerializeField] private Toggle _cleaning;
	[SerializeField] private Toggle _tbd;
	[SerializeField] private TMP_InputField _lastStay;
	[SerializeField] private TMP_InputField _lastDuration;
	[SerializeField] private TMP_InputField _nextStay;
	[SerializeField] private TMP_InputField _nextDuration;
	/// <summary>
	/// These three toggles map to storagePref: hangar is 1, ramp is 2 and either is 0.
	/// </summary>
	[SerializeField] private Toggle _hangar;
	[SerializeField] private Toggle _ramp;
	[SerializeField] private Toggle _either;
	[SerializeField] private TMP_InputField _homeBase;
	[SerializeField] private TMP_InputField _pilotCrew;
	[SerializeField] private TMP_InputField _primaryPOC;
	[SerializeField] private TMP_InputField _emailPOC;
	[SerializeField] private TMP_InputField _phonePOC;
	[SerializeField] private TMP_InputField _assignedCSR;
	[SerializeField] private TMP_InputField _valueNotes;

	[SerializeField] private FacilityController _facilityScreenController;
	[SerializeField] private ForecasterHangarController _forecasterHangarController;
	[SerializeField] private ForecasterHangarController _facilityController;
	[SerializeField] private ForecasterController _forecasterController;
	[SerializeField] private AircraftController _aircraftController;
	[SerializeField] public Button _aircraftDetailsSaveButton;

	//Set in editor to determine which fields to show.  
	[SerializeField] private bool isForecaster;
	[SerializeField] private bool isAircraftScreen;
	[SerializeField] private bool isFacility; //Show/Save to Details button or Save button.
	[SerializeField] private bool isFleetScreen; //Show/Save to Details button or Save button.
	/// <summary>
	/// OnClick_AddToFleet sets this, and Save clears it again after sending. While it is true, Save
	/// discards the parsed dates, so no date snapshots are written.
	/// </summary>
	[SerializeField] private bool _addingToFleet; //Flags whether the aircraft is being added to the fleet for the first time.

	[SerializeField] private TMP_Text _locationText; //Only used in AircraftDetailsScreen.

	/// <summary>
	/// Save writes into this object directly, so the caller's instance changes before the server
	/// replies. After a successful add it is replaced by the server's copy.
	/// </summary>
	private UserAircraft _currentAircraft;

	public void InitializePanel(UserAircraft currentAircraft)
	{
		_currentAircraft = currentAircraft;
		// Clearing first stops values from a previously shown aircraft from staying in fields that
		// the code below does not set.
		ClearFields();

		UserEntitySnapshot inSnap;
		UserEntitySnapshot outSnap;

		// The panel's own save button is shown in every branch. On the forecaster and hangar
		// layouts, the parent details panel's save button is hidden when that panel is found in
		// the scene.
		if (isFleetScreen || isAircraftScreen || isFacility)
		{
			_aircraftDetailsSaveButton.gameObject.SetActive(true);
		}
		else if (isForecaster)
		{
			var forecasterDetails = FindObjectOfType<ForecasterHangarDetails>();
			_aircraftDetailsSaveButton.gameObject.SetActive(true);
			if (forecasterDetails != null)
			{
				forecasterDetails._saveButton.gameObject.SetActive(false);
			}
		}
		else
		{
			var hangarDetailsPanel = FindObjectOfType<HangarDetailsPanel>();
			_aircraftDetailsSaveButton.gameObject.SetActive(true);
			if (hangarDetailsPanel != null)
			{
				hangarDetailsPanel._saveButton.gameObject.SetActive(false);
			}
		}


		_tail.text = currentAircraft.tail;
		// Make and model are filled only on the forecaster and facility layouts. Elsewhere they
		// stay empty after ClearFields.
		if (isForecaster || isFacility) //Showing on DetailsPanel.  Model should be default from MasterAircraft.  Not editable down here
		{
			_make.text = currentAircraft.aircraftModel.make.makeName;
			_model.text = currentAircraft.aircraftModel.modelName;
		}
		
		_owner.text = currentAircraft.owner;
		_purpose.text = currentAircraft.purpose;
		_customerType.value = _currentAircraft.customerType;
		_customerType.RefreshShownValue();
		_purpose.text = _currentAircraft.purpose;
		//Dates and Times are below
		_generalNotes.text = _currentAircraft.generalNotes;
		// F2 shows a rate of 150 as "150.00", using the current culture's decimal separator.
		_rate.text = _currentAircraft.rate.ToString("F2");
		_chargeForBuffer.isOn = _currentAircraft.chargeForBuffer;
		_fuel.isOn = _currentAircraft.cvFUEL;
		_ground.isOn = _currentAircraft.cvGRND;
		_cabin.isOn = _currentAircraft.cvCABN;
		_food.isOn = _currentAircraft.cvFOOD;
		_gpu.isOn = _currentAircraft.cvGPU;
		_mtc.isOn = _currentAircraft.cvMTC;
		_cleaning.isOn = _currentAircraft.cvCLNG;
		_tbd.isOn = _currentAircraft.cvTBD;
		_lastStay.text = _currentAircraft.lastStay;
		_lastDuration.text = _currentAircraft.lastDuration.ToString();
		_nextStay.text = _currentAircraft.nextStay;
		_nextDuration.text = _currentAircraft.nextDuration.ToString();
		// A storagePref outside 0, 1 and 2 leaves all three storage toggles off.
		_hangar.isOn = _currentAircraft.storagePref == 1;
		_ramp.isOn = _currentAircraft.storagePref == 2;
		_either.isOn = _currentAircraft.storagePref == 0;
		_pilotCrew.text = _currentAircraft.pilotCrew;
		_primaryPOC.text = _currentAircraft.primaryPOC;
		_emailPOC.text = _currentAircraft.emailPOC;
		_phonePOC.text = _currentAircraft.phonePOC;
		_homeBase.text = _currentAircraft.homeBase;
		_assignedCSR.text = _currentAircraft.CSR;
		_valueNotes.text = _currentAircraft.valueNotes;

		// The forecaster looks up the date-in snapshot for its own current date. Other screens use
		// GetDateIn, which prefers the latest past arrival.
		if (isForecaster)
		{
			inSnap = currentAircraft.GetDateInSnapshotForDate(_forecasterController.CurrentDate);
		}
		else
		{
			inSnap = GetDateIn(currentAircraft);
		}

		// With no date-in snapshot, the date text is emptied and the method returns here, before
		// the out-date lookup.
		if (inSnap != null)
		{
			if (inSnap.TimeIn.HasValue)
			{
				Debug.Log(string.Format("date in snapshot date: {0}", inSnap.TimeIn.Value));
				_dateIn.text = inSnap.TimeIn.Value.ToString("MM-dd-yyyy");
				_timeIn.text = inSnap.TimeIn.Value.ToString("HHmm");
				outSnap = currentAircraft.GetDateOutSnapshotForDate(inSnap.date);
			}
		}
		else
		{
			_dateIn.text = string.Empty;
			_dateOut.text = string.Empty;
			return;
		}

		// The out snapshot is looked up from the in snapshot's date. On the forecaster it is then
		// replaced by the first out snapshot dated after now.
		outSnap = currentAircraft.GetDateOutSnapshotForDate(inSnap.date);

		if (isForecaster)
		{
			outSnap = GetDateOut(currentAircraft);
		}

		// If a snapshot exists but TimeOut has no value, the out fields keep the empty text set by
		// ClearFields.
		if (outSnap != null)
		{
			if (outSnap.TimeOut.HasValue)
			{
				_dateOut.text = outSnap.TimeOut.Value.ToString("MM-dd-yyyy");
				_timeOut.text = outSnap.TimeOut.Value.ToString("HHmm");
			}
		}
		else
		{
			_dateOut.text = string.Empty;
			_timeOut.text = string.Empty;
		}
		if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
		{
			DisableInputFields();
		}
	}

	/// <summary>
	/// Returns the last DateInAircraft snapshot, in list order, dated at or before now. If there is
	/// none, it falls back to the first DateInAircraft snapshot of any date, such as a future
	/// arrival, and it returns null when there is none at all.
	/// </summary>
	public UserEntitySnapshot GetDateIn(UserEntity plane)
	{
		UserEntitySnapshot inSnap = plane.m_Snapshots.FindLast(x => x.actionType == UserEntitySnapshot.Type.DateInAircraft && x.date <= DateTime.Now) ?? plane.m_Snapshots.Find(x => x.actionType == UserEntitySnapshot.Type.DateInAircraft);

		if (inSnap != null)
		{
			Debug.Log(string.Format("Plane: {0} SNAPSHOT: {1}", plane.tail, inSnap));
		}

		return inSnap;
	}

	/// <summary>
	/// Returns the first DateOutAircraft snapshot, in list order, dated strictly after now, or
	/// null.
	/// </summary>
	public UserEntitySnapshot GetDateOut(UserEntity plane)
	{
		return plane.m_Snapshots.Find(x => x.actionType == UserEntitySnapshot.Type.DateOutAircraft && x.date > DateTime.Now);
	}

	public void NewDateTimePicked(DateTime newDate)
	{
		if (_inDateTimePicker.isActiveAndEnabled == true)
		{
			_dateIn.text = newDate.ToString("MM-dd-yyyy");
			_timeIn.text = newDate.ToString("HHmm");
		}
		else
		{
			_dateOut.text = newDate.ToString("MM-dd-yyyy");
			_timeOut.text = newDate.ToString("HHmm");

		}
	}
	//For Last and Next Stay
	public void NewLastStayTimePicked(DateTime newDate)
	{
		_lastStay.text = newDate.ToString("MM-dd-yyyy");
	}

	public void NewNextStayTimePicked(DateTime newDate)
	{
		_nextStay.text = newDate.ToString("MM-dd-yyyy");
	}
	
	
	/// <summary>
	/// Only the general fields and the rate are locked. The toggles and customer-value text fields
	/// stay editable, and EnableInputFields undoes exactly this set.
	/// </summary>
	private void DisableInputFields()
	{
		_tail.interactable = false;
		_owner.interactable = false;
		_customerType.interactable = false;
		_purpose.interactable = false;
		_dateIn.interactable = false;
		_timeIn.interactable = false;
		_dateOut.interactable = false;
		_timeOut.interactable = false;
		_generalNotes.interactable = false;
		_rate.interactable = false;
	}
	private void EnableInputFields()
	{
		_tail.interactable = true;
		_owner.interactable = true;
		_customerType.interactable = true;
		_purpose.interactable = true;
		_dateIn.interactable = true;
		_timeIn.interactable = true;
		_dateOut.interactable = true;
		_timeOut.interactable = true;
		_generalNotes.interactable = true;
		_rate.interactable = true;
	}

	/// <summary>
	/// Re-enabling on close means the next aircraft opened starts with editable fields until
	/// InitializePanel locks them again.
	/// </summary>
	public void ClosePanel()
	{
		EnableInputFields();
	}

	/// <summary>
	/// Permission is checked again here because the save button stays active even when the fields
	/// are locked.
	/// </summary>
	public void OnClick_Save()
	{
		if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
		{
			InfoDialog.Create(AppConstants.infoPrefix + "You do not have Aircraft Write Access", "OK");
			return;
		}

		Save();
	}

	/// <summary>
	/// Adding needs write access, a CurrentAircraft on the aircraft controller and a non-empty
	/// tail. inFleet is set before Save so the request carries it.
	/// </summary>
	public void OnClick_AddToFleet()
	{
		if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
		{
			InfoDialog.Create(AppConstants.infoPrefix + "You do not have Aircraft Write Access", "OK");
			return;
		}
		if (_aircraftController.CurrentAircraft == null)
		{
			InfoDialog.Create("No aircraft model selected.  Aircraft not saved", "OK");
			return;
		}
		// Only an exactly empty tail is rejected. A tail of spaces passes.
		if (_tail.text == string.Empty)
		{
			
			InfoDialog.Create("Aircraft must have a tail number.  Aircraft not saved", "OK");
			return;
		}

		_addingToFleet = true;
		_currentAircraft.inFleet = true;
		Save();

	}

	private void Save()
	{
		// With no selected entity view on the forecaster or facility screen, Save returns silently
		// and changes nothing.
		if (isForecaster && _forecasterHangarController.SelectedEntityView == null)
		{
			return;
		}

		if (isFacility && _facilityScreenController.SelectedEntityView == null)
		{
			return;
		}

		// Records whether an out date was typed, so that an unparsable out date is reported later
		// while a blank one is not.
		bool dateOutModified = false;

		if (_dateOut.text != string.Empty) //Either In and Out or In.
		{
			dateOutModified = true;
		}
		// Empty text fields leave the stored property unchanged, so blanking a field in the panel
		// does not clear the saved value.
		if (!string.IsNullOrEmpty(_tail.text))
		{
			_currentAircraft.tail = _tail.text;
		}

		if (!string.IsNullOrEmpty(_owner.text))
		{
			_currentAircraft.owner = _owner.text;
		}

		_currentAircraft.customerType = _customerType.value;

		//Dates and Times Below

		if (!string.IsNullOrEmpty(_purpose.text))
		{
			_currentAircraft.purpose = _purpose.text;
		}

		if (!string.IsNullOrEmpty(_dateIn.text))
		{
			_currentAircraft.dateIn = _dateIn.text;
		}

		if (!string.IsNullOrEmpty(_timeIn.text))
		{
			_currentAircraft.timeIn = _timeIn.text;
		}

		if (!string.IsNullOrEmpty(_dateOut.text))
		{
			_currentAircraft.dateOut = _dateOut.text;
		}
		//TimeOut defaults to 00:00 
		if (string.IsNullOrEmpty(_timeOut.text))
		{
			_currentAircraft.timeOut = "0000";
		}

		if (!string.IsNullOrEmpty(_timeOut.text))
		{
			_currentAircraft.timeOut = _timeOut.text;
		}


		if (!string.IsNullOrEmpty(_generalNotes.text))
		{
			_currentAircraft.generalNotes = _generalNotes.text;
		}

		//AIRCRAFT ONLY
		if (!string.IsNullOrEmpty(_rate.text) && double.TryParse(_rate.text, out double rate))
		{
			_currentAircraft.rate = rate;
		}
		_currentAircraft.chargeForBuffer= (_chargeForBuffer.isOn) ? true : false;

		_currentAircraft.cvFUEL = (_fuel.isOn) ? true : false;
		_currentAircraft.cvGRND = (_ground.isOn) ? true : false;
		_currentAircraft.cvCABN = (_cabin.isOn) ? true : false;
		_currentAircraft.cvFOOD = (_food.isOn) ? true : false;
		_currentAircraft.cvGPU = (_gpu.isOn) ? true : false;
		_currentAircraft.cvMTC = (_mtc.isOn) ? true : false;
		_currentAircraft.cvCLNG = (_cleaning.isOn) ? true : false;
		_currentAircraft.cvTBD = (_tbd.isOn) ? true : false;


		if (!string.IsNullOrEmpty(_lastStay.text))
		{
			_currentAircraft.lastStay = _lastStay.text;
		}
		if (!string.IsNullOrEmpty(_lastDuration.text) && int.TryParse(_lastDuration.text, out int lastDuration))
		{
			_currentAircraft.lastDuration = lastDuration;
		}

		if (!string.IsNullOrEmpty(_nextStay.text))
		{
			_currentAircraft.nextStay = _nextStay.text;
		}
		if (!string.IsNullOrEmpty(_nextDuration.text) && int.TryParse(_nextDuration.text, out int nextDuration))
		{
			_currentAircraft.nextDuration = nextDuration;
		}

		//Storage Pref
		if (_hangar.isOn)
		{
			_currentAircraft.storagePref = 1; //Hangar
		}
		else if (_ramp.isOn)
		{
			_currentAircraft.storagePref = 2; //Ramp
		}
		else if (_either.isOn)
		{
			_currentAircraft.storagePref = 0; //Either
		}

		//Assigned CSR
		if (!string.IsNullOrEmpty(_assignedCSR.text))
		{
			_currentAircraft.CSR = _assignedCSR.text;
		}

		if (!string.IsNullOrEmpty(_homeBase.text))
		{
			_currentAircraft.homeBase = _homeBase.text;
		}

		if (!string.IsNullOrEmpty(_pilotCrew.text))
		{
			_currentAircraft.pilotCrew = _pilotCrew.text;
		}

		if (!string.IsNullOrEmpty(_primaryPOC.text))
		{
			_currentAircraft.primaryPOC = _primaryPOC.text;
		}

		if (!string.IsNullOrEmpty(_emailPOC.text))
		{
			_currentAircraft.emailPOC = _emailPOC.text;
		}

		if (!string.IsNullOrEmpty(_phonePOC.text))
		{
			_currentAircraft.phonePOC = _phonePOC.text;
		}

		if (!string.IsNullOrEmpty(_valueNotes.text))
		{
			_currentAircraft.valueNotes = _valueNotes.text;
		}


		//If no out date is set, set the out date for the plane to the current date.
		if (string.IsNullOrEmpty(_dateOut.text))
		{
			_currentAircraft.SetDateOut(DateTime.Now);
		}

		// An aircraft with no date-in snapshot is sent as it is, without parsing the typed dates.
		if (GetDateIn(_currentAircraft) == null)
		{
			AddOrUpdateAircraft(_currentAircraft);
			_addingToFleet = false;
			return;
		}
		else
		{
			// A null result from CreateDateTime means the text could not be turned into a date. A
			// blank in date alone falls back to now.
			DateTime? inDate = _currentAircraft.CreateDateTime(_dateIn.text, _timeIn.text);
			DateTime? outDate = _currentAircraft.CreateDateTime(_dateOut.text, _timeOut.text);

			if (inDate == null && string.IsNullOrEmpty(_dateIn.text))
			{
				Debug.Log("inDate has no value");
				inDate = DateTime.Now;
			}

			if (_addingToFleet)
			{
				//Modify Dates To null to clear them
				inDate = null;
				outDate = null;
			}
			else
			{
				// An unparsable in date, or an out date that was typed but cannot be parsed, shows
				// a format dialog, and the method returns before anything is sent.
				if (outDate == null && dateOutModified == true || inDate == null)
				{
					InfoDialog.Create("Dates and times must be in the format of MM-DD-YYYY and HHMM.", "OK");
					return;
				}
			}

			//If there's an OutDate, then both dates must be good and then we set the date based on the screen.
			if (inDate != null && outDate != null)
			{
				//In and Out dates good.  Determine which screen to modify inofmration for.

			
				if (inDate < outDate)
				{
					//Forecaster - ForecasterController Current Date.
					if (isForecaster)
					{
						// The forecaster anchors both snapshots at its current date rather than at
						// now.
						_currentAircraft.SetDateIn(_forecasterController.CurrentDate, inDate.Value, false);
						_currentAircraft.SetDateOut(_forecasterController.CurrentDate, outDate.Value);
					}
					//Fleet Screen
					else if (isFleetScreen)
					{
						//Date in could be be past, current or future, so we just want to find the date in snapshot.
						UserEntitySnapshot inSnapshot = GetDateIn(_currentAircraft);
						if (inSnapshot != null)
						{
							_currentAircraft.SetDateIn(inSnapshot.date, inDate.Value, false);
							_currentAircraft.SetDateOut(inDate.Value, outDate.Value);
						}
						else
						{
							return;
						}
					}

					//Aircraft Screen (Current Facility)
					else if (isAircraftScreen)
					{
						//Creates DateIn snapshot where facility ID = 0.  Sets it to the current date.
						_currentAircraft.SetDateIn(DateTime.Now, inDate.Value, false);
						_currentAircraft.SetDateOut(inDate.Value, outDate.Value);
					}
					else //Facility
					{
						_currentAircraft.SetDateIn(DateTime.Now, inDate.Value, false);
						_currentAircraft.SetDateOut(DateTime.Now, outDate.Value);
					}
				}
				else
				{
					Debug.Log(string.Format("IN: {0}  OUT: {1}", inDate.Value, outDate.Value));
					InfoDialog.Create(AppConstants.infoPrefix + "Dates not changed.\n\nOut date must be later than In date.", "OK");
				}
			}
			else if (inDate != null)
			{
				//Forecaster - ForecasterController ForecastDate
				if (isForecaster)
				{
					//If ForecastDate is today, then AA's added in the last hour will be added with this in date.  Perhaps we want the
					//in date to still be NOW so it doesn't add additional charges.	
					_currentAircraft.SetDateIn(_forecasterController.CurrentDate, inDate.Value, false);
				}
				else if(isFleetScreen)
				{
					// The fleet screen anchors an in-only save at the existing arrival's TimeIn,
					// or at now, and passes true as the last argument. It then removes the out
					// snapshot found for the new in date, so saving without an out date drops that
					// departure.
					UserEntitySnapshot inSnapshot = GetDateIn(_currentAircraft);

					//If there is an in Snapshot, then get the snapshot.TimeIn ... this becomes the date for the SetDateIn method.
					if (inSnapshot != null)
					{
						if (inSnapshot.TimeIn!=null)
						{
							_currentAircraft.SetDateIn(inSnapshot.TimeIn.Value, inDate.Value, true);
						}
						else
						{
							_currentAircraft.SetDateIn(DateTime.Now, inDate.Value, true);
						}
					}
					else
					{
							_currentAircraft.SetDateIn(DateTime.Now, inDate.Value, true);
					}
					//Delete Out Snapshots
					UserEntitySnapshot outSnapshot = _currentAircraft.GetDateOutSnapshotForDate(inDate.Value);
					if (outSnapshot != null && outSnapshot.actionType == UserEntitySnapshot.Type.DateOutAircraft)
					{
						_currentAircraft.RemoveSnapshot(outSnapshot);
					}
				}

				//Aircraft Screen (Current Facility 
				else if (isAircraftScreen)
				{
					_currentAircraft.SetDateIn(DateTime.Now, inDate.Value, false);
				}
				//Facility
				else
				{
					_currentAircraft.SetDateIn(DateTime.Now, inDate.Value, false);
				}

			}
			else if (outDate != null)
			{
				//Forecaster
				if (isForecaster)
				{
					_currentAircraft.SetDateOut(_forecasterController.CurrentDate, outDate.Value);
				}
				//Host, Fleet, Facility all use current date.
				else
				{
					_currentAircraft.SetDateOut(DateTime.Now, outDate.Value);
				}
			}
		}


		if (isFacility)
		{
			//show the proper schedule label readout
			if (_facilityScreenController.SelectedEntityView is AircraftView)
			{
				(_facilityScreenController.SelectedEntityView as AircraftView).RefreshLabel();
			}
		}

		AddOrUpdateAircraft(_currentAircraft);
		_addingToFleet = false;
	}


	/// <summary>
	/// An id above 0 goes to the update endpoint, while 0 or less goes to the add endpoint. Both
	/// wrap the aircraft in a single-element array.
	/// </summary>
	private void AddOrUpdateAircraft(UserAircraft aircraft)
	{
		Debug.Log(string.Format("ADDORUPDATE: {0} ID: {1}", aircraft.tail,aircraft.id));
		if(aircraft.id>0)
		{
			ModifyUserAircraftRequest modifyRequest = new ModifyUserAircraftRequest(new UserAircraft[] {aircraft});
			var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateAircraft.php", modifyRequest);
		    StartCoroutine(OnAddAircraftResponse(request,false));
		}
		else
		{
			ModifyUserAircraftRequest modifyRequest = new ModifyUserAircraftRequest(new UserAircraft[] {aircraft});
			var request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addAircraft.php", modifyRequest);
		    StartCoroutine(OnAddAircraftResponse(request,true));	
		}
	}

	private IEnumerator OnAddAircraftResponse(TeldelixWebRequest<UserDataResponse> request, bool isAdding)
	{
		// Flushing and then waiting for the shared queue to empty makes this request go out after
		// any pending ones.
		RequestQueue.Flush();
		yield return new WaitUntil(() => RequestQueue.IsEmpty());
		yield return request.SendWebRequest();
		// This needs a CanvasGroup on this object or a parent. It is re-enabled before the error
		// check, so the panel is unlocked even when the request fails.
		GetComponentInParent<CanvasGroup>().interactable = true;
		// On a request error the session is logged out, and neither the profile nor the labels are
		// updated.
		if (request.isError)
		{
			request.LogOut();
			yield break;
		}
		UserDataResponse responseObj = request.response;
		switch (responseObj.error.err_numb)
		{
			case 1: // No error
				UserAircraft serverAircraft = null;
				// Each returned aircraft is either added to the profile and made current, so the
				// last one wins, or copied into the profile entry that has the same id. The update
				// path needs the profile to already hold that id.
				for (int i = 0; i < responseObj.aircraft.Length; i++)
				{
					serverAircraft = responseObj.aircraft[i];
					Debug.Log("NEW AIRCRAFT TAIL: " + serverAircraft.tail);
					if (isAdding)
					{
						UserProfile.currentUser.AddAircraft(serverAircraft);
						_currentAircraft = serverAircraft;
					}
					else
					{
						UserAircraft updatedUserAircraft = UserProfile.currentUser.GetUserAircraftByID(serverAircraft.id);
						updatedUserAircraft.CopyFrom(serverAircraft);
					}
				}
			   
				if (isAircraftScreen)
				{
					_aircraftController.CurrentAircraft = _currentAircraft;

					//This stuff is on the AircraftDetailScreen only;
					UserEntitySnapshot aircraftCurrentSnap = _currentAircraft.m_Snapshots.Find(x => x.actionType == UserEntitySnapshot.Type.DateInAircraft);
					uint facilityID = 0;
					if(aircraftCurrentSnap != null)
					{
						facilityID = aircraftCurrentSnap.FacilityID;
					}
					
					if (facilityID == 0)
					{
						_locationText.text = "Current Facility: None";
					}
					else
					{
						foreach (UserFacility aUserFacility in UserProfile.currentUser.userFacilities)
						{
							if (aUserFacility.id == facilityID)
							{
								// If TimeIn has no value, the comparison is false and the label
								// says "Current".
								if(DateTime.Now<aircraftCurrentSnap.TimeIn)
								{
									_locationText.text = "Future Facility: " + aUserFacility.nameA;
								}
								else
								{
									_locationText.text = "Current Facility: " + aUserFacility.nameA;
								}
								break;
							}
						}
					}
				}
				// Both pickers are closed only after a successful reply. The forecaster is then
				// reinitialised so it shows the saved data.
				_inDateTimePicker.gameObject.SetActive(false);
				_outDateTimePicker.gameObject.SetActive(false);
				if (isForecaster)
				{
					_forecasterController.Initialize();
				}
				break;
			// On a duplicate tail, a failed add clears inFleet and sets the facility to 0 from
			// today. The other edits Save made stay on the local object.
			case 2: // Aircraft tail exists
				InfoDialog.Create(AppConstants.infoPrefix + "Aircraft tail already exists.", "OK");
				if (isAdding)
				{
					_currentAircraft.inFleet = false;
					_currentAircraft.SetFacilityID(DateTime.Today,0);
				}
				break;
			default:
				request.ShowError();
				break;
		}
	}

	/// <summary>
	/// Only swaps the edited aircraft. The fields are not refilled, so call InitializePanel to show
	/// it.
	/// </summary>
	public void SetCurrentAircraft(UserAircraft aircraft)
	{
		_currentAircraft = aircraft;
	}

	/// <summary>
	/// SetIsOnWithoutNotify clears the customer-value toggles without firing their listeners. The
	/// storage toggles and chargeForBuffer are left as they were, and the rate resets to "0.00".
	/// </summary>
	public void ClearFields()
	{
		_tail.text = string.Empty;
		_owner.text = string.Empty;
		_purpose.text = string.Empty;
		_dateIn.text = string.Empty;
		_timeIn.text = string.Empty;
		_dateOut.text = string.Empty;
		_timeOut.text = string.Empty;
		_generalNotes.text = string.Empty;
		_customerType.value = 0;
		_dateIn.text = string.Empty;
		_timeIn.text = string.Empty;
		_dateOut.text = string.Empty;
		_timeOut.text = string.Empty;
		_rate.text = (0).ToString("F2");
		_fuel.SetIsOnWithoutNotify(false);
		_ground.SetIsOnWithoutNotify(false);
		_cabin.SetIsOnWithoutNotify(false);
		_food.SetIsOnWithoutNotify(false);
		_gpu.SetIsOnWithoutNotify(false);
		_mtc.SetIsOnWithoutNotify(false);
		_cleaning.SetIsOnWithoutNotify(false);
		_tbd.SetIsOnWithoutNotify(false);
		_lastStay.text = string.Empty;
		_lastDuration.text = string.Empty;
		_nextStay.text = string.Empty;
		_nextDuration.text = string.Empty;
		_pilotCrew.text = string.Empty;
		_primaryPOC.text = string.Empty;
		_emailPOC.text = string.Empty;
		_homeBase.text = string.Empty;
		_phonePOC.text = string.Empty;
		_assignedCSR.text = string.Empty;
		_valueNotes.text = string.Empty;
	}


}
