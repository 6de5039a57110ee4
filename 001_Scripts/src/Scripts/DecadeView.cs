/*
 * Lists January 1 of each year in the decade holding the current value, optionally padded with
 * later years, and marks only the ten decade years as active at the multiple-years level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class DecadeView : DateListView {
		[Tooltip("Show more years than the actual decade, e.g. to fill a grid.")] 
		[SerializeField]
		private int m_extendCount;




		protected override IEnumerable<DateTime> GetDates() {
			GetRange(out int startYear, out int endYear);
			endYear += m_extendCount;
			for (int year = startYear; year <= endYear; year++) {
				yield return new DateTime(year, 1, 1);
			}
		}

		protected override bool IsActiveDate(DateTime date) {
			GetRange(out int decadeStart, out int decadeEnd);
			return date.Year >= decadeStart && date.Year <= decadeEnd;
		}

		protected override DateTimeViewLevel GetLevel() {
			return DateTimeViewLevel.MultipleYears;
		}


		private void GetRange(out int startYear, out int endYear) {
			int year = m_dateTimeView.Value.Year;
			// Integer division drops the last digit, e.g. 2027/10*10 = 2020, so the range is 2020
			// to 2029.
			startYear = year/10*10;
			endYear = startYear + 9;
		}
    }
}
