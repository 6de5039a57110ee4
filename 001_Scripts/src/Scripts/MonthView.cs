/*
 * Lists every day of the month holding the current value as the month level of a DateListView.
 */
using System;
using System.Collections.Generic;

namespace Lorderen.DateTimePicker
{
	public class MonthView : DateListView {
		protected override IEnumerable<DateTime> GetDates() {
			int year = m_dateTimeView.Value.Year;
			int month = m_dateTimeView.Value.Month;
			int dayCount = DateTime.DaysInMonth(year, month);
			for (int i = 0; i < dayCount; i++) { 
				yield return new DateTime(year, month, i+1);
			}
		}

		protected override bool IsActiveDate(DateTime date) {
			// Compares only the month number, so every date from GetDates counts as active.
			return m_dateTimeView.Value.Month == date.Month;
		}

		protected override DateTimeViewLevel GetLevel() {
			return DateTimeViewLevel.Month;
		}
    }
}
