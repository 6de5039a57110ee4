/*
 * Lists the first day of each month in the year of m_dateTimeView's current value, treating a
 * month as active when its year matches that value.
 */
using System;
using System.Collections.Generic;

namespace Lorderen.DateTimePicker
{
    public class YearView : DateListView
    {
        protected override IEnumerable<DateTime> GetDates()
        {
            // As an iterator body, this runs when enumeration starts, not when GetDates is called.
            int year = m_dateTimeView.Value.Year;

            for (int i = 1; i <= 12; i++)
            {
                yield return new DateTime(year, i, 1);
            }
        }

        protected override bool IsActiveDate(DateTime date)
        {
            return m_dateTimeView.Value.Year == date.Year;
        }

        protected override DateTimeViewLevel GetLevel()
        {
            return DateTimeViewLevel.Year;
        }
    }
}
