/*
 * Edits one aircraft's tail, owner, notes, in and out dates and base rate through a form of text
 * fields. InitializePanel clears the form, fills it from the entity view and its date snapshots
 * for the current moment, and disables every field when the user lacks aircraft write access.
 * ClosePanel re-enables them. NewDateTimePicked writes a picker's choice into the date pair being
 * edited. Save copies the fields back onto the aircraft kept from InitializePanel and checks the
 * date text, then UpdateAircraft queues the change and reinitializes the forecaster view.
 */
using System;
using Data.Json;
using Data.User;
using Lorderen.DateTimePicker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Facility;

public class ForecasterDetailsPanel : MonoBehaviour
{
    [SerializeField] private TMP_InputField _tail;
    [SerializeField] private TMP_InputField _owner;
    [SerializeField] private TMP_InputField _customerType;
    [SerializeField] private TMP_InputField _purpose;
    [SerializeField] private TMP_InputField _dateIn;
    [SerializeField] private TMP_InputField _timeIn;
    [SerializeField] private TMP_InputField _dateOut;
    [SerializeField] private TMP_InputField _timeOut;
    [SerializeField] private TMP_InputField _generalNotes;
    [SerializeField] private TMP_InputField _baseRate;
    [SerializeField] private DateTimePicker _inDateTimePicker;
    [SerializeField] private DateTimePicker _outDateTimePicker;
    [SerializeField] private ForecasterHangarController _facilityController;
    [SerializeField] private ForecasterController _forecasterController;
    /// <summary>
    /// Set by InitializePanel and changed in place by Save. It is null when the entity is not a
    /// UserAircraft, because of the as cast.
    /// </summary>
    UserAircraft _currentAircraft;


    public void InitializePanel(EntityView currentAircraft)
    {
        _currentAircraft = currentAircraft.userEntity as UserAircraft;
        // Customer type, purpose and base rate are never refilled below, and the date fields are
        // filled only when a snapshot has a value, so clearing first keeps text from the previous
        // aircraft from remaining.
        ClearFields();
        _tail.text = currentAircraft.userEntity.tail;
        _owner.text = currentAircraft.userEntity.owner;
        var currentDateSnapshot = currentAircraft.userEntity.GetDateInSnapshotForDate(DateTime.Now);
        if (currentDateSnapshot != null)
        {
            if (currentDateSnapshot.TimeIn != null)
            {
                Debug.Log($"date in snapshot date: {currentDateSnapshot.TimeIn.Value}");
                // Dates are shown as month-day-year with dashes and times as four 24-hour digits,
                // so 2:05 PM shows as 1405. Save parses these same formats back.
                _dateIn.text = currentDateSnapshot.TimeIn.Value.ToString("MM-dd-yyyy");
                _timeIn.text = currentDateSnapshot.TimeIn.Value.ToString("HHmm");
            }
        }
        var dateOutSnapshot = currentAircraft.userEntity.GetDateOutSnapshotForDate(DateTime.Now);
        if (dateOutSnapshot == null) Debug.Log("DATE OUT SNAPSHOT IS NULL");
        if (dateOutSnapshot != null)
        {
            if (dateOutSnapshot.TimeOut != null)
            {
                _dateOut.text = dateOutSnapshot.TimeOut.Value.ToString("MM-dd-yyyy");
                _timeOut.text = dateOutSnapshot.TimeOut.Value.ToString("HHmm");
            }
        }
        _generalNotes.text = currentAircraft.userEntity.generalNotes;

        if (!UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft))
        {
            DisableInputFields();
        }
    }
    /// <summary>
    /// If the in picker is active, the value goes to the in fields; in every other case it goes to
    /// the out fields.
    /// </summary>
    public void NewDateTimePicked(DateTime newDate)
    {
        if (_inDateTimePicker.isActiveAndEnabled)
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
    void DisableInputFields()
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
        _baseRate.interactable = false;
    }

    void EnableInputFields()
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
        _baseRate.interactable = true;
    }

    /// <summary>
    /// InitializePanel only ever disables fields, so without this a read-only view would leave the
    /// form locked for the next aircraft.
    /// </summary>
    public void ClosePanel()
    {
        EnableInputFields();
    }

    public void OnClick_Save()
    {
        Save();
    }
    /// <summary>
    /// Writes to _currentAircraft, so InitializePanel must have run first. The log line also needs
    /// a selected entity on the facility controller.
    /// </summary>
    void Save()
    {
        Debug.Log("Saving aircraft " + _facilityController.SelectedEntityView.userEntity.tail);
        bool dateOutChanged = false;
        // Any out-date text counts as an intended change, so the check below rejects unparseable
        // text instead of ignoring it.
        if (_dateOut.text != string.Empty)
        {
            dateOutChanged = true;

        }
        // A blank tail or owner keeps the stored value. Notes, by contrast, are copied even when
        // empty.
        if (!string.IsNullOrEmpty(_tail.text))
        {
            _currentAircraft.tail = _tail.text;
        }
        if (!string.IsNullOrEmpty(_owner.text))
        {
            _currentAircraft.owner = _owner.text;
        }
        _currentAircraft.generalNotes = _generalNotes.text;
        // This runs before the format check, so the out date is cleared on the in-memory aircraft
        // even if the save stops there.
        if (string.IsNullOrEmpty(_dateOut.text))
        {
            _currentAircraft.SetDateOut(DateTime.Now, null);//To clear DateOut
        }
        var inDate = _currentAircraft.CreateDateTime(_dateIn.text, _timeIn.text);
        var outDate = _currentAircraft.CreateDateTime(_dateOut.text, _timeOut.text);
        if (inDate == null) Debug.Log("inDate has no value"); else Debug.Log(inDate.Value);

        // && binds tighter than ||. The save stops if the in date fails to parse, or if out text
        // was typed but fails to parse.
        if (!outDate.HasValue && dateOutChanged || !inDate.HasValue)
        {
            InfoDialog.Create("Dates and times must be in the format of MM-DD-YYYY and HHMM.", "OK");
            return;
        }
        if (inDate.HasValue && outDate.HasValue)
        {
            Debug.Log($"INDATE: {inDate.Value} OUTDATE: {outDate.Value}");
            // Equal times are rejected too. When they are, neither date is stored, but the other
            // edits are still sent.
            if (inDate < outDate)
            {
                _currentAircraft.SetDateIn(DateTime.Now, inDate.Value);
                _currentAircraft.SetDateOut(DateTime.Now, outDate.Value);
            }
            else
            {
                Debug.Log($"IN: {inDate.Value}  OUT: {outDate.Value}");
                InfoDialog.Create(AppConstants.infoPrefix + "Dates not changed.\n\nOut date must be later than In date.", "OK");
            }

        }
        else if (inDate.HasValue)
        {
            _currentAircraft.SetDateIn(DateTime.Now, inDate.Value);
        }

        else if (outDate.HasValue)
        {
            _currentAircraft.SetDateOut(DateTime.Now, outDate.Value);
        }

        // An empty or non-numeric base rate leaves the stored rate unchanged.
        if (decimal.TryParse(_baseRate.text, out decimal parsedResult))
        {
            _currentAircraft.rate = (double)parsedResult;
        }

        UpdateAircraft(_currentAircraft);
    }


    /// <summary>
    /// Wraps the aircraft in a one-element array and queues it for the update endpoint. It then
    /// reinitializes the forecaster controller straight after queuing.
    /// </summary>
    public void UpdateAircraft(UserAircraft userAircraft)
    {
        Debug.Log("Updating aircraft");
        var modifyUserAircraftRequest = new ModifyUserAircraftRequest(new UserAircraft[] { userAircraft });
        RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateAircraft.php", modifyUserAircraftRequest));
        _forecasterController.Initialize();
    }

    public void ClearFields()
    {
        _tail.text = string.Empty;
        _owner.text = string.Empty;
        _customerType.text = string.Empty;
        _purpose.text = string.Empty;
        _dateIn.text = string.Empty;
        _timeIn.text = string.Empty;
        _dateOut.text = string.Empty;
        _timeOut.text = string.Empty;
        _generalNotes.text = string.Empty;
        _baseRate.text = string.Empty;
    }
}
