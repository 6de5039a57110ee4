/*
 * Runs a year, month, day and hour picker that builds a selected DateTime and colors its buttons
 * by aircraft arrivals and departures at one facility. Awake collects the month buttons, sets up
 * the years and hides the object, and OnEnable resets the picker to the current moment. A
 * selection flows down SetMonth, SetDay, SetHour and SetDate. SetDate stores m_SelectedDate, calls
 * Refresh and raises onDateChangedCB. Refresh rebuilds every button's color and emphasis from the
 * m_Viewed* fields and the current user's aircraft snapshots. Year offsets (viewed year minus
 * current year) index the year buttons, year texts and m_YearButtonColors alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Json;
using Data.User;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UserInterface.Facility.Timeline {
	public sealed class TimelineController : MonoBehaviour {
		public delegate void OnDateCallback(DateTime currentDate);
		/// <summary>
		/// Raised at the end of SetDate with the new selected date, after m_SelectedDate has
		/// already been updated.
		/// </summary>
		public event OnDateCallback onDateChangedCB;
		public event OnDateCallback onResetClickedCB;

		/// <summary>
		/// Per-button state filled in by RefreshColors; once a slot has seen both an arrival and a
		/// departure it stays ARRIVALDEPARTURE.
		/// </summary>
		private enum ColorCoding : int
		{
			NONE = 0,
			ARRIVAL = 1,
			DEPARTURE = 2,
			ARRIVALDEPARTURE = 3,
		}

		[SerializeField] private CanvasGroup m_TimelineCanvasGroup;
		[SerializeField] private Button m_ResetButton;

		[SerializeField] private Transform m_MonthContainer;
		[SerializeField] private Transform m_YearContainer;
		[SerializeField] private ToggleGroup m_YearToggleGroup;
		[SerializeField] private ToggleGroup m_DayToggleGroup;
		[SerializeField] private Transform m_DayContainer;
		[SerializeField] private GameObject m_DayPrefab;
		
		/// <summary>
		/// Indexed by year offset, where 0 is the current year, so it needs at least one entry per
		/// year button.
		/// </summary>
		[SerializeField] private Color[] m_YearButtonColors;
		/// <summary>
		/// Background for buttons with no events, and for past months, hours and days after they
		/// are locked.
		/// </summary>
		[SerializeField] private Color m_ButtonDefaultColor = new Color(224/255f, 224/255f, 224/255f, 1);
		[SerializeField] private Color m_ButtonTodayColor = new Color(0,192/255f,0,1);
		[SerializeField] private Color m_ButtonChangedColor = new Color(192/255f,0,0,1);

		/// <summary>
		/// Backgrounds RefreshColors gives to hour, day and month buttons with arrivals, departures
		/// or both.
		/// </summary>
		[SerializeField] private Color m_ArrivalColor = Color.green;
		[SerializeField] private Color m_DepartureColor = new Color(1,0,1,1);
		[SerializeField] private Color m_ArrivalDepartureColor = new Color(1,1,0);

		/// <summary>
		/// Index i is the current year plus i, as labelled in Initialize_Years.
		/// </summary>
		[SerializeField] private List<TimelineButton> m_YearButtons = new List<TimelineButton>();
		/// <summary>
		/// Filled in Awake from the month container's children in hierarchy order, so index i must
		/// be month i + 1; RefreshColors assumes 12 entries.
		/// </summary>
		private List<TimelineButton> m_MonthButtons = new List<TimelineButton>();
		/// <summary>
		/// Rebuilt on every SetMonth call; index i is day i + 1 of the viewed month.
		/// </summary>
		private List<TimelineButton> m_DayButtons = new List<TimelineButton>();
		/// <summary>
		/// Index equals the hour of day; RefreshColors paints 24 entries and SetHour indexes by
		/// hour, so 24 buttons are expected.
		/// </summary>
		[SerializeField] private List<TimelineButton> m_HourButtons = new List<TimelineButton>();

		/// <summary>
		/// Labels sized 45 by default and 60 for the viewed entry, indexed the same way as the
		/// matching button lists.
		/// </summary>
		[SerializeField] private Text[] m_MonthTexts;
		[SerializeField] private Text[] m_HourTexts;
		[SerializeField] private Text[] m_YearTexts;
		
		/// <summary>
		/// Facility whose aircraft snapshots drive the colors; stays 0 until SetFacility is called.
		/// </summary>
		private uint m_FacilityID;

		//internal variables
		private int m_ViewedMonth;
		/// <summary>
		/// Viewed year, 1-based month and day, and hour 0 to 23; SetHour combines them into the
		/// date handed to SetDate.
		/// </summary>
		private int m_ViewedYear;
		private int m_ViewedDay;
		private int m_ViewedHour;
		
		//Cached selected date from the controls (For Presentation only)
		private DateTime m_SelectedDate;

		/// <summary>
		/// Assigning goes through SetDate, which recolors and raises onDateChangedCB but leaves the
		/// viewed fields and toggles where they were, because Refresh reads only those fields.
		/// </summary>
		public DateTime selectedDate {
			get { return m_SelectedDate; }
			set { SetDate(value); }
		}


		#region unity methods
		/// <summary>
		/// ResetTimeline already rebuilds the days and refreshes through Initialize_Years, so each
		/// enable runs the coloring passes more than once.
		/// </summary>
		void OnEnable() {
			ResetTimeline();
			ColorMonthsAndDays();
			Refresh();
		}

		/// <summary>
		/// Clears the year, hour and month toggles without notification, so no selection handler
		/// fires while the timeline hides.
		/// </summary>
		void OnDisable() {
			foreach ( TimelineButton yearButton in m_YearButtons ) {
				yearButton.SetIsOnWithoutNotify( false );
			}

			foreach ( TimelineButton hourButton in m_HourButtons ) {
				hourButton.SetIsOnWithoutNotify( false );
			}
			
			foreach ( TimelineButton monthButton in m_MonthButtons ) {
				monthButton.SetIsOnWithoutNotify( false );
			}
		}

		/// <summary>
		/// Month buttons must be collected before Initialize_Years, since SetMonth and
		/// RefreshColors index m_MonthButtons; the object then deactivates itself until something
		/// shows it.
		/// </summary>
		void Awake() {
			foreach ( Transform month in m_MonthContainer ) {
				m_MonthButtons.Add( month.GetComponent<TimelineButton>() );
			}
			
			m_ViewedMonth = DateTime.Now.Month;
			m_ViewedDay = DateTime.Today.Day;
			m_ViewedHour = DateTime.Now.Hour;
			
			Initialize_Years();
			
			gameObject.SetActive( false );
		}
		#endregion

		/// <summary>
		/// Only stores the facility and recolors; the current selection is kept.
		/// </summary>
		public void SetFacility( uint facilityID ) {
			m_FacilityID = facilityID; 
			Refresh();
		}

		/// <summary>
		/// Restarts at the current moment. Initialize_Years re-selects this year, month, day and
		/// hour, and raises onDateChangedCB through SetMonth.
		/// </summary>
		public void ResetTimeline() {
			DateTime today = DateTime.Now;
			m_ViewedMonth = today.Month;
			m_ViewedYear = today.Year;
			m_ViewedDay = today.Day;
			m_ViewedHour = today.Hour;
			
			foreach ( TimelineButton yearButton in m_YearButtons ) {
				yearButton.SetIsOnWithoutNotify( false );
			}
			
			foreach ( TimelineButton monthButton in m_MonthButtons ) {
				monthButton.SetIsOnWithoutNotify( false );
			}
			
			foreach ( TimelineButton dayButton in m_DayButtons ) {
				dayButton.SetIsOnWithoutNotify( false );
			}

			Initialize_Years();

			// Without this permission the timeline is still shown but none of its controls accept
			// input.
			bool hasHangarFourPermission = UserProfile.currentUser.HasPermission( UserPermission.Hangar4caster );
			m_TimelineCanvasGroup.interactable = hasHangarFourPermission;
		}

		/// <summary>
		/// Republishes the cached date: recolors, refreshes and raises onDateChangedCB again with
		/// the same value.
		/// </summary>
		public void RefreshDate() {
			SetDate( m_SelectedDate );
		}

		private void RefreshToday() {
			DateTime dateTimeNow = DateTime.Now;
		}


		//Years
		private void Initialize_Years() {
			// Button i is labelled current year plus i, so with two buttons they read Y and Y + 1.
			// The loop count comes from the container's children while the buttons come from
			// m_YearButtons, so the two must line up one to one. Only index 0 can match the
			// current year and be switched on.
			int year = DateTime.Today.Year;
			m_ViewedYear = year;
			
			for (int i = m_YearContainer.childCount - 1; i >= 0; i--)  {
				TimelineButton yearToggle = m_YearButtons[i].GetComponent<TimelineButton>();
				yearToggle.Initialize( m_YearToggleGroup, (year + i).ToString() );
				
				if( DateTime.Now.Year == (year + i) ) {
					m_YearButtons[i].SetIsOnWithoutNotify( true );
				}
			}
			
			// SetMonth rebuilds the day buttons for the current month and selects today and the
			// current hour.
			ColorYears();
			ColorMonthsAndDays();
			SetMonth( DateTime.Now.Month );
		}

		/// <summary>
		/// Year toggle handler; yearIndex is the offset from the current year. The toggle being
		/// switched off also calls in, and that call returns early, so only the newly selected year
		/// acts. The current year opens on the current month, any later year on January.
		/// </summary>
		public void onSelect_Year(int yearIndex) {			

			if (m_YearButtons[yearIndex].isOn == false)   {
				return;
			}
			
			//selected year, it will be int value of the selected button
			int selectedYear = DateTime.Now.Year + yearIndex;
			m_ViewedYear = selectedYear;
			
			//if selected year is current year, month showed should be the current month.
			if (yearIndex == 0)   {
				m_ViewedMonth = DateTime.Now.Month;
				SetMonth( m_ViewedMonth );
			} else {
				//if selected year is (current year + 1) month shown should be the first month, January
				m_ViewedMonth = 1;
				SetMonth( m_ViewedMonth );				
			}
			
			//in case selected year is the current year; month selection should be start after the current month
			if ( DateTime.Now.Year == selectedYear ) {
				for( int i = 0; i < m_MonthButtons.Count; ++i ) {
					if( i < DateTime.Now.Month ) {
						m_MonthButtons[i].interactable = false;
					}
				}
			}

			ColorMonthsAndDays();
			// Refresh ends in DisablePastMonths, which sets the final interactable state of every
			// month button.
			Refresh();
		}

		//Month
		public void OnSelect_Month ( int month ) {
			
			//since Button Controller stores each month as (index + 1), eg : January = 0 + 1 , in this method month index will be passed as (index + 1).
			//passed value can't be 0, so passed value should be (index+1) instead of index.
			
			if ( month != m_ViewedMonth )  {				
				
				//this method will calculate days in the month and create as many day buttons and disable old days.
				m_ViewedMonth = month;
				// month arrives 1-based. Re-selecting the viewed month skips the rebuild, so the
				// chosen day and hour are kept; ColorDays runs either way.
				SetMonth( month );
			}
			ColorDays();
		}

		/// <summary>
		/// Listener on every day toggle, called for both on and off; only the on event acts. It
		/// scans m_DayButtons for the toggle that is on, turns its index into the day, and hands
		/// that to SetDay, which picks the hour and publishes the date.
		/// </summary>
		private void OnSelect_Day(bool isOn) {
			if( isOn ) {
				for (int i = 0; i < m_DayButtons.Count; ++i)   {
					TimelineButton dayButtonController = m_DayButtons[i];
				
					if ( dayButtonController.isOn )  {
						// Button index i is day i + 1, so the third button gives day 3.
						m_ViewedDay = i + 1;
						DateTime date = new DateTime( GetYear( m_ViewedMonth, i + 1 ), m_ViewedMonth, m_ViewedDay, m_ViewedHour, 0, 0 );
						SetDay( m_ViewedDay );
					}
				}
			}
		}

		/// <summary>
		/// hourIndex is the hour itself (0 to 23). The off event from the previously selected hour
		/// returns early.
		/// </summary>
		public void onSelect_Hour( int hourIndex ) {
			
			if ( m_HourButtons[hourIndex].isOn == false ) {
				return;
			}
			
			m_ViewedHour = hourIndex;
			SetHour( m_ViewedHour );
		}
		
		//Coloring with respect to year
		private void ColorYears() {
			// Each year label takes the color at the same index in m_YearButtonColors.
			for( int i = 0; i < m_YearButtons.Count; ++i ) {
				TimelineButton button = m_YearButtons[i];
				button.GetComponentInChildren<Text>().color = m_YearButtonColors[i];
			}
		}

		//This method colors the day buttons
		private void ColorDays() {
			Text[] dayTextArray = m_DayContainer.GetComponentsInChildren<Text>();
			// Offset of the viewed year, e.g. 1 when next year is viewed; it picks the text color
			// for every day label.
			int colorCodeIndex = (m_ViewedYear - DateTime.Now.Year);

			for (int i = 0; i <dayTextArray.Length ; i++) {
				dayTextArray[i].color = m_YearButtonColors[colorCodeIndex];
			}
		}

		//This method colors the month buttons
		public void ColorMonthsAndDays() {
			// The same year offset colors every month and day label, so all of them share the
			// viewed year's color.
			int colorCodeIndex = (m_ViewedYear - DateTime.Now.Year);
			
			Text[] monthChildTextArray = m_MonthContainer.GetComponentsInChildren<Text>();
			for( int i = 0; i < monthChildTextArray.Length; ++i ) {
				monthChildTextArray[i].color = m_YearButtonColors[colorCodeIndex];
			}
			
			Text[] dayTextArray = m_DayContainer.GetComponentsInChildren<Text>();
			for( int i = 0; i < dayTextArray.Length; ++i ) {
				dayTextArray[i].color = m_YearButtonColors[colorCodeIndex];
			}
		}

		/// <summary>
		/// Only while the current year is viewed, months before this month are locked and reset to
		/// the default background, and all others are unlocked. In March, January and February are
		/// locked. RefreshColors calls this last, so it overrides the event colors on those months.
		/// </summary>
		public void DisablePastMonths() {
			DateTime today = DateTime.Today;
			int currentMonthAsNumber = today.Month;
			
			for( int i = 0; i < m_MonthButtons.Count; ++i ) {
				if( (i + 1) < currentMonthAsNumber && m_ViewedYear == today.Year ) {
					m_MonthButtons[i].interactable = false;
					m_MonthButtons[i].backgroundColor = m_ButtonDefaultColor;
				}
				else {
					m_MonthButtons[i].interactable = true;
				}
			}
		}

		/// <summary>
		/// Hours before the current hour are locked only when the viewed date is today. At 14:35,
		/// hours 0 to 13 are locked; on any other day all hours are unlocked.
		/// </summary>
		public void DisablePastHours() {
			DateTime dateTimeNow = DateTime.Now;
			int currentHour = dateTimeNow.Hour;
			
			for( int i = 0; i < m_HourButtons.Count; ++i ) {
				if( i < currentHour && m_ViewedDay == dateTimeNow.Day && m_ViewedMonth == dateTimeNow.Month && m_ViewedYear == dateTimeNow.Year ) {
					m_HourButtons[i].interactable = false;
					m_HourButtons[i].backgroundColor = m_ButtonDefaultColor;
				}
				else {
					m_HourButtons[i].interactable = true;
				}
			}
		}

		/// <summary>
		/// Refresh recomputes the colors from the viewed fields, not from date, so date should
		/// already match them, as it does when SetHour calls this.
		/// </summary>
		private void SetDate(DateTime date) {
			ColorDays();
			m_SelectedDate = date;
			
			Refresh();
			
			onDateChangedCB?.Invoke( m_SelectedDate );
		}

		//Common way to get year
		private int GetYear(int month, int day) {
			// month and day are ignored, so every caller gets the viewed year.
			return m_ViewedYear;
		}
		
		/// <summary>
		/// Rebuilds the day buttons for a 1-based month of the viewed year; February of a leap year
		/// gives 29. It then selects today when the current month of the current year is shown,
		/// otherwise day 1. That choice cascades through SetDay, SetHour and SetDate before the
		/// final Refresh.
		/// </summary>
		private void SetMonth(int month) {
			
			//this code is just written to get days in the current month.
			int year = GetYear(month, DateTime.Today.Day);
			// DateTime.DaysInMonth throws for a month outside 1 to 12.
			int daysInMonth = DateTime.DaysInMonth( year, month );

			foreach (Transform t in m_DayContainer) {
				// Unity's Destroy takes effect at the end of the frame, so until then the
				// container still holds the old day objects next to the new ones; m_DayButtons is
				// what the rest of the code indexes.
				Destroy(t.gameObject);
			}

			m_DayButtons.Clear();
			for (int i = 0; i < daysInMonth; ++i) {
				GameObject dayGO = Instantiate( m_DayPrefab, m_DayContainer );
				// Each new day toggle reports to OnSelect_Day, which finds the chosen day by
				// scanning m_DayButtons.
				dayGO.GetComponent<Toggle>().onValueChanged.AddListener( OnSelect_Day );
				TimelineButton dayButton = dayGO.GetComponent<TimelineButton>();
				dayButton.Initialize( m_DayToggleGroup, (i + 1).ToString() );
				m_DayButtons.Add( dayButton );
				
				DateTime date = new DateTime(year, month, i + 1);
				// Days before today are locked, but only within the current year.
				if (date < DateTime.Today) {
					if (year == DateTime.Now.Year) {
						dayButton.interactable = false;
					}
				}
			}

			// Converts the 1-based month to its button index.
			m_MonthButtons[ month - 1 ].SetIsOnWithoutNotify( true );

			// In the current month of the current year the selection lands on today; any other
			// month opens on day 1.
			if ( month == DateTime.Today.Month && m_ViewedYear == DateTime.Today.Year ) {
				SetDay(DateTime.Today.Day);
			} else {
				SetDay(1);
			}
			
			Refresh();
		}
		

		/// <summary>
		/// day is 1-based. The toggle is switched on without notification so OnSelect_Day is not
		/// re-entered. Today starts at the current hour, any other day at hour 0.
		/// </summary>
		private void SetDay(int day) {
			
			m_ViewedDay = day;
			
			if (m_DayButtons[ day - 1 ].isOn == false) {
				m_DayButtons[ day - 1 ].SetIsOnWithoutNotify( true );
			}

			DateTime dateTimeNow = DateTime.Now;
			DateTime date = new DateTime( m_ViewedYear, m_ViewedMonth, m_ViewedDay );
			
			if ( CompareWithToday( date ) ) {
				SetHour( dateTimeNow.Hour );
			} else {
				SetHour( 0 );
			}
		}

		/// <summary>
		/// True when date falls on today's calendar date, whatever its time of day.
		/// </summary>
		private bool CompareWithToday(DateTime date) {
			int month = date.Month;
			int day = date.Day;
			int year = date.Year;
			
			DateTime today = DateTime.Today;
			
			if (year == today.Year && month == today.Month && day == today.Day) {
				return true;
			}

			return false;
		}

		private void UpdateHour() {
			if (CompareWithToday(m_SelectedDate) ) {
				SetHour( DateTime.Now.Hour );
			} else {
				SetHour( 0 );
			}
		}

		/// <summary>
		/// hour must be 0 to 23. The date is built with zero minutes and seconds from the viewed
		/// fields, so 9 on the viewed day gives 09:00.
		/// </summary>
		private void SetHour(int hour) {
			
			m_HourButtons[ hour ].SetIsOnWithoutNotify( true );
			
			m_ViewedHour = hour;

			DateTime date = new DateTime( m_ViewedYear, m_ViewedMonth, m_ViewedDay, m_ViewedHour, 0, 0 );
			SetDate( date );
		}

		/// <summary>
		/// Recolors every button; the current selection is left as it is.
		/// </summary>
		public void Refresh() {
			RefreshColors();
		}

		/// <summary>
		/// Resets fonts and backgrounds, then builds ColorCoding arrays for the hours of the viewed
		/// day, the days of the viewed month and the months of the viewed year. It fills them from
		/// the facility's aircraft snapshots, with arrivals from TimeIn and departures from
		/// TimeOut. It paints the buttons, emphasizes the viewed year, month, day and hour, and
		/// finally locks past months and hours.
		/// </summary>
		private void RefreshColors() {

			//Set font style...
			foreach( TimelineButton yearButton in m_YearButtons ) {
				yearButton.fontStyle = FontStyle.Normal;
			}

			foreach( TimelineButton monthButton in m_MonthButtons ) {
				monthButton.fontStyle = FontStyle.Normal;
				monthButton.backgroundColor = m_ButtonDefaultColor;
			}

			foreach( TimelineButton dayButton in m_DayButtons ) {
				dayButton.fontStyle = FontStyle.Normal;
				dayButton.backgroundColor = m_ButtonDefaultColor;
			}
			
			foreach( TimelineButton hourButton in m_HourButtons ) {
				hourButton.fontStyle = FontStyle.Normal;
				hourButton.backgroundColor = m_ButtonDefaultColor;
			}

			foreach( Text yearText in m_YearTexts ) {
				yearText.fontSize = 45;
			}
			
			foreach( Text monthText in m_MonthTexts ) {
				monthText.fontSize = 45;
			}
			
			foreach( Text hourText in m_HourTexts ) {
				hourText.fontSize = 45;
			}
			
			// One slot per hour of the viewed day.
			ColorCoding[] colorCodeHour = new [] {
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE
			};

			// 31 slots, enough for any month; only the first DaysInMonth slots are painted.
			ColorCoding[] colorCodeDate = new [] {
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE
			};

			ColorCoding[] colorCodeMonth = new [] {
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
				ColorCoding.NONE, ColorCoding.NONE,
			};
							
			//this is for color coding the day, month 
			DateTime today = DateTime.Today;
			// Snapshots are compared by calendar date against this value.
			DateTime viewedDate = new DateTime(m_ViewedYear, m_ViewedMonth, m_ViewedDay, m_ViewedHour, 0, 0);

			Color defaultColor = m_ButtonDefaultColor;
			
			// Covers each aircraft that is in this facility on any date.
			foreach (var aircraft in UserProfile.currentUser.GetAircraftInFacilityOnAnyDate( m_FacilityID )) {
				foreach (var snapshot in aircraft.Snapshots.Where(x => x.TimeIn.HasValue)) {
					
					DateTime? date = snapshot.TimeIn;
					// Today at the current whole hour, e.g. today 14:00 at 14:35.
					DateTime pastETA = (today + new TimeSpan(DateTime.Now.Hour, 0, 0));
					// Arrivals earlier today before the current hour are dropped: at 14:35, 13:50
					// is skipped and 14:10 kept. Arrivals on earlier days pass here and can still
					// mark hours, but the day and month marks below need date >= pastETA.
					if (date.Value.Date == today && date.Value.Hour < pastETA.Hour) continue;

					// Only arrival snapshots with a nonzero FacilityID are counted.
					if (snapshot.FacilityID != 0)  {
						if ( date?.Date == viewedDate.Date ) {
							int hour = date.Value.Hour;
				
							// Merge rule: an empty slot becomes ARRIVAL, a departure becomes
							// ARRIVALDEPARTURE, and ARRIVALDEPARTURE stays.
							if( colorCodeHour[ hour ] == ColorCoding.NONE ) {
								colorCodeHour[ hour ] = ColorCoding.ARRIVAL;
							}
							else if( colorCodeHour[ hour ] == ColorCoding.DEPARTURE ) {
								colorCodeHour[ hour ] = ColorCoding.ARRIVALDEPARTURE;
							}
							else if( colorCodeHour[ hour ] == ColorCoding.ARRIVALDEPARTURE ) {
								colorCodeHour[ hour ] = ColorCoding.ARRIVALDEPARTURE;
							}
							else {
								colorCodeHour[ hour ] = ColorCoding.ARRIVAL;
							}
						}
						
						//color day
						if (date.Value.Year == viewedDate.Year && date.Value.Month == viewedDate.Month) {
							int day = date.Value.Day;

							if (date >= pastETA ) {
								if( colorCodeDate[ day - 1] == ColorCoding.NONE ) {
									colorCodeDate[ day - 1] = ColorCoding.ARRIVAL;
								}
								else if( colorCodeDate[ day - 1] == ColorCoding.DEPARTURE ) {
									colorCodeDate[ day - 1] = ColorCoding.ARRIVALDEPARTURE;
								}
								else if( colorCodeDate[ day - 1] == ColorCoding.ARRIVALDEPARTURE ) {
									colorCodeDate[ day - 1] = ColorCoding.ARRIVALDEPARTURE;
								}
								else {
									colorCodeDate[ day - 1] = ColorCoding.ARRIVAL;
								}
							}
						}
				
						//color month
						if (date.Value.Year == viewedDate.Year) {
							int month = date.Value.Month;

							if (date >= pastETA) {
								if( colorCodeMonth[ month - 1] == ColorCoding.NONE ) {
									colorCodeMonth[ month - 1] = ColorCoding.ARRIVAL;
								}
								else if( colorCodeMonth[ month - 1] == ColorCoding.DEPARTURE ) {
									colorCodeMonth[ month - 1] = ColorCoding.ARRIVALDEPARTURE;
								}
								else if( colorCodeMonth[ month - 1] == ColorCoding.ARRIVALDEPARTURE ) {
									colorCodeMonth[ month - 1] = ColorCoding.ARRIVALDEPARTURE;
								}
								else {
									colorCodeMonth[ month - 1] = ColorCoding.ARRIVAL;
								}
							}
						}
					}
				}
				
				// Departures mirror the arrival rules with TimeOut, but are counted whatever their
				// FacilityID.
				foreach (var snapshot in aircraft.Snapshots.Where(x => x.TimeOut.HasValue)) {
					DateTime? date = snapshot.TimeOut;
					DateTime pastETD = (today + new TimeSpan(DateTime.Now.Hour, 0, 0));
					if (date.Value.Date == today && date.Value.Hour < pastETD.Hour) continue;
					if (date != null) {
						if ( date?.Date == viewedDate.Date ) {
							int hour = date.Value.Hour;
				
							if( colorCodeHour[ hour ] == ColorCoding.NONE ) {
								colorCodeHour[ hour ] = ColorCoding.DEPARTURE;
							}
							else if( colorCodeHour[ hour ] == ColorCoding.ARRIVAL ) {
								colorCodeHour[ hour ] = ColorCoding.ARRIVALDEPARTURE;
							}
							else if( colorCodeHour[ hour ] == ColorCoding.ARRIVALDEPARTURE ) {
								colorCodeHour[ hour ] = ColorCoding.ARRIVALDEPARTURE;
							}
							else {
								colorCodeHour[ hour ] = ColorCoding.DEPARTURE;
							}
						}

						//color day
						if (date.Value.Year == viewedDate.Year && date.Value.Month == viewedDate.Month) {
							int day = date.Value.Day;

							if (date >= pastETD) {
								if (colorCodeDate[ day - 1] == ColorCoding.NONE) {
									colorCodeDate[ day - 1] = ColorCoding.DEPARTURE;
								} else if( colorCodeDate[ day - 1] == ColorCoding.ARRIVAL ) {
									colorCodeDate[ day - 1] = ColorCoding.ARRIVALDEPARTURE;
								} else if( colorCodeDate[ day - 1] == ColorCoding.ARRIVALDEPARTURE ) {
									colorCodeDate[ day - 1] = ColorCoding.ARRIVALDEPARTURE;
								} else {
									colorCodeDate[ day - 1] = ColorCoding.DEPARTURE;
								}
							}
						}
				
						//color month
						if (date.Value.Year == viewedDate.Year) {
							int month = date.Value.Month;

							if (date >= pastETD) {
								if( colorCodeMonth[ month - 1] == ColorCoding.NONE ) {
									colorCodeMonth[ month - 1] = ColorCoding.DEPARTURE;
								}
								else if( colorCodeMonth[ month - 1] == ColorCoding.ARRIVAL ) {
									colorCodeMonth[ month - 1] = ColorCoding.ARRIVALDEPARTURE;
								}
								else if( colorCodeMonth[ month - 1] == ColorCoding.ARRIVALDEPARTURE ) {
									colorCodeMonth[ month - 1] = ColorCoding.ARRIVALDEPARTURE;
								}
								else {
									colorCodeMonth[ month - 1] = ColorCoding.DEPARTURE;
								}
							}
						}
					}
				}
			}
			
			//hours
			for( int i = 0; i < 24; ++i ) {
				switch ( colorCodeHour[i] ) {
					case ColorCoding.NONE: {
						m_HourButtons[i].backgroundColor = defaultColor;
						break;
					}
					case ColorCoding.DEPARTURE: {
						m_HourButtons[i].backgroundColor = m_DepartureColor;
						break;
					}
					case ColorCoding.ARRIVAL: {
						m_HourButtons[i].backgroundColor = m_ArrivalColor;
						break;
					}
					case ColorCoding.ARRIVALDEPARTURE: {
						m_HourButtons[i].backgroundColor = m_ArrivalDepartureColor;
						break;
					}
				}
			}
			
			//month
			for( int i = 0; i < 12; ++i ) {
				switch ( colorCodeMonth[i] ) {
					case ColorCoding.NONE: {
						m_MonthButtons[i].backgroundColor = defaultColor;
						break;
					}
					case ColorCoding.DEPARTURE: {
						m_MonthButtons[i].backgroundColor = m_DepartureColor;
						break;
					}
					case ColorCoding.ARRIVAL: {
						m_MonthButtons[i].backgroundColor = m_ArrivalColor;
						break;
					}
					case ColorCoding.ARRIVALDEPARTURE: {
						m_MonthButtons[i].backgroundColor = m_ArrivalDepartureColor;
						break;
					}
				}
			}

			//days
			for( int i = 0; i < DateTime.DaysInMonth( m_ViewedYear, m_ViewedMonth ); ++i ) {
				switch ( colorCodeDate[i] ) {
					case ColorCoding.NONE: {
						m_DayButtons[i].backgroundColor = defaultColor;
						break;
					}
					case ColorCoding.DEPARTURE: {
						m_DayButtons[i].backgroundColor = m_DepartureColor;
						break;
					}
					case ColorCoding.ARRIVAL: {
						m_DayButtons[i].backgroundColor = m_ArrivalColor;
						break;
					}
					case ColorCoding.ARRIVALDEPARTURE: {
						m_DayButtons[i].backgroundColor = m_ArrivalDepartureColor;
						break;
					}
				}

				// Locked past days keep the default background even when they have events.
				if( m_DayButtons[i].interactable == false ) {
					m_DayButtons[i].backgroundColor = m_ButtonDefaultColor;
				}
			}
			
			// Emphasizes the viewed year by its offset, e.g. index 1 for next year, with bold
			// italics and 60-point text.
			m_YearButtons[ m_ViewedYear - DateTime.Now.Year ].fontStyle = FontStyle.BoldAndItalic;
			m_YearTexts[ m_ViewedYear - DateTime.Now.Year ].fontSize = 60;

			m_MonthButtons[ m_ViewedMonth - 1 ].fontStyle = FontStyle.BoldAndItalic;
			m_MonthTexts[ m_ViewedMonth - 1 ].fontSize = 60;
			
			m_DayButtons[ m_ViewedDay - 1 ].fontStyle = FontStyle.BoldAndItalic;
			
			m_HourButtons[ m_ViewedHour ].fontStyle = FontStyle.BoldAndItalic;
			m_HourTexts[ m_ViewedHour ].fontSize = 60;
			
			// Runs after painting, so past months and hours lose their event colors and are
			// locked.
			DisablePastMonths();
			DisablePastHours();
		}
	}
}
