/*
 * Displays a facility's dimensions, door height, area and how well its space earns revenue on a
 * snapshot date, and lets notes, the lock flag and the projected rate be edited. Create builds the
 * prefab and calls Initialize, which fills the fixed fields once. Refresh recomputes area use,
 * revenues and efficiency, and runs every frame from Update as well as after date or lock changes.
 * Close writes notes, lock flag and rate into the facility and hands an update request to
 * RequestQueue before the base close.
 */
using System;

using Data.Json;
using Data.User;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UserInterface.Dialogs
{
    /// <summary>
    /// Right-clicking, or left-clicking with left Alt or left Control held, closes the dialog;
    /// closing saves first.
    /// </summary>
    public class FacilityEfficiencyDialog : Dialog, IPointerUpHandler, IPointerDownHandler
    {
        /// <summary>
        /// Receives the facility when the Open button is clicked.
        /// </summary>
        public delegate void OnSelectFacilityCallback(UserFacility facility);

        /////////////////////////////
        //       Events            //
        /////////////////////////////

        // Called when the facility select button is clicked
        public event OnSelectFacilityCallback onSelectFacilityCB;


        /////////////////////////////
        //       Variables         //
        /////////////////////////////

        [SerializeField] private GameObject m_LockedContainer = null;
        /// <summary>
        /// Mirrors the facility's isLocked flag and is written back on close.
        /// </summary>
        [SerializeField] private Toggle m_ToggleLocked = null;
        /// <summary>
        /// Disabled, and the locked container hidden, when this facility is the one already being
        /// viewed.
        /// </summary>
        [SerializeField] private Button m_btnOpen = null;
        [SerializeField] private InputField m_InputName = null;
        [SerializeField] private InputField m_InputOwner = null;
        [SerializeField] private InputField m_InputNotes = null;
        [SerializeField] private InputField m_InputProjectedRate = null;
        [SerializeField] private InputField m_InputActualRate = null;
        [SerializeField] private InputField m_InputAircraftRevenue = null;
        [SerializeField] private InputField m_InputObstacleRevenue = null;
        /// <summary>
        /// Filled in order from GetDimensions, with leftover fields cleared. GetDimensions must
        /// return no more values than this array holds.
        /// </summary>
        [SerializeField] private InputField[] m_InputDimensions = null;
        /// <summary>
        /// Shows the main door's height, or the first door's when none is marked main, or "N/A"
        /// when there are no doors.
        /// </summary>
        [SerializeField] private InputField m_InputDoorHeight = null;
        [SerializeField] private InputField m_InputTotalArea = null;
        [SerializeField] private InputField m_InputUsedArea = null;
        [SerializeField] private InputField m_InputAvailableArea = null;
        [SerializeField] private Image m_LockIcon = null;
        [SerializeField] private Sprite m_LockedSprite = null;
        [SerializeField] private Sprite m_UnlockedSprite = null;

        /// <summary>
        /// Edited in place on close.
        /// </summary>
        private UserFacility m_UserFacility = null;
        /// <summary>
        /// Only its rate is read, as the fallback when the projected rate field does not parse.
        /// </summary>
        private UserFacility m_OriginalFacility = null;
        /// <summary>
        /// The date used by every efficiency calculation; it can be changed through
        /// SetSnapshotDate.
        /// </summary>
        private DateTime m_SnapshotDate;


        /////////////////////////////
        //    Public Functions     //
        /////////////////////////////

        public void Initialize(UserFacility userFacility, bool isViewedFacility, DateTime snapshotDate)
        {
            m_UserFacility = userFacility;
            m_OriginalFacility = new UserFacility(userFacility);
            m_SnapshotDate = snapshotDate;

            m_InputName.text = userFacility.nameA + " " + userFacility.nameB;
            // The owner shown is the current user's, not a facility field, and it is not saved
            // back.
            m_InputOwner.text = UserProfile.currentUser.owner;
            m_InputNotes.text = userFacility.generalNotes;
            m_ToggleLocked.isOn = userFacility.isLocked;

            // The Open button and the locked container are both turned off when this facility is
            // the one already being viewed.
            m_btnOpen.interactable = !isViewedFacility;
            m_LockedContainer.SetActive(!isViewedFacility);


            string unitSymbol = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();

            // Display doors first, but only one entry
            UserFacility.Segment.Door[] doors = userFacility.GetDoors();
            if (doors.Length > 0)
            {
                // FindIndex returns -1 when no door is marked main, which the next check turns
                // into index 0.
                int mainDoorIndex = Array.FindIndex(doors, d => d.isMainDoor);
                if (mainDoorIndex < 0)
                {
                    mainDoorIndex = 0;
                }

                // Unlike the other measurements, the door height carries no unit symbol.
                m_InputDoorHeight.text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(doors[mainDoorIndex].height).ToString("N2");
            }
            else
            {
                m_InputDoorHeight.text = "N/A";
            }

            // Display area under dims
            m_InputTotalArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userFacility.GetArea()).ToString("N2") + " sq " + unitSymbol;

            // Display dimensions
            float[] dimensions = userFacility.GetDimensions();
            // Each dimension is converted to the preferred unit and given two decimals and the
            // unit symbol.
            for (int index = 0; index < dimensions.Length; index++)
            {
                m_InputDimensions[index].text = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimensions[index]).ToString("N2") + " " + unitSymbol;
            }

            // Clear rest of fields
            for (int index = dimensions.Length; index < m_InputDimensions.Length; index++)
            {
                // Clears dimension fields beyond the facility's count, so values from an earlier
                // display do not remain.
                m_InputDimensions[index].text = "";
            }

            // The projected rate is shown with two decimals; Close parses it back.
            m_InputProjectedRate.text = userFacility.rate.ToString("N2");

            // Refresh current efficiency
            Refresh();
        }

        /// <summary>
        /// Stores the new date and recalculates at once instead of waiting for the next frame.
        /// </summary>
        public void SetSnapshotDate(DateTime snapshotDate)
        {
            m_SnapshotDate = snapshotDate;
            Refresh();
        }

        /// <summary>
        /// Runs Refresh every frame, so figures and lock state follow changes to the facility or
        /// preferences without explicit notification.
        /// </summary>
        private void Update()
        {
            Refresh();
        }

        /// <summary>
        /// The figures are computed first and only then blanked if facilities are locked. Reversing
        /// the order would show the revenues under the lock.
        /// </summary>
        private void Refresh()
        {
            // Efficiency
            CalculateEfficiency(m_SnapshotDate);

            if (UserProfile.currentUser.userPrefs.facilitiesLocked)
            {
                m_InputProjectedRate.text = "";
                m_InputActualRate.text = "";
                m_InputAircraftRevenue.text = "";
                m_InputObstacleRevenue.text = "";
                m_LockIcon.sprite = m_LockedSprite;
            }
            else
            {
                m_LockIcon.sprite = m_UnlockedSprite;
            }

            // All four rate and revenue fields are read-only while facilities are locked.
            m_InputProjectedRate.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
            m_InputActualRate.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
            m_InputAircraftRevenue.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
            m_InputObstacleRevenue.interactable = !UserProfile.currentUser.userPrefs.facilitiesLocked;
        }

        // Calculates the summary of this facility
        private void CalculateEfficiency(DateTime snapshotDate)
        {
            // Total area
            float totalArea = m_UserFacility.GetArea();

            // Area used by aircraft
            float aircraftArea = m_UserFacility.GetAircraftArea(snapshotDate);

            // Area used by obstacles
            float obstacleArea = m_UserFacility.GetObstacleArea(snapshotDate);

            // Aircraft revenue
            decimal aircraftRevenue = m_UserFacility.GetAircraftRevenue(snapshotDate);

            // Obstacle revenue
            decimal obstacleRevenue = m_UserFacility.GetObstacleRevenue(snapshotDate);

            // Calculate area used
            float areaUsed = aircraftArea + obstacleArea;

            // Calculate efficiency
            decimal efficiency = (aircraftRevenue + obstacleRevenue) / (decimal)totalArea;

            // Display revenues
            string unitSymbol = UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
            // Efficiency is the combined aircraft and obstacle revenue per unit of total area, in
            // GetArea's unconverted units. For example, 12,000 over 4,000 gives "3.00".
            m_InputActualRate.text = efficiency.ToString("N2");
            m_InputAircraftRevenue.text = aircraftRevenue.ToString("N0");
            m_InputObstacleRevenue.text = obstacleRevenue.ToString("N0");

            // Area used/available
            m_InputUsedArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(areaUsed).ToString("N0") + " sq " + unitSymbol; ;
            // Available area is total minus the aircraft and obstacle area, subtracted before unit
            // conversion and shown as a whole number.
            m_InputAvailableArea.text = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(totalArea - areaUsed).ToString("N0") + " sq " + unitSymbol;
        }

        // Lock button was clicked
        public void OnClick_Lock()
        {
            // Locking needs no password and is saved at once. Unlocking asks for the password
            // through an InputDialog.
            if (!UserProfile.currentUser.userPrefs.facilitiesLocked)
            {
                UserProfile.currentUser.userPrefs.facilitiesLocked = true;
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
        /// non-matching password leaves facilities locked.
        /// </summary>
        private void OnPasswordReceived(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            if (UserProfile.currentUser.userPrefs.unlockPassword == password)
            {
                UserProfile.currentUser.userPrefs.facilitiesLocked = false;
                UserProfile.currentUser.userPrefs.SavePreferences();

                // Refresh
                Refresh();
            }
        }

        // Fires the select facility callback
        public void OnClick_Open()
        {
            // Fire off our callback
            if (onSelectFacilityCB != null)
            {
                // Passes the facility being edited. The dialog stays open.
                onSelectFacilityCB(m_UserFacility);
            }
        }

        // Closes the dialog box
        public override void Close()
        {
            // Save notes field
            m_UserFacility.generalNotes = m_InputNotes.text;
            // While facilities are locked, Refresh keeps the projected rate field blank, so the
            // parse below fails and the original rate is kept.
            m_UserFacility.isLocked = m_ToggleLocked.isOn;

            // Save rate projection
            if (!double.TryParse(m_InputProjectedRate.text, out m_UserFacility.rate))
            {
                // Invalid; rollback to original
                m_UserFacility.rate = m_OriginalFacility.rate;
            }

            // Save to database
            ModifyUserFacilityRequest request = new ModifyUserFacilityRequest(new UserFacility[] { m_UserFacility });
            // The facility goes out as a one-element array to updateFacility.php on the configured
            // web host, handed to RequestQueue before the dialog closes.
            RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateFacility.php", request));

            // Close dialog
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
        /// Loads the prefab from "Dialogs/EfficiencyDialog", parents it, resets its scale and local
        /// position, and initializes it before returning.
        /// </summary>
        public static FacilityEfficiencyDialog Create(UserFacility userFacility, bool isViewedFacility, DateTime snapshotDate, Transform parent = null)
        {
            // Instantiate our prefab
            GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Dialogs/EfficiencyDialog"));

            // Settings
            go.transform.SetParent(parent);
            // SetParent keeps world position by default, so scale and local position are reset to
            // sit at the parent's origin.
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            // Get component and init
            FacilityEfficiencyDialog compEfficiencyDialog = go.GetComponent<FacilityEfficiencyDialog>();
            compEfficiencyDialog.Initialize(userFacility, isViewedFacility, snapshotDate);
            return compEfficiencyDialog;
        }
    }
}
