using System;
using UnityEngine;
using UnityEngine.Events;

namespace Lorderen.DateTimePicker
{
	// The picker: holds the selected date and time and shows one view at a time, one view per level
	// (the days of a month, the months of a year, the years of a decade). The views and their items find
	// it with GetComponentInParent<IDateTimePicker>(): picking an item selects its date or opens its level.
	public class DateTimePicker : MonoBehaviour, IDateTimePicker {
		[Serializable]
		private class LevelView {
			public DateTimeViewLevel level;
			public DateTimeView view;
		}

		[Tooltip("The view of each level; the first one is shown at start.")]
		[SerializeField]
		private LevelView[] m_views = new LevelView[0];

		[SerializeField]
		private UnityEvent<DateTime> m_onDateTimeChanged = new();

		private DateTime m_selectedDateTime = DateTime.Now;



		private void Start() {
			if (m_views.Length > 0) {
				ChangeViewLevel(m_views[0].level, m_selectedDateTime);
			}
		}



		public DateTime SelectedDateTime {
			get => m_selectedDateTime;
			set {
				if (m_selectedDateTime != value) {
					m_selectedDateTime = value;
					m_onDateTimeChanged?.Invoke(value);
				}
			}
		}

		public UnityEvent<DateTime> OnDateTimeChanged => m_onDateTimeChanged;

		// Shows the view of the level at the given date; a level without a view keeps the current one.
		public void ChangeViewLevel(DateTimeViewLevel level, DateTime value) {
			LevelView shown = Array.Find(m_views, v => v.level == level);
			if (shown == null) {
				return;
			}

			foreach (LevelView other in m_views) {
				if (other != shown) {
					other.view.gameObject.SetActive(false);
				}
			}

			// Active first, so that its list sees the new date and rebuilds its items
			shown.view.gameObject.SetActive(true);
			shown.view.Value = value;
		}

		public void SelectToday() {
			Select(DateTime.Today + m_selectedDateTime.TimeOfDay);
		}

		public void Select(DateTime date, DateTimeViewLevel viewLevel = DateTimeViewLevel.Month) {
			SelectedDateTime = date;
			ChangeViewLevel(viewLevel, date);
		}
	}
}
