/*
 * Shows one aircraft's details for a chosen snapshot date and lets the user edit them: tail,
 * owner, notes, in and out dates and times, the fleet flag, and a rate with the revenue it
 * projects. Create builds the prefab and calls Initialize, which fills the fields from the
 * aircraft, its snapshot on that date, and the facility it sits in then. Change handlers go
 * through SaveLocally, which writes the fields into the passed-in UserAircraft. They also go
 * through Refresh, which recomputes revenues on copies and sets editability from write access and
 * the inventory lock. Close saves once more, then restores tail, owner or rate from a copy taken
 * at Initialize when their fields are empty or unparsable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Lorderen.DateTimePicker;
using System;
using Data.Json;
using Data.User;

namespace UserInterface.Dialogs
{
    /// <summary>
    /// Right-clicking the dialog closes it, and so does left-clicking while holding left Alt or
    /// left Control; closing saves first.
    /// </summary>
    public class AircraftDetailsDialog : Dialog, IPointerUpHandler, IPointerDownHandler
    {
        /////////////////////////////
        //       Variables         //
        /////////////////////////////

        [SerializeField] private InputField m_InputTail = null;
        [SerializeField] private InputField m_InputName = null;
        [SerializeField] private InputField m_InputOwner = null;
        [SerializeField] private InputField m_InputNotes = null;

        /// <summary>
        /// Dates are shown as MM-dd-yy and times as four-digit HHmm text, so 14:05 reads "1405";
        /// SaveLocally turns each date and time pair back into a value through
        /// UserAircraft.CreateDateTime.
        /// </summary>
        [SerializeField] private InputField m_InputInDate = null;
        [SerializeField] private InputField m_InputInTime = null;

        [SerializeField] private InputField m_InputOutDate = null;
        [SerializeField] private InputField m_InputOutTime = null;

        /// <summary>
        /// The two rate fields hold the aircraft's own rate and the current facility's rate. The
        /// two revenue fields show what the aircraft earns at each rate, as whole numbers.
        /// </summary>
        [SerializeField] private InputField m_InputAircraftRate = null;
        [SerializeField] private InputField m_InputFacilityRate = null;
        [SerializeField] private InputField m_InputAircraftRevenue = null;
        [SerializeField] private InputField m_InputFacilityRevenue = null;
        [SerializeField] private Toggle m_ToggleChargeForBuffer = null;

        /// <summary>
        /// Display-only values, converted from the model's feet into the user's preferred unit.
        /// </summary>
        [SerializeField] private InputField m_InputWingspan = null;
        [SerializeField] private InputField m_InputBodyLength = null;
        [SerializeField] private InputField m_InputTailHeight = null;
        [SerializeField] private InputField m_InputArea = null;
        [SerializeField] private Toggle m_ToggleFleet = null;

        /// <summary>
        /// The lock icon swaps between these two sprites to reflect the user's inventoryLocked
        /// preference.
        /// </summary>
        [SerializeField] private Button m_BtnLock = null;
        [SerializeField] private Image m_LockIcon = null;
        [SerializeField] private Sprite m_LockedSprite = null;
        [SerializeField] private Sprite m_UnlockedSprite = null;

        /// <summary>
        /// NewDateTimePicked checks which picker is active to decide whether the in fields or the
        /// out fields receive the picked value.
        /// </summary>
        [SerializeField] private DateTimePicker m_InDateTimePicker = null;
        [SerializeField] private DateTimePicker m_OutDateTimePicker = null;

        /// <summary>
        /// The aircraft being edited. SaveLocally writes into this object directly.
        /// </summary>
        private UserAircraft m_UserAircraft = null;
        /// <summary>
        /// Built at Initialize and read only by Close, to put back tail, owner and rate when their
        /// fields end up empty or invalid.
        /// </summary>
        private UserAircraft m_OriginalAircraft = null;
        /// <summary>
        /// The date handed to SetDateIn and SetDateOut when saving.
        /// </summary>
        private DateTime m_SnapshotDate;
        /// <summary>
        /// Taken from the snapshot at Initialize and not changed afterwards. Both the facility rate
        /// field and the facility revenue come from this facility.
        /// </summary>
        private uint m_CurrentFacilityID = 0;
        /// <summary>
        /// A re-entrancy guard. While it is set, the change handlers return at once, so text
        /// written during a refresh does not trigger another save and refresh.
        /// </summary>
        private bool m_IgnoreValueChange = false;


        /////////////////////////////
        //    Public Functions     //
        /////////////////////////////

        public void Initialize(UserAircraft userAircraft, DateTime snapshotDate)
        {
            // This snapshot supplies the facility ID and the date used to look up the in and out
            // snapshots below.
            UserEntitySnapshot snapshot = userAircraft.GetSnapshot(snapshotDate);

            m_UserAircraft = userAircraft;
            // Kept as the pre-edit reference for Close.
            m_OriginalAircraft = new UserAircraft(userAircraft);
            m_SnapshotDate = snapshotDate;
            m_CurrentFacilityID = snapshot.FacilityID;

            string unitSymbol = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();

            // Each dimension is shown with two decimals plus the unit symbol; a wingspan of 35.5
            // becomes "35.50" followed by the symbol.
            m_InputWingspan.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(userAircraft.aircraftModel.wingspan).ToString("N2") + " " + unitSymbol;
            m_InputBodyLength.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(userAircraft.aircraftModel.bodyLength).ToString("N2") + " " + unitSymbol;
            m_InputTailHeight.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(userAircraft.aircraftModel.tailHeight).ToString("N2") + " " + unitSymbol;
            // Area goes through the square-unit converter and gets "sq " before the symbol.
            m_InputArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userAircraft.GetArea()).ToString("N2") + " sq " + unitSymbol;

            m_InputTail.text = userAircraft.tail;
            // The name is the make name and the model name joined by one space.
            m_InputName.text = userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName;
            m_InputOwner.text = userAircraft.owner;
            m_InputNotes.text = userAircraft.generalNotes;

            // The in and out snapshots are looked up for the snapshot's own date, not for
            // snapshotDate directly.
            UserEntitySnapshot dateInSnapshot = m_UserAircraft.GetDateInSnapshotForDate(snapshot.date);
            UserEntitySnapshot dateOutSnapshot = m_UserAircraft.GetDateOutSnapshotForDate(snapshot.date);

            m_InputInDate.text = dateInSnapshot.date.ToString("MM-dd-yy");
            // When no TimeIn is stored, the time shows as "0000".
            m_InputInTime.text = dateInSnapshot.TimeIn != null ? ((DateTime)dateInSnapshot.TimeIn).ToString("HHmm") : "0000";

            // With no out snapshot, both out fields are left blank. SaveLocally reads an empty out
            // date as clearing the out date.
            if (dateOutSnapshot != null)
            {
                m_InputOutDate.text = dateOutSnapshot.date.ToString("MM-dd-yy");
                m_InputOutTime.text = dateOutSnapshot.TimeOut != null ? ((DateTime)dateOutSnapshot.TimeOut).ToString("HHmm") : "0000";
            }
            else
            {
                m_InputOutDate.text = "";
                m_InputOutTime.text = "";
            }

            m_ToggleFleet.isOn = userAircraft.inFleet;

            // The facility rate comes from the facility found by the ID captured above and uses
            // the same two-decimal format as the aircraft rate.
            UserFacility currFacility = UserProfile.currentUser.GetUserFacilityByID(m_CurrentFacilityID);
            m_InputFacilityRate.text = currFacility.rate.ToString("N2");
            m_InputAircraftRate.text = userAircraft.rate.ToString("N2");
        }

        /// <summary>
        /// The in picker being active and enabled selects the in fields. Otherwise the out fields
        /// receive the value, even if neither picker is open. Only the text changes here; the
        /// aircraft is updated when SaveLocally next runs.
        /// </summary>
        public void NewDateTimePicked(DateTime newDate)
        {
            // Determine if we're in "in time" or "out time"
            if (m_InDateTimePicker.isActiveAndEnabled)
            {
                m_InputInDate.text = newDate.ToString("MM-dd-yy");
                m_InputInTime.text = newDate.ToString("HHmm");
            }
            else
            {
                m_InputOutDate.text = newDate.ToString("MM-dd-yy");
                m_InputOutTime.text = newDate.ToString("HHmm");
            }
        }

        public void OnValueChanged_Rate()
        {
            if (m_IgnoreValueChange)
            {
                return;
            }

            // The guard is raised before Refresh because Refresh rewrites the revenue fields.
            // Their change events would otherwise call back into these handlers. It is cleared
            // only after saving.
            m_IgnoreValueChange = true;

            // Recalculate rate based on changed info
            Refresh();

            // Save locally
            SaveLocally();

            m_IgnoreValueChange = false;
        }

        /// <summary>
        /// Converts a typed revenue back into a rate, treating revenue as proportional to rate. If
        /// a copy earns 500 at rate 1 and the user types 1,250, the rate field becomes 2.50.
        /// </summary>
        public void OnValueChanged_Actual()
        {
            if (m_IgnoreValueChange)
            {
                return;
            }

            m_IgnoreValueChange = true;

            // Get input value for actual revenue
            decimal actualRevenue = 0;

            // Unparsable text falls back to the aircraft's current revenue, which yields its
            // current effective rate. The default parse accepts thousands separators, so the N0
            // text written by Refresh parses back.
            if (!decimal.TryParse(m_InputAircraftRevenue.text, out actualRevenue))
            {
                // Error during parse; roll back
                actualRevenue = m_UserAircraft.GetRevenue();
            }

            // Set the rate that gives the actual revenue
            UserAircraft tempAircraft = new UserAircraft(m_UserAircraft);
            // The rate is set to 1 on a copy, so the edited aircraft's rate is untouched until
            // SaveLocally reads the new rate field.
            tempAircraft.rate = 1;
            // This writes the rate field with two decimals. Refresh then reparses it in
            // CalculateAircraftRevenue, and SaveLocally commits it.
            m_InputAircraftRate.text = (actualRevenue / tempAircraft.GetRevenue()).ToString("N2");

            // Recalculate rate based on changed info
            Refresh();

            // Save locally
            SaveLocally();

            m_IgnoreValueChange = false;
        }

        // Saves and updates the other aircraft fields with the user input
        public void SaveAndRefresh()
        {
            // Saving runs before refreshing, so revenues are computed from the just-saved tail,
            // dates and rate.
            if (m_IgnoreValueChange)
            {
                return;
            }

            // Save locally
            SaveLocally();

            // Refresh
            Refresh();

            // Show updated actual value
            m_InputAircraftRevenue.SetTextWithoutNotify(m_UserAircraft.GetRevenue().ToString("N0"));
        }

        // Refreshes the display
        private void Refresh()
        {
            // While inventory is locked, both revenue fields are blanked instead of recalculated.
            if (UserProfile.currentUser.userPrefs.inventoryLocked)
            {
                m_InputFacilityRevenue.text = "";
                m_InputAircraftRevenue.text = "";
            }
            else
            {
                // Calculate the aircraft revenue
                CalculateAircraftRevenue();

                // Calculate the facility revenue
                CalculateFacilityRevenue();
            }

            // Editability is recomputed on every refresh from the user's aircraft write
            // permission.
            bool canEdit = UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft);
            SetEditable(canEdit);
        }

        // Disables or enables the input fields
        private void SetEditable(bool canEdit)
        {
            // Passing true includes inactive children, so every InputField under the dialog
            // follows canEdit, including the display-only dimension fields.
            InputField[] inputFields = GetComponentsInChildren<InputField>(true);

            for (int index = 0; index < inputFields.Length; index++)
            {
                inputFields[index].interactable = canEdit;
            }

            m_ToggleChargeForBuffer.interactable = canEdit;
            m_ToggleFleet.interactable = canEdit;
            m_BtnLock.interactable = canEdit;

            // Only when editing is allowed are the revenue fields further disabled under the
            // inventory lock and the icon updated. Without write access, the icon keeps whatever
            // sprite it had.
            if (canEdit)
            {
                m_InputFacilityRevenue.interactable = !UserProfile.currentUser.userPrefs.inventoryLocked;
                m_InputAircraftRevenue.interactable = !UserProfile.currentUser.userPrefs.inventoryLocked;
                m_LockIcon.sprite = (UserProfile.currentUser.userPrefs.inventoryLocked ? m_LockedSprite : m_UnlockedSprite);
            }
        }

        // Calculates the revenue for this aircraft
        private void CalculateAircraftRevenue()
        {
            // An unparsable rate field falls back to the stored rate. The revenue is computed on a
            // copy, so the typed rate is not committed here.
            decimal projectedRate = 0;
            // Calculate the projected revenue based on the inputted rate
            if (!decimal.TryParse(m_InputAircraftRate.text, out projectedRate))
            {
                projectedRate = (decimal)m_UserAircraft.rate;
            }

            UserAircraft tempAircraft = new UserAircraft(m_UserAircraft);

            tempAircraft.rate = (double)projectedRate;
            // N0 rounds the revenue to a whole number with group separators.
            m_InputAircraftRevenue.text = tempAircraft.GetRevenue().ToString("N0");
        }

        // Calculates the revenue for this aircraft at the facility rate
        private void CalculateFacilityRevenue()
        {
            // This is the same facility looked up at Initialize. The result is this aircraft's
            // revenue if it were charged the facility's rate.
            UserFacility currFacility = UserProfile.currentUser.GetUserFacilityByID(m_CurrentFacilityID);

            // Calculate the projected revenue of the facility based on the inputted rate
            UserAircraft tempAircraft = new UserAircraft(m_UserAircraft);
            tempAircraft.rate = currFacility.rate;
            m_InputFacilityRevenue.text = tempAircraft.GetRevenue().ToString("N0");
        }

        // Lock button was clicked
        public void OnClick_Lock()
        {
            // Locking needs no password and is saved to preferences immediately. Unlocking goes
            // through a password prompt.
            if (!UserProfile.currentUser.userPrefs.inventoryLocked)
            {
                // Lock settings
                UserProfile.currentUser.userPrefs.inventoryLocked = true;
                UserProfile.currentUser.userPrefs.SavePreferences();

                // Refresh
                Refresh();
            }
            else
            {
                // Need to unlock; require password
                InputDialog.Create("Password Required", "Password", "Submit", "Cancel", OnPasswordReceived);
            }
        }

        /// <summary>
        /// InputDialog passes null on cancel, so null or empty input returns without change. A
        /// wrong password also leaves the lock on, with no message.
        /// </summary>
        private void OnPasswordReceived(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            if (UserProfile.currentUser.userPrefs.unlockPassword == password)
            {
                UserProfile.currentUser.userPrefs.inventoryLocked = false;
                UserProfile.currentUser.userPrefs.SavePreferences();

                // Refresh
                Refresh();
            }
        }

        // Saves the input fields to the aircraft
        private void SaveLocally()
        {
            // Save Tail and Owner to UserAircraft
            if (!string.IsNullOrEmpty(m_InputTail.text))
            {
                // An empty tail or owner is not written, so clearing the field keeps the last
                // non-empty value.
                m_UserAircraft.tail = m_InputTail.text;
            }

            if (!string.IsNullOrEmpty(m_InputOwner.text))
            {
                m_UserAircraft.owner = m_InputOwner.text;
            }

            // Save notes field to userAircraft
            m_UserAircraft.generalNotes = m_InputNotes.text;

            // Save fleet toggle to userAircraft
            m_UserAircraft.inFleet = m_ToggleFleet.isOn;

            // Save dates to UserAircraft
            if (string.IsNullOrEmpty(m_InputOutDate.text))
            {
                // Delete our Out date if we're clearing the timeblock
                m_UserAircraft.SetDateOut(m_SnapshotDate, null);
            }

            // Get our In and Out DateTimes
            DateTime? returnedInDate = m_UserAircraft.CreateDateTime(m_InputInDate.text, m_InputInTime.text);
            // A null result from CreateDateTime leaves that side's stored date as it was.
            DateTime? returnedOutDate = m_UserAircraft.CreateDateTime(m_InputOutDate.text, m_InputOutTime.text);

            Debug.Log(returnedInDate);

            // Validate our In and Out dates
            if (returnedInDate != null && returnedOutDate != null)
            {
                // When both sides are present, they are saved only if in is strictly earlier than
                // out. Equal or reversed values keep both stored dates and show an info dialog.
                if (returnedInDate < returnedOutDate)
                {
                    // Valid; save to UserAircraft
                    m_UserAircraft.SetDateIn(m_SnapshotDate, returnedInDate, false);
                    m_UserAircraft.SetDateOut(m_SnapshotDate, returnedOutDate);
                }
                else
                {
                    // Invalid; keep the existing dates
                    Debug.Log("IN: " + returnedInDate.Value + "  OUT: " + returnedOutDate.Value);

                    InfoDialog.Create(AppConstants.infoPrefix + "Dates not changed.\n\nOut date must be later than In date.");
                }
            }
            else if (returnedInDate != null)
            {
                // When only one side is valid, it is saved alone, without comparing it to the
                // stored date on the other side.
                m_UserAircraft.SetDateIn(m_SnapshotDate, returnedInDate, false);
            }
            else if (returnedOutDate != null)
            {
                m_UserAircraft.SetDateOut(m_SnapshotDate, returnedOutDate);
            }

            // Update rate
            decimal projectedRate;
            // The rate is committed only when the field parses; Close restores the original
            // otherwise.
            if (decimal.TryParse(m_InputAircraftRate.text, out projectedRate))
            {
                m_UserAircraft.rate = (double)projectedRate;
            }
        }

        // Closes the dialog box
        public override void Close()
        {
            // Save fields (tail, owner, dates, rate)
            SaveLocally();

            // Restore originals if the field apppears empty
            if (string.IsNullOrEmpty(m_InputTail.text))
            {
                // This runs after SaveLocally, which skipped empty fields. An empty tail or owner
                // therefore reverts to the value from Initialize, dropping earlier edits to that
                // field.
                m_UserAircraft.tail = m_OriginalAircraft.tail;
            }

            if (string.IsNullOrEmpty(m_InputOwner.text))
            {
                m_UserAircraft.owner = m_OriginalAircraft.owner;
            }

            // Restore rate if there's invalid input
            decimal projectedRate;
            // An unparsable rate field at close restores the rate captured at Initialize.
            if (!decimal.TryParse(m_InputAircraftRate.text, out projectedRate))
            {
                m_UserAircraft.rate = m_OriginalAircraft.rate;
            }

            // The base Close fires onCloseDialogCB, refreshes the Timeline object if one exists,
            // and destroys this dialog.
            base.Close();
        }


        /////////////////////////////
        //       IPointer          //
        /////////////////////////////

        // On pointer up
        public void OnPointerUp(PointerEventData evData)
        {
        }



        // On pointer down
        public void OnPointerDown(PointerEventData evData)
        {
            // Right button, or left button with left Alt or left Control held.
            if (evData.button == PointerEventData.InputButton.Right || (evData.button == PointerEventData.InputButton.Left && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftControl))))
            {
                Close();
            }
        }

        /// <summary>
        /// Loads the prefab from Resources, parents it, and initializes it before returning, so the
        /// caller receives a filled dialog.
        /// </summary>
        public static AircraftDetailsDialog Create(UserAircraft userAircraft, DateTime snapshotDate, Transform parent = null)
        {
            // Instantiate our prefab
            GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Dialogs/AircraftDetailsDialog"));

            // Settings
            go.transform.SetParent(parent);
            // SetParent keeps the world position by default. Resetting scale and local position
            // afterwards places the dialog at the parent's origin at unit scale.
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            // Get component and init
            AircraftDetailsDialog compAircraftDetailsDialog = go.GetComponent<AircraftDetailsDialog>();
            compAircraftDetailsDialog.Initialize(userAircraft, snapshotDate);
            return compAircraftDetailsDialog;
        }
    }
}
