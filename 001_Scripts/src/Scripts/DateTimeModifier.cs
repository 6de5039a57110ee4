/*
 * Steps the date of the nearest parent IDateTime forward or back by a fixed count of one chosen
 * component, for buttons wired to IncreaseDate and DecreaseDate. Start must find the parent before
 * either call does anything, and each change can also select the view.
 */
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class DateTimeModifier : MonoBehaviour {
		[Tooltip("Which component of the date is increased or decreased.")]
		[SerializeField]
		private DateTimeLevel m_level = DateTimeLevel.Day;
		
		[SerializeField]
		private int m_count = 1;

		[Tooltip("Pick the DateTime after modifying.")]
		[SerializeField]
		private bool m_pickOnModifying = true;
		
		
		private IDateTime m_dateTimeView;



		private void Start() {
			// GetComponentInParent also checks this GameObject itself; if nothing is found, every
			// later change returns early.
			m_dateTimeView = GetComponentInParent<IDateTime>();
			if (m_dateTimeView == null) {
				Debug.LogWarning("No DateTimeView available for DateTimeModifier");
			}
		}
		
		public void IncreaseDate() {
			ChangeDate(m_count);
		}
		
		public void DecreaseDate() {
			ChangeDate(-m_count);
		}



		private void ChangeDate(int increment) {
			if (m_dateTimeView == null) {
				return;
			}

			var currentDate = m_dateTimeView.Value;
			
			switch (m_level) {
				case DateTimeLevel.Second:
					m_dateTimeView.Value = currentDate.AddSeconds(increment);
					break;
				case DateTimeLevel.Minute:
					m_dateTimeView.Value = currentDate.AddMinutes(increment);
					break;
				case DateTimeLevel.Hour:
					m_dateTimeView.Value = currentDate.AddHours(increment);
					break;
				case DateTimeLevel.Day:
					m_dateTimeView.Value = currentDate.AddDays(increment);
					break;
				case DateTimeLevel.Month:
					// AddMonths clamps the day to the target month's length, e.g. January 31 plus
					// one month gives February 28 or 29.
					m_dateTimeView.Value = currentDate.AddMonths(increment);
					break;
				case DateTimeLevel.Year:
					m_dateTimeView.Value = currentDate.AddYears(increment);
					break;
			}

			if (m_pickOnModifying) {
				m_dateTimeView.Select();
			}
		}
	}
}
