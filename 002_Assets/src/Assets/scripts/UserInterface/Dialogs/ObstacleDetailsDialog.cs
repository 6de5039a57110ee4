/*
 * Shows and edits one obstacle's names, notes, flags, rates and revenue, writing changes straight
 * into the UserObstacle it is given and queuing a server update when it closes. Create loads the
 * prefab and calls Initialize, which fills the inputs while the m_IgnoreValueChange guard is set.
 * Edits then arrive through OnValueChanged_Rate, OnValueChanged_Actual or SaveAndRefresh, which
 * copy inputs into the obstacle with SaveLocally and redraw rate and revenue fields with Refresh.
 * The inventory lock lives in the current user's preferences, so locking or unlocking here
 * persists beyond this dialog and hides revenue until a matching password is entered.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Data.Json;

namespace UserInterface.Dialogs
{
    public class ObstacleDetailsDialog : Dialog, IPointerUpHandler, IPointerDownHandler
    {
        [SerializeField] private Toggle m_ToggleLocked = null;
        [SerializeField] private Button m_btnOpen = null;
        [SerializeField] private Image m_LockIcon = null;
        [SerializeField] private Sprite m_LockedSprite = null;
        [SerializeField] private Sprite m_UnlockedSprite = null;
        [SerializeField] private InputField m_InputTail = null;
        [SerializeField] private InputField m_InputDescription = null;
        [SerializeField] private InputField m_InputOwner = null;
        [SerializeField] private InputField m_InputNotes = null;
        [SerializeField] private InputField m_InputObstacleRate = null;
        [SerializeField] private InputField m_InputFacilityRate = null;
        [SerializeField] private InputField m_InputObstacleRevenue = null;
        [SerializeField] private InputField m_InputFacilityRevenue = null;
        [SerializeField] private Toggle m_ToggleIncludeInRevenue = null;
        [SerializeField] private Toggle m_ToggleIncludeInEfficiency = null;
        [SerializeField] private InputField[] m_InputDimensions = null;
        [SerializeField] private InputField m_InputArea = null;

        /// <summary>
        /// The caller's own instance, edited in place; every save writes into it rather than into a
        /// copy.
        /// </summary>
        private UserObstacle m_UserObstacle = null;
        /// <summary>
        /// Snapshot copy made in Initialize; Close restores tail, description, owner and rate from
        /// it when their inputs are blank or unreadable.
        /// </summary>
        private UserObstacle m_OriginalObstacle = null;
        private uint m_CurrentFacilityID = 0;
        /// <summary>
        /// Reentry guard: while true, handlers bound to input change events return at once, so text
        /// written by code does not trigger another save and refresh.
        /// </summary>
        private bool m_IgnoreValueChange = false;

        public delegate void OnSelectFacilityCallback(UserFacility facility);
        public event OnSelectFacilityCallback onSelectFacilityCB;

        /// <summary>
        /// Must run before any handler, since they all dereference m_UserObstacle; the dimension
        /// loop also requires m_InputDimensions to have at least as many fields as the obstacle has
        /// dimensions.
        /// </summary>
        public void Initialize(UserObstacle userObstacle, uint currentFacilityID)
        {
            m_IgnoreValueChange = true;

            m_UserObstacle = userObstacle;
            m_OriginalObstacle = new UserObstacle(userObstacle, true);

            string unitSymbol = Data.User.UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();

            m_CurrentFacilityID = currentFacilityID;

            float[] dimensions = userObstacle.Dimensions;
            for (int d = 0; d < dimensions.Length; d++)
            {
                var preferredDimension = Data.User.UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(dimensions[d]);
                m_InputDimensions[d].text = $"{preferredDimension:N2} {unitSymbol}";
            }
            // Input fields beyond the obstacle's dimension count are blanked.
            for (int d = dimensions.Length; d < m_InputDimensions.Length; d++)
            {
                m_InputDimensions[d].text = "";
            }

            var preferredArea = Data.User.UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(userObstacle.GetArea());
            m_InputArea.text = $"{preferredArea:N2} sq {unitSymbol}";

            m_InputTail.text = userObstacle.tail;
            m_InputDescription.text = userObstacle.description;
            m_InputOwner.text = userObstacle.owner;
            m_InputNotes.text = userObstacle.generalNotes;

            m_ToggleLocked.isOn = m_UserObstacle.isLocked;

            // Open is enabled only when some facility's combined name equals the obstacle tail.
            m_btnOpen.interactable = GetAssociatedFacility() != null;

            // Looked up by ID, independently of the name-matched facility used by Open.
            UserFacility assocFacility = Data.User.UserProfile.currentUser.GetUserFacilityByID(currentFacilityID);

            m_InputFacilityRate.text = assocFacility.rate.ToString("N2");

            m_ToggleIncludeInRevenue.isOn = userObstacle.includeInRevenue;
            m_ToggleIncludeInEfficiency.isOn = userObstacle.includeInEfficiency;
            m_IgnoreValueChange = false;

            m_InputObstacleRate.text = userObstacle.rate.ToString("N2");

        }

        /// <summary>
        /// Returns the first facility whose nameA followed by nameB equals the tail, e.g. tail
        /// "AB12" matches nameA "AB" with nameB "12"; null when none match.
        /// </summary>
        private UserFacility GetAssociatedFacility()
        {
            var userFacilities = Data.User.UserProfile.currentUser.userFacilities.ToArray();
            for(int i = 0; i < userFacilities.Length; i++)
            {
                var userFacility = userFacilities[i];
                if(m_UserObstacle.tail == (userFacility.nameA + userFacility.nameB))
                {
                    return userFacility;
                }
            }
            return null;
        }

        public void OnValueChanged_Rate()
        {
            if (m_IgnoreValueChange == true)
                return;
            m_IgnoreValueChange = true;
            Refresh();
            SaveLocally();
            m_IgnoreValueChange = false;
        }
        /// <summary>
        /// Derives the rate from typed revenue: rate = revenue / area, e.g. 500 over 200 square
        /// feet gives 2.50. Unparsable revenue falls back to the current rate times area, which
        /// leaves the rate as it was.
        /// </summary>
        public void OnValueChanged_Actual()
        {
            if (m_IgnoreValueChange == true)
                return;

            m_IgnoreValueChange = true;

            float area = m_UserObstacle.GetArea();

            decimal Revenue;
            if (!decimal.TryParse(m_InputObstacleRevenue.text, out Revenue))
            {   Revenue = (decimal) (m_UserObstacle.rate * area);   }

            // With zero area the rate text stays unchanged rather than dividing by zero.
            if (area != 0)
                m_InputObstacleRate.text = (Revenue / (decimal)area).ToString("N2");

            Refresh();
            SaveLocally();

            m_IgnoreValueChange = false;
        }

        /// <summary>
        /// Saves before refreshing so Refresh and GetRevenue see the new values; the final write
        /// skips notification so OnValueChanged_Actual does not fire.
        /// </summary>
        public void SaveAndRefresh()
        {
            if (m_IgnoreValueChange == true)
                return;

            SaveLocally();
            Refresh();
            m_InputObstacleRevenue.SetTextWithoutNotify(m_UserObstacle.GetRevenue().ToString("N0"));
        }
        /// <summary>
        /// With revenue included, a rate field that is not interactable means it was just
        /// re-enabled, so both rates are refilled from stored values before enabling. With revenue
        /// excluded, all four rate and revenue fields are cleared and disabled.
        /// </summary>
        private void Refresh()
        {
            if (m_ToggleIncludeInRevenue.isOn == true)
            {
                if (m_InputObstacleRate.interactable == false)
                {
                    m_InputObstacleRate.SetTextWithoutNotify(m_UserObstacle.rate.ToString("N2"));
                    m_InputFacilityRate.SetTextWithoutNotify(Data.User.UserProfile.currentUser.GetUserFacilityByID(m_CurrentFacilityID).rate.ToString("N2"));
                }
                m_InputObstacleRate.interactable = true;
                m_InputFacilityRate.interactable = true;

                // Revenue figures are only computed and editable while the inventory is unlocked.
                if (Data.User.UserProfile.currentUser.userPrefs.inventoryLocked == false)
                {
                    CalculateObstacleRevenue();
                    CalculateFacilityRevenue();
                }
                else
                {
                    m_InputFacilityRevenue.text = "";
                    m_InputObstacleRevenue.text = "";
                }

                m_InputFacilityRevenue.interactable = !Data.User.UserProfile.currentUser.userPrefs.inventoryLocked;
                m_InputObstacleRevenue.interactable = !Data.User.UserProfile.currentUser.userPrefs.inventoryLocked;
            }
            else
            {
                m_InputObstacleRate.text = "";
                m_InputFacilityRate.text = "";
                m_InputFacilityRevenue.text = "";
                m_InputObstacleRevenue.text = "";
                m_InputObstacleRate.interactable = false;
                m_InputFacilityRate.interactable = false;
                m_InputFacilityRevenue.interactable = false;
                m_InputObstacleRevenue.interactable = false;
            }

            m_LockIcon.sprite = Data.User.UserProfile.currentUser.userPrefs.inventoryLocked ? m_LockedSprite : m_UnlockedSprite;
        }

        /// <summary>
        /// Works on a copy so the previewed rate does not alter the edited obstacle; falls back to
        /// the stored rate when the text is not a number, and N0 rounds to whole units.
        /// </summary>
        private void CalculateObstacleRevenue()
        {
            decimal obstacleRate;
            if (decimal.TryParse(m_InputObstacleRate.text, out obstacleRate) == false)
            {   obstacleRate = (decimal)m_UserObstacle.rate; }

            UserObstacle obstacleInfo = new UserObstacle(m_UserObstacle, true);
            obstacleInfo.rate = (double)obstacleRate;
            m_InputObstacleRevenue.text = obstacleInfo.GetRevenue().ToString("N0");
        }

        /// <summary>
        /// Same preview, but priced at the facility's rate.
        /// </summary>
        private void CalculateFacilityRevenue()
        {
            UserFacility facilityInfo = Data.User.UserProfile.currentUser.GetUserFacilityByID(m_CurrentFacilityID);

            UserObstacle obstacleInfo = new UserObstacle(m_UserObstacle, true);
            obstacleInfo.rate = facilityInfo.rate;
            m_InputFacilityRevenue.text = obstacleInfo.GetRevenue().ToString("N0");
        }

        /// <summary>
        /// Locking needs no password; unlocking opens an input dialog whose answer goes to
        /// OnPasswordReceived.
        /// </summary>
        public void OnClick_Lock()
        {
            if (Data.User.UserProfile.currentUser.userPrefs.inventoryLocked == false)
            {
                Data.User.UserProfile.currentUser.userPrefs.inventoryLocked = true;
                Data.User.UserProfile.currentUser.userPrefs.SavePreferences();
                Refresh();
            }
            else
            {
                InputDialog.Create("Password Required", "Password", "Submit", "Cancel", OnPasswordReceived);
            }
        }

        private void OnPasswordReceived(string password)
        {
            // An empty or non-matching password leaves the lock on.
            if (string.IsNullOrEmpty(password) == true)
                return;

            if (Data.User.UserProfile.currentUser.userPrefs.unlockPassword == password)
            {
                Data.User.UserProfile.currentUser.userPrefs.inventoryLocked = false;
                Data.User.UserProfile.currentUser.userPrefs.SavePreferences();
                Refresh();
            }
        }

        public void OnClick_Open()
        {
            var associatedFacility = GetAssociatedFacility();
            // Subscribers receive null when no facility matches the tail.
            onSelectFacilityCB?.Invoke(associatedFacility);
        }

        /// <summary>
        /// Blank tail, description and owner are not written, while notes may be cleared; the rate
        /// is written only when its text parses, so a cleared rate field leaves it unchanged.
        /// </summary>
        private void SaveLocally()
        {
            if (string.IsNullOrEmpty(m_InputTail.text) == false)
                m_UserObstacle.tail = m_InputTail.text;
            if (string.IsNullOrEmpty(m_InputDescription.text) == false)
                m_UserObstacle.description = m_InputDescription.text;
            if (string.IsNullOrEmpty(m_InputOwner.text) == false)
                m_UserObstacle.owner = m_InputOwner.text;
            m_UserObstacle.generalNotes = m_InputNotes.text;
            m_UserObstacle.isLocked = m_ToggleLocked.isOn;
            m_UserObstacle.includeInRevenue = m_ToggleIncludeInRevenue.isOn;
            m_UserObstacle.includeInEfficiency = m_ToggleIncludeInEfficiency.isOn;

            decimal rate;
            if (decimal.TryParse(m_InputObstacleRate.text, out rate) == true)
            {
                m_UserObstacle.rate = (double)rate;
            }
        }

        /// <summary>
        /// Saves first, then repairs blank names and an unreadable rate from the snapshot, so the
        /// request always carries those values.
        /// </summary>
        public override void Close()
        {
            SaveLocally();

            //	Make sure we did not set anything for the name to an empty string.
            if (string.IsNullOrEmpty(m_InputTail.text) == true)
                m_UserObstacle.tail = m_OriginalObstacle.tail;
            if (string.IsNullOrEmpty(m_InputDescription.text) == true)
                m_UserObstacle.description = m_OriginalObstacle.description;
            if (string.IsNullOrEmpty(m_InputOwner.text) == true)
                m_UserObstacle.owner = m_OriginalObstacle.owner;

            //	If the rate cannot be read just reset it to what it was before we opened it.
            decimal rate;
            if (decimal.TryParse(m_InputObstacleRate.text, out rate) == false)
            {
                m_UserObstacle.rate = m_OriginalObstacle.rate;
            }

            // Sends only this obstacle, as a one-element array.
            ModifyUserObstacleRequest request = new ModifyUserObstacleRequest(new UserObstacle[] { m_UserObstacle });
            RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updateObstacle.php", request));

            base.Close();
        }

        #region IPointerDownHandler, IPointerUpHandler
        public void OnPointerUp(PointerEventData evData)
        {
        }

        public void OnPointerDown(PointerEventData evData)
        {
            // Right-click, or left-click while either Control key is held, closes the dialog,
            // which also saves and queues the update.
            if (evData.button == PointerEventData.InputButton.Right || (evData.button == PointerEventData.InputButton.Left && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))))
            {
                Close();
            }
        }
        #endregion

        /// <summary>
        /// Loads the prefab, parents it and resets scale and position under the parent before
        /// initializing it.
        /// </summary>
        public static ObstacleDetailsDialog Create(UserObstacle userObstacle, uint currentFacilityID, Transform parent = null)
        {
            GameObject gameObject = Instantiate(Resources.Load<GameObject>("Dialogs/ObstacleDetailsDialog"));
            gameObject.transform.SetParent(parent);
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;

            ObstacleDetailsDialog dialog = gameObject.GetComponent<ObstacleDetailsDialog>();
            dialog.Initialize(userObstacle, currentFacilityID);
            return dialog;
        }
    }	//	END Class ObstacleDetailsDialog

}	//	END Namespace UserInterface.Dialogs
