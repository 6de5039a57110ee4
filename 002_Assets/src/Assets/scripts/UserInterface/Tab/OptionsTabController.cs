/*
 * Runs the Options tab, where the user views and edits their preferences and then saves them.
 * Awake hides the tab from users without access, shows or hides each options panel based on
 * permissions and build settings, and packs the visible panels into rows. OnOpen locks the tab
 * while the preferences are fetched. When the fetch completes, the preferences are copied into a
 * working copy (m_ModifiedPrefs) and the controls are filled from it. OnClose writes the controls
 * back into that copy and saves only if it differs from the stored preferences. Lengths are stored
 * in feet but shown in the user's unit, and lowering the session timeout asks for confirmation.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Crosstales.FB;
using Data;
using Data.Json;
using Data.User;
using Data.Config;
using UserInterface.Dialogs;
using UserInterface.Facility;
using UserInterface.Help;
using TMPro;

namespace UserInterface.Tab
{
public class OptionsTabController : TabController {
	/// <summary>
	/// Each value is a session-timeout slider position. Count is used as the slider's maximum, so
	/// position 13 can be selected, and like Maximum it reads as 0 minutes and "Maximum".
	/// </summary>
	private enum TimeoutOption {
		Minute1,
		Minute2,
		Minute5,
		Minute10,
		Minute15,
		Minute30,
		Hour1,
		Hour2,
		Hour4,
		Hour8,
		Hour12,
		Hour24,
		Maximum,
		Count,
	}

	//	Serializable classes
	[Serializable]
	private sealed class OptionsElement {
		[SerializeField]  private int m_MaxSiblingCount;
		[SerializeField]  private RectTransform m_ElementView;

		public int maxSiblingCount => m_MaxSiblingCount;
		public RectTransform elementView => m_ElementView;
	}

	[Header("Status Element")]
	[SerializeField]  private GameObject m_StatusElementContainer;
	[SerializeField]  private Image[] m_StatusCategories;

	[Header("Collision Element")]
	[SerializeField]  private GameObject m_CollisionElementContainer;
	[SerializeField]  private InputField m_InputCollisionBuffer;
	[SerializeField]  private Slider m_SliderMaxDistance;
	[SerializeField]  private Text m_txtMaxDistance;

	[Header("Facility Element")]
	[SerializeField]  private GameObject m_FacilityElementContainer;
	[SerializeField]  private Toggle m_ToggleSnapshotBackgroundGray;
	[SerializeField]  private Toggle m_ToggleSnapshotBackgroundWhite;
    [SerializeField] private Toggle m_ToggleDisplayObstacleLabelsOn;
    [SerializeField] private Toggle m_ToggleDisplayObstacleLabelsOff;

	[Header("Grid Element")]
	[SerializeField]  private GameObject m_GridElementContainer;
	[SerializeField]  private InputField m_InputMajorGrid;
	[SerializeField]  private InputField m_InputMinorGrid;
	[SerializeField]  private InputField m_InputRampGrid;
	[Header("Reports Element")]
	[SerializeField]  private GameObject m_ReportsPathContainer;
	[SerializeField]  private Text m_txtReportsPath;

    [Header("Measurement Element")]
    [SerializeField] private GameObject m_MeasurementElementContainer;
    [SerializeField] private Toggle m_ToggleMeasurementMetric;
    [SerializeField] private Toggle m_ToggleMeasurementImperial;

    [Header("Sound Element")]
	[SerializeField]  private GameObject m_SoundElementContainer;
	[SerializeField]  private Slider m_SliderSound;
	[SerializeField]  private Toggle m_ToggleCollisionSoundOn;
	[SerializeField]  private Toggle m_ToggleCollisionSoundOff;

	[Header("Session Element")]
	[SerializeField]  private GameObject m_SessionElementContainer;
	[SerializeField]  private Slider m_SliderTimeOut;
	[SerializeField]  private Text m_txtTimeOut;

	[Header("Help Element")]
	[SerializeField]  private GameObject m_HelpElementContainer;
	[SerializeField]  private Toggle m_ToggleDisplayTooltipsOn;
	[SerializeField]  private Toggle m_ToggleDisplayTooltipsOff;
	[SerializeField]  private Toggle m_ToggleDisplayWatermarkOn;
	[SerializeField]  private Toggle m_ToggleDisplayWatermarkOff;

	[Header("Password Element")]
	[SerializeField]  private InputField m_InputMainPasswordCurrent;
	[SerializeField]  private InputField m_InputMainPasswordNew1;
	[SerializeField]  private InputField m_InputMainPasswordNew2;
	[SerializeField]  private Button m_btnMainSubmit;
	[SerializeField]  private InputField m_InputLockPasswordCurrent;
	[SerializeField]  private InputField m_InputLockPasswordNew1;
	[SerializeField]  private InputField m_InputLockPasswordNew2;
	[SerializeField]  private Button m_btnLockSubmit;

    [Header("Custom Label Element")]
    [SerializeField] private TMP_Dropdown m_CustomLabelOptions1;
    [SerializeField] private TMP_Dropdown m_CustomLabelOptions2;
    [SerializeField] private TMP_Dropdown m_CustomLabelOptions3;
    [SerializeField] private TMP_Dropdown m_CustomLabelOptions4;
    [SerializeField] private TMP_Dropdown m_LabelSizeOptions;

    [Header("Top Bar Buttons")]
	[SerializeField]  private HelpButton m_btnHelp;

	[Header("Element Containers")]
	[SerializeField]  private OptionsElement[] m_Elements;
	[SerializeField]  private OptionsRow[] m_Rows;

	/// <summary>
	/// Slider bounds in feet, taken from the scene before any unit conversion, so that each
	/// re-initialisation converts from these values and not from bounds that were already
	/// converted.
	/// </summary>
	private float m_SliderMaxDistanceMin;
	private float m_SliderMaxDistanceMax;
	/// <summary>
	/// Non-null while the reduce-timeout dialog is open, which stops another prompt from being
	/// created each frame.
	/// </summary>
	private ConfirmDialog m_SessionTimeOutConfirmDialog = null;
	/// <summary>
	/// Last accepted timeout in minutes (0 means never). Used to detect a reduction and to move the
	/// slider back when the user declines.
	/// </summary>
	private ushort m_ConfirmedSessionTimeOut;
	/// <summary>
	/// Working copy that the controls edit. It is copied into the stored preferences only when it
	/// differs from them on close.
	/// </summary>
	private UserPrefs m_ModifiedPrefs;

	/// <summary>
	/// Maps an enum name to its enum value. A dropdown index maps to the value at the same position
	/// in Values.ToList().
	/// </summary>
	private Dictionary<string, int> CustomizedLabelOptions = new Dictionary<string, int>();
	private Dictionary<string, int> LabelSizeOptions = new Dictionary<string, int>();


	protected override void Awake() {
		base.Awake();

		// Users without Options access never see the tab. The rest of Awake still runs on the
		// deactivated object.
		if (!UserProfile.currentUser.HasTabAccess(TabPermission.Options)) {
			gameObject.SetActive(false);
		}

		//  Clear reports path text
		m_txtReportsPath.text = "";

		//	Cache min-max values
		m_SliderMaxDistanceMin = m_SliderMaxDistance.minValue;
		m_SliderMaxDistanceMax = m_SliderMaxDistance.maxValue;

		//	Set max value of time out slider
		m_SliderTimeOut.maxValue = (float)TimeoutOption.Count;
		// Placeholder taken from the slider's scene value. It is replaced by the stored preference
		// once the fetch completes.
		m_ConfirmedSessionTimeOut = GetTimeoutMinutesFromFloatOption(m_SliderTimeOut.value);

		//	Check element availability (and if so, set them to active)
		RefreshElementAvailability();

		//	Reposition visible containers
		RepositionElements();
	}

	/// <summary>
	/// Session and Help panels are always shown. Facilities access controls both the facility and
	/// grid panels.
	/// </summary>
	private void RefreshElementAvailability() {
        //  Status element
        m_StatusElementContainer.SetActive(BuildConfig.current.statusCategoriesEnabled);

        //  Collision element
        m_CollisionElementContainer.SetActive(UserProfile.currentUser.HasPermission(UserPermission.CAD));

		//	Facility element
        m_FacilityElementContainer.SetActive(UserProfile.currentUser.HasTabAccess(TabPermission.Facilities));

		//	Grid element
        m_GridElementContainer.SetActive(UserProfile.currentUser.HasTabAccess(TabPermission.Facilities));

		//	Report element
        m_ReportsPathContainer.SetActive(UserProfile.currentUser.HasTabAccess(TabPermission.Reports));

		//	Measurement element
        m_MeasurementElementContainer.SetActive(BuildConfig.current.measurementToggleEnabled);

        //	Sound element
        m_SoundElementContainer.SetActive(BuildConfig.current.soundEnabled);

        //	Session element
        m_SessionElementContainer.SetActive(true);

		//	Help element
        m_HelpElementContainer.SetActive(true);
	}

	/// <summary>
	/// Fills rows greedily in m_Elements order. A new row starts when a panel already in the row
	/// has reached its sibling limit (count == maxSiblingCount+1), or when the incoming panel
	/// allows fewer siblings than the row already holds. Example: A and B with limit 1, then C with
	/// limit 0. A and B share row 0. C closes that row because A's limit is hit (1+1 == 2), so C
	/// goes alone in row 1, and rowCount becomes 2.
	/// </summary>
	private void RepositionElements() {
		int rowCount = 0;
		List<OptionsElement> nextRowElements = new List<OptionsElement>(2);

		for (int i = 0; i < m_Elements.Length; ++i) {
			if (m_Elements[i].elementView.gameObject.activeSelf) {
				if (rowCount >= m_Rows.Length) {
					throw new Exception("Cannot assign elements. Not enough rows.");
				}

				//	HACK: Option Elements with more siblings currently need to be set first,
				//	in other cases, we might want to cache the max count and give each row
				//	a chance to populate before finalizing the total count.
				if (nextRowElements.Any((e) => e.maxSiblingCount+1 == nextRowElements.Count) ||
					nextRowElements.Count > m_Elements[i].maxSiblingCount) {
					m_Rows[rowCount].SetElements(nextRowElements.Select(e => e.elementView).ToArray());
					nextRowElements.Clear();
					++rowCount;
				}

				nextRowElements.Add(m_Elements[i]);
			}
		}

		//	Set remaining elements to next row
		if (nextRowElements.Count > 0) {
			m_Rows[rowCount].SetElements(nextRowElements.Select(e => e.elementView).ToArray());
			nextRowElements.Clear();
			++rowCount;
		}

		//	Reposition rows
		for (int i = 0; i < m_Rows.Length; ++i) {
			// Rows that received no panels are hidden.
			m_Rows[i].gameObject.SetActive(i < rowCount);
		}
	}

	protected override void OnOpen() {
		base.OnOpen();

		//	Disable tab until response from fetch
		GetComponentInParent<CanvasGroup>().interactable = false;
		UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Preferences);
	}

	private void OnFetchProfileComplete() {
		//	Enable tab once we have a response
		GetComponentInParent<CanvasGroup>().interactable = true;

		// Edits go into a copy, so the stored preferences stay unchanged until OnClose decides to
		// save.
		m_ModifiedPrefs = new UserPrefs(UserProfile.currentUser.userPrefs);

		InitializeOptions();
	}

	/// <summary>
	/// Fills every control from m_ModifiedPrefs. It runs again when the measurement unit changes,
	/// which also clears the password fields and reloads any control whose edit has not yet been
	/// written to the working copy.
	/// </summary>
	private void InitializeOptions() {
		var prefs = m_ModifiedPrefs;

		//	Status
		for (int i = 0; i < m_StatusCategories.Length; ++i) {
			// Default captions are "Status 0", "Status 1", and so on. A slot keeps its default
			// caption and colour if prefs have no entry for it or the entry's name is empty.
			m_StatusCategories[i].GetComponentInChildren<Text>().text = "Status " + i;
		}
		for (int i = 0; i < m_StatusCategories.Length && i < prefs.statusCategories.Count; ++i) {
			if (!string.IsNullOrEmpty(prefs.statusCategories[i].statusName)) {
				// Text colour is chosen to contrast with the background colour.
				m_StatusCategories[i].GetComponentInChildren<Text>().color = AppConstants.GetTextColorForBackground(prefs.statusCategories[i].backgroundColor);
				m_StatusCategories[i].GetComponentInChildren<Text>().text = prefs.statusCategories[i].statusName;
				m_StatusCategories[i].color = prefs.statusCategories[i].backgroundColor;
			}
		}

		//	Initialize collision
		m_InputCollisionBuffer.text = prefs.ConvertFeetToPreferredUnit(prefs.collisionBuffer).ToString();
		// Bounds are converted from the cached feet values. The value is set afterwards, because a
		// Unity Slider clamps its value to the current bounds.
		m_SliderMaxDistance.minValue = prefs.ConvertFeetToPreferredUnit(m_SliderMaxDistanceMin);
		m_SliderMaxDistance.maxValue = prefs.ConvertFeetToPreferredUnit(m_SliderMaxDistanceMax);
		m_SliderMaxDistance.value = prefs.ConvertFeetToPreferredUnit(prefs.collisionMaxDistance);

		//	Initialize display options
		m_ToggleSnapshotBackgroundGray.isOn = prefs.useGrayBackground;
		m_ToggleSnapshotBackgroundWhite.isOn = !prefs.useGrayBackground;
		m_ToggleDisplayObstacleLabelsOn.isOn = prefs.displayObstacleLabels;
		m_ToggleDisplayObstacleLabelsOff.isOn = !prefs.displayObstacleLabels;

		//	Initialize grid
		m_InputMajorGrid.text = prefs.ConvertFeetToPreferredUnit(prefs.majorGrid).ToString();
		m_InputMinorGrid.text = prefs.ConvertFeetToPreferredUnit(prefs.minorGrid).ToString();
		m_InputRampGrid.text = prefs.ConvertFeetToPreferredUnit(prefs.rampGrid).ToString();

		//	Initialize reports path
        m_txtReportsPath.text = UserProfile.currentUser.reportBasePath;

        //	Initialize Measurement
        m_ToggleMeasurementMetric.isOn = prefs.useMetric;
        m_ToggleMeasurementImperial.isOn = !prefs.useMetric;

		//	Initialize sound
		m_SliderSound.value = prefs.soundLevel;
		m_ToggleCollisionSoundOn.isOn = prefs.collisionSoundEnabled;
		m_ToggleCollisionSoundOff.isOn = !prefs.collisionSoundEnabled;

		//	Initialize Time out
		m_SliderTimeOut.value = (int)GetTimeoutOption(prefs.sessionTimeOutInMinutes);
		m_txtTimeOut.text = GetTimeoutStringFromFloatOption(m_SliderTimeOut.value);
		m_ConfirmedSessionTimeOut = prefs.sessionTimeOutInMinutes;

		//	Initialize help
		m_ToggleDisplayTooltipsOn.isOn = prefs.displayTooltips;
		m_ToggleDisplayTooltipsOff.isOn = !prefs.displayTooltips;
		m_ToggleDisplayWatermarkOn.isOn = prefs.displayFacilityWatermark;
		m_ToggleDisplayWatermarkOff.isOn = !prefs.displayFacilityWatermark;

		//	Initialize password
		m_InputMainPasswordCurrent.text = "";
		m_InputMainPasswordNew1.text = "";
		m_InputMainPasswordNew2.text = "";
		m_InputLockPasswordCurrent.text = "";
		m_InputLockPasswordNew1.text = "";
		m_InputLockPasswordNew2.text = "";
		m_btnMainSubmit.interactable = false;
		m_btnLockSubmit.interactable = false;



        //	Initialize custom dropdowns
        int LabelDataLength = Enum.GetValues(typeof(AircraftView.LabelData)).Length;
        int LabelStyleSizeLength = Enum.GetValues(typeof(AircraftView.LabelSize)).Length;
        CustomizedLabelOptions.Clear();
        for (int i = 0; i <= LabelDataLength - 1; i++)
        {
            if (AircraftView.RetrieveLabelString(i, null) != "NOT_IMPLEMENTED")
                CustomizedLabelOptions.Add(((AircraftView.LabelData)i).ToString(), i);

        }
        // LabelSizeOptions is not cleared on re-initialisation, so ContainsKey stops the same
        // names from being added twice.
        for (int i = 0; i <= LabelStyleSizeLength - 1; i++)
        {
            if (!LabelSizeOptions.ContainsKey(((AircraftView.LabelSize)i).ToString()))
                LabelSizeOptions.Add(((AircraftView.LabelSize)i).ToString(), i);
        }



        m_CustomLabelOptions1.ClearOptions();
        m_CustomLabelOptions2.ClearOptions();
        m_CustomLabelOptions3.ClearOptions();
        m_LabelSizeOptions.ClearOptions();
        List<TMP_Dropdown.OptionData> optionList = new List<TMP_Dropdown.OptionData>();
        List<TMP_Dropdown.OptionData> optionListStyles = new List<TMP_Dropdown.OptionData>();
        foreach(KeyValuePair<string,int> entry in CustomizedLabelOptions)
        {
            TMP_Dropdown.OptionData labelOption = new TMP_Dropdown.OptionData();
            labelOption.text = entry.Key;
            optionList.Add(labelOption);
        }
        foreach (KeyValuePair<string, int> entry in LabelSizeOptions)
        {
            TMP_Dropdown.OptionData labelOption = new TMP_Dropdown.OptionData();
            labelOption.text = entry.Key;
            optionListStyles.Add(labelOption);
        }
        // All three tagline dropdowns share the same option list instance.
        m_CustomLabelOptions1.options = optionList;
        m_CustomLabelOptions2.options = optionList;
        m_CustomLabelOptions3.options = optionList;
        m_LabelSizeOptions.options = optionListStyles;


        // Selects the position of the stored value in Values. SetValueWithoutNotify avoids firing
        // change handlers. IndexOf returns -1 for an absent value, and the catch falls back to
        // positions 0, 1, 2 if setting the value throws.
        try
        {
            m_CustomLabelOptions1.SetValueWithoutNotify((CustomizedLabelOptions.Values).ToList<int>().IndexOf(m_ModifiedPrefs.labelTagline1));
        }
        catch (Exception)
        {
            m_CustomLabelOptions1.value = 0;
        }
        try
        {
            m_CustomLabelOptions2.SetValueWithoutNotify((CustomizedLabelOptions.Values).ToList<int>().IndexOf(m_ModifiedPrefs.labelTagline2));
        }
        catch (Exception)
        {
            m_CustomLabelOptions2.value = 1;
        }
        try
        {
            m_CustomLabelOptions3.SetValueWithoutNotify((CustomizedLabelOptions.Values).ToList<int>().IndexOf(m_ModifiedPrefs.labelTagline3));
        }
        catch (Exception)
        {
            m_CustomLabelOptions3.value = 2;
        }
        try
        {
            m_LabelSizeOptions.SetValueWithoutNotify(LabelSizeOptions.Values.ToList<int>().IndexOf(prefs.labelTagSize));
        }
        catch (Exception)
        {
            m_LabelSizeOptions.value = 2;
        }
    }

	/// <summary>
	/// index must be a valid m_StatusCategories slot. The picker result updates only the swatch;
	/// SaveToUserPrefs reads it back into preferences on close.
	/// </summary>
	public void OnClick_Status(int index) {
		string inStatus = m_StatusCategories[index].GetComponentInChildren<Text>().text;
		Color inColor = m_StatusCategories[index].GetComponent<Image>().color;
		StatusPickerDialog.Create(inStatus, inColor, (outStatus, outColor) => {
				m_StatusCategories[index].GetComponentInChildren<Text>().color = AppConstants.GetTextColorForBackground(outColor);
				m_StatusCategories[index].GetComponentInChildren<Text>().text = outStatus;
				m_StatusCategories[index].color = outColor;
		});
	}

	/// <summary>
	/// Order matters: the controls are written into the working copy first, then compared, and only
	/// when they differ is the copy saved and the audio volume applied.
	/// </summary>
	protected override void OnClose() {
		base.OnClose();
		m_btnHelp.CloseHelp();

        Debug.Log(m_ModifiedPrefs.labelTagSize);

        SaveToUserPrefs(m_ModifiedPrefs);

        Debug.Log(m_ModifiedPrefs.labelTagSize);
        if (m_ModifiedPrefs.DataEquals(UserProfile.currentUser.userPrefs))
			return;

		Debug.Log("Changes found, copying modified user class for upload");
		UserProfile.currentUser.userPrefs.CopyFrom(m_ModifiedPrefs);

        Debug.Log(UserProfile.currentUser.userPrefs.labelTagSize);
        AudioManager.volume = m_ModifiedPrefs.soundLevel;
		UserProfile.currentUser.userPrefs.SavePreferences();
        Debug.Log(UserProfile.currentUser.userPrefs.labelTagSize);
    }

	/// <summary>
	/// Reads every control into userPrefs. Text that fails to parse leaves the previous value in
	/// place. Lengths convert back to feet. The status loop indexes statusCategories by the UI slot
	/// count, so prefs need at least that many entries.
	/// </summary>
	private void SaveToUserPrefs(UserPrefs userPrefs) {
		for (int i = 0; i < m_StatusCategories.Length; ++i) {
			userPrefs.statusCategories[i].statusName = m_StatusCategories[i].GetComponentInChildren<Text>().text;
			userPrefs.statusCategories[i].backgroundColor = m_StatusCategories[i].color;
		}

		//	Save collision
		float result;
		if (float.TryParse(m_InputCollisionBuffer.text, out result)) {
			userPrefs.collisionBuffer = userPrefs.ConvertPreferredUnitToFeet(result);
		}
		userPrefs.collisionMaxDistance = userPrefs.ConvertPreferredUnitToFeet(m_SliderMaxDistance.value);

		//	Save display settings
		userPrefs.useGrayBackground = m_ToggleSnapshotBackgroundGray.isOn;
        userPrefs.displayObstacleLabels = m_ToggleDisplayObstacleLabelsOn.isOn;

        //  Save Measurements
        userPrefs.useMetric = m_ToggleMeasurementMetric.isOn;

        //	Save grids
        if (float.TryParse(m_InputMajorGrid.text, out result)) {
			userPrefs.majorGrid = userPrefs.ConvertPreferredUnitToFeet(result);
		}
		if (float.TryParse(m_InputMinorGrid.text, out result)) {
			userPrefs.minorGrid = userPrefs.ConvertPreferredUnitToFeet(result);
		}
		if (float.TryParse(m_InputRampGrid.text, out result)) {
			userPrefs.rampGrid = userPrefs.ConvertPreferredUnitToFeet(result);
		}

		//	Save sound
		userPrefs.soundLevel = m_SliderSound.value;
		userPrefs.collisionSoundEnabled = m_ToggleCollisionSoundOn.isOn;

		//	Save session time out
		userPrefs.sessionTimeOutInMinutes = GetTimeoutMinutesFromFloatOption(m_SliderTimeOut.value);

		//	Save help
		userPrefs.displayTooltips = m_ToggleDisplayTooltipsOn.isOn;
		userPrefs.displayFacilityWatermark = m_ToggleDisplayWatermarkOn.isOn;

        //  Save Custom Labels
        userPrefs.labelTagline1 = (CustomizedLabelOptions.Values).ToList<int>()[m_CustomLabelOptions1.value];
        userPrefs.labelTagline2 = (CustomizedLabelOptions.Values).ToList<int>()[m_CustomLabelOptions2.value];
        userPrefs.labelTagline3 = (CustomizedLabelOptions.Values).ToList<int>()[m_CustomLabelOptions3.value];
        userPrefs.labelTagSize = (LabelSizeOptions.Values).ToList<int>()[m_LabelSizeOptions.value];

		Debug.Log(String.Format("sizes: {0}", userPrefs.labelTagSize));
    }

	protected override void Update() {
		base.Update();

		UpdateSessionTimeOutConfirmation();
	}

	/// <summary>
	/// Polled every frame and acts on any left mouse release, not only releases on the slider. A
	/// move to 0 (never) is accepted. A value at or above a non-zero confirmed value is accepted.
	/// Anything else, including going from never to a finite time, opens a prompt. Example:
	/// confirmed 60, slider set to 15, user answers No → the slider returns to index 6.
	/// </summary>
	private void UpdateSessionTimeOutConfirmation() {
        if (m_SessionTimeOutConfirmDialog != null)
            return;

		if (!Input.GetMouseButtonUp(0))
			return;

		ushort sliderValue = GetTimeoutMinutesFromFloatOption(m_SliderTimeOut.value);

		//	No need to confirm a change to never time out
		if (sliderValue == 0) {
			m_ConfirmedSessionTimeOut = 0;
			return;
		}

		//	No need to confirm an increase
		if (sliderValue >= m_ConfirmedSessionTimeOut && m_ConfirmedSessionTimeOut != 0) {
			m_ConfirmedSessionTimeOut = sliderValue;
			return;
		}

		//	Anything else is a reduction and requires user confirmation
        m_SessionTimeOutConfirmDialog = ConfirmDialog.Create("Scheduled reports will not run while logged out. Are you sure you want to reduce the time out?", "Yes", "No", (didConfirm) => {
            m_SessionTimeOutConfirmDialog = null;

            if (didConfirm) {
				m_ConfirmedSessionTimeOut = sliderValue;
				return;
			}

			// Declining moves the slider back to the option for the last accepted minutes.
			m_SliderTimeOut.value = (int)GetTimeoutOption(m_ConfirmedSessionTimeOut);
		});
    }

    /// <summary>
    /// An empty result, such as a cancelled dialog, changes nothing. The base path is set on the
    /// profile straight away rather than through the working copy.
    /// </summary>
    public void OnClick_BrowseReportsPath() {
		var currentPath = UserProfile.currentUser.reportBasePath;
		string path = FileBrowser.Instance.OpenSingleFolder("Output Directory", currentPath);
		if (string.IsNullOrEmpty(path))
			return;

		// Trailing separators are trimmed so that DirectoryInfo.Name is the last folder. If that
		// folder is named after the owner, its parent becomes the base. Example:
		// "D:\Reports\<owner>\" becomes "D:\Reports".
		path = path.TrimEnd(new char[] {
			Path.DirectorySeparatorChar,
			Path.AltDirectorySeparatorChar});

		currentPath = path;
		DirectoryInfo info = new DirectoryInfo(currentPath);
		if (info.Name == UserProfile.currentUser.owner) {
			currentPath = info.Parent.FullName;
		}

		UserProfile.currentUser.SetReportBasePath(currentPath);
		m_txtReportsPath.text = UserProfile.currentUser.reportBasePath;
	}

    /// <summary>
    /// The unit is written into the working copy before the reload, so every length is redisplayed
    /// in the new unit.
    /// </summary>
    public void OnValueChanged_MeasurementType()
    {
        m_ModifiedPrefs.useMetric = m_ToggleMeasurementMetric.isOn;
        InitializeOptions();
    }

    public void OnValueChanged_CollisionMaxDistance() {
		// "N0" shows the value with no decimal places.
		m_txtMaxDistance.text = m_SliderMaxDistance.value.ToString("N0");
	}

	public void OnValueChanged_SessionTimeOut() {
		m_txtTimeOut.text = GetTimeoutStringFromFloatOption(m_SliderTimeOut.value);
	}

	/// <summary>
	/// The main password's current value is checked by the server. The lock password's current
	/// value is checked here against the stored preferences, not the working copy.
	/// </summary>
	public void OnValueChanged_PasswordField() {
		var userPrefs = UserProfile.currentUser.userPrefs;

		//	Edit main password
		m_btnMainSubmit.interactable =	m_InputMainPasswordCurrent.text.Length > 0 &&
										m_InputMainPasswordNew1.text.Length > 0 &&
										m_InputMainPasswordNew1.text == m_InputMainPasswordNew2.text;

		//	Edit lock password
		m_btnLockSubmit.interactable =	m_InputLockPasswordCurrent.text == userPrefs.unlockPassword &&
										m_InputLockPasswordNew1.text.Length > 0 &&
										m_InputLockPasswordNew1.text == m_InputLockPasswordNew2.text;
	}

	/// <summary>
	/// All main-password inputs and the whole tab are locked until OnPasswordChangeResponse
	/// finishes.
	/// </summary>
	public void OnClick_SubmitMainPassword() {
		m_btnMainSubmit.interactable = false;
		m_InputMainPasswordCurrent.interactable = false;
		m_InputMainPasswordNew1.interactable = false;
		m_InputMainPasswordNew2.interactable = false;
		GetComponentInParent<CanvasGroup>().interactable = false;

		var passwordRequest = new ChangePasswordRequest(m_InputMainPasswordCurrent.text, m_InputMainPasswordNew1.text);
		var request = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updatePassword.php", passwordRequest);
		StartCoroutine(OnPasswordChangeResponse(request));
	}

	/// <summary>
	/// Queued requests are flushed and awaited before the change is sent. The inputs are re-enabled
	/// and cleared whatever the outcome. A request error logs the user out. err_numb 1 means
	/// success and 2 means a wrong current password; any other value shows the request's error.
	/// </summary>
	private IEnumerator OnPasswordChangeResponse(TeldelixWebRequest<JsonResponse> request) {
		//	Wait for pending requests before changing the password
		RequestQueue.Flush();
		yield return new WaitUntil(() => RequestQueue.IsEmpty());

		yield return request.SendWebRequest();

		GetComponentInParent<CanvasGroup>().interactable = true;
		m_InputMainPasswordCurrent.interactable = true;
		m_InputMainPasswordNew1.interactable = true;
		m_InputMainPasswordNew2.interactable = true;
		m_InputMainPasswordCurrent.text = "";
		m_InputMainPasswordNew1.text = "";
		m_InputMainPasswordNew2.text = "";

		if (request.isError) {
			request.LogOut();
			yield break;
		}

		//	Process result
		switch (request.response.error.err_numb) {
			case 1:
            InfoDialog.Create(AppConstants.infoPrefix + "Password changed!", "OK", null);
				break;
			case 2:
            InfoDialog.Create(AppConstants.infoPrefix + "Incorrect password.", "OK", null);
				break;
			default:
				request.ShowError();
				break;
		}
	}

	public void OnClick_SubmitLockPassword() {
		m_btnLockSubmit.interactable = false;
		// Stored only in the working copy and saved with the other preferences on close. Until
		// then, the previous lock password still counts as the current one.
		m_ModifiedPrefs.unlockPassword = m_InputLockPasswordNew1.text;

		m_InputLockPasswordCurrent.text = "";
		m_InputLockPasswordNew1.text = "";
		m_InputLockPasswordNew2.text = "";
	}

	/// <summary>
	/// Returns the smallest option of at least minutes. For example, 3 gives Minute5. Both 0 and
	/// anything over 1440 give Maximum.
	/// </summary>
	private TimeoutOption GetTimeoutOption(ushort minutes) {
		if (minutes == 0)	{ return TimeoutOption.Maximum; }
		if (minutes <= 1)	{ return TimeoutOption.Minute1; }
		if (minutes <= 2)	{ return TimeoutOption.Minute2; }
		if (minutes <= 5)	{ return TimeoutOption.Minute5; }
		if (minutes <= 10)	{ return TimeoutOption.Minute10; }
		if (minutes <= 15)	{ return TimeoutOption.Minute15; }
		if (minutes <= 30)	{ return TimeoutOption.Minute30; }
		if (minutes <= 60)	{ return TimeoutOption.Hour1; }
		if (minutes <= 120)	{ return TimeoutOption.Hour2; }
		if (minutes <= 240)	{ return TimeoutOption.Hour4; }
		if (minutes <= 480)	{ return TimeoutOption.Hour8; }
		if (minutes <= 720)	{ return TimeoutOption.Hour12; }
		if (minutes <= 1440){ return TimeoutOption.Hour24; }
		return TimeoutOption.Maximum;
	}

	private ushort GetTimeoutMinutesFromFloatOption(float timeoutOptionAsFloat) {
		// The slider holds a float, so it is rounded to the nearest option index.
		TimeoutOption option = (TimeoutOption)Mathf.RoundToInt(timeoutOptionAsFloat);
		return GetTimeoutMinutes(option);
	}

	private ushort GetTimeoutMinutes(TimeoutOption timeoutOption) {
		switch (timeoutOption) {
		case TimeoutOption.Minute1: 	return 1;
		case TimeoutOption.Minute2: 	return 2;
		case TimeoutOption.Minute5: 	return 5;
		case TimeoutOption.Minute10:	return 10;
		case TimeoutOption.Minute15:	return 15;
		case TimeoutOption.Minute30:	return 30;
		case TimeoutOption.Hour1:		return 60;
		case TimeoutOption.Hour2:		return 120;
		case TimeoutOption.Hour4:		return 240;
		case TimeoutOption.Hour8:		return 480;
		case TimeoutOption.Hour12:		return 720;
		case TimeoutOption.Hour24:		return 1440;
		// Maximum, Count and any other value give 0, which the confirmation logic treats as never
		// timing out.
		default: return 0; //Maximum
		};
	}

	private string GetTimeoutStringFromFloatOption(float timeoutOptionAsFloat) {
		TimeoutOption option = (TimeoutOption)Mathf.RoundToInt(timeoutOptionAsFloat);
		return GetTimeoutString(option);
	}

	private string GetTimeoutString(TimeoutOption timeoutOption) {
		switch (timeoutOption) {
		case TimeoutOption.Minute1: 	return "1 Minute";
		case TimeoutOption.Minute2: 	return "2 Minutes";
		case TimeoutOption.Minute5: 	return "5 Minutes";
		case TimeoutOption.Minute10:	return "10 Minutes";
		case TimeoutOption.Minute15:	return "15 Minutes";
		case TimeoutOption.Minute30:	return "30 Minutes";
		case TimeoutOption.Hour1:		return "1 Hour";
		case TimeoutOption.Hour2:		return "2 Hours";
		case TimeoutOption.Hour4:		return "4 Hours";
		case TimeoutOption.Hour8:		return "8 Hours";
		case TimeoutOption.Hour12:		return "12 Hours";
		case TimeoutOption.Hour24:		return "24 Hours";
		default: return "Maximum";
		};
	}
}
} //  namespace UserInterface.Tab
