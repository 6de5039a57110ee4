/*
 * Fills its own transform with seven DayOfWeekView children, one per weekday, starting from a set
 * day; changing StartDay destroys and rebuilds them.
 */
using System;
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class DayOfWeekListView : MonoBehaviour {
		[SerializeField]
		private DayOfWeekView m_weekDayPrefab;
		
		[SerializeField]
		private DayOfWeek m_startDay = DayOfWeek.Monday;



		public DayOfWeek StartDay {
			get => m_startDay;

			set {
				if (m_startDay != value) {
					m_startDay = value;
					ClearDays();
					GenerateDays();
				}
			}
		}



		private void Start() {
			ClearDays();
			GenerateDays();
		}

		private void GenerateDays() {
			for (int i = 0; i < 7; i++) {
				var day = Instantiate(m_weekDayPrefab, transform);
				// Wraps past Saturday: with StartDay Monday (1), i = 6 gives (6+1)%7 = 0, Sunday.
				day.Day = (DayOfWeek)((i + (int)m_startDay) % 7);
			}
		}

		private void ClearDays() {
			for (int i = transform.childCount - 1; i >= 0; i--) {
				Destroy(transform.GetChild(i).gameObject);
			}
		}
	}
}
