/*
 * Builds the date cells of a month grid that is padded out to whole weeks, starting from a
 * configurable first weekday. GetDates walks one day at a time from a start day at or before the
 * 1st to an end day at or after the first of the next month. IsActiveDate marks only the shown
 * month's days as active. Awake gives the same first weekday to the weekday header.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorderen.DateTimePicker
{
    public class MonthWeekView : DateListView
    {
        [SerializeField]
        private DayOfWeekListView m_dayList;

        [SerializeField]
        private DayOfWeek m_firstDayOfWeek;

        protected override void Awake()
        {
            base.Awake();

            // The weekday header takes the same first day as the grid, so its columns line up with
            // the dates.
            m_dayList.StartDay = m_firstDayOfWeek;
        }

        protected override IEnumerable<DateTime> GetDates()
        {
            DateTime day = GetStartDay();
            DateTime endDay = GetEndDay();

            // The end day is exclusive. Both bounds fall at midnight on whole days, so adding days
            // one at a time lands exactly on it.
            while (day != endDay)
            {
                yield return day;
                day = day.AddDays(1);
            }
        }

        protected override bool IsActiveDate(DateTime date)
        {
            // Padding days borrowed from the previous or next month are inactive.
            return date.Month == m_dateTimeView.Value.Month;
        }

        protected override DateTimeViewLevel GetLevel()
        {
            return DateTimeViewLevel.Month;
        }

        private DateTime GetStartDay()
        {
            DateTime firstDayOfMonth = GetFirstDayOfMonth();
            // Example: the 1st is a Wednesday (3) and weeks start Monday (1). The offset is 3-1=2,
            // so the grid starts on the Monday two days earlier.
            int offset = GetWeekdaysDifference(firstDayOfMonth.DayOfWeek, m_firstDayOfWeek);

            DateTime startDay = firstDayOfMonth.AddDays(-offset);

            return startDay;
        }

        private DateTime GetEndDay()
        {
            DateTime lastDayOfMonth = GetFirstDayOfMonth().AddMonths(1);
            // Example: next month starts on a Thursday (4) and weeks start Monday (1). The result
            // is (1-4)+7=4, so the exclusive end is the following Monday and the grid ends on a
            // Sunday. An offset of 0 adds no trailing days.
            int offset = GetWeekdaysDifference(m_firstDayOfWeek, lastDayOfMonth.DayOfWeek); // Different order inputs to get correct result

            DateTime endDay = lastDayOfMonth.AddDays(offset);

            return endDay;
        }

        private DateTime GetFirstDayOfMonth()
        {
            DateTime dt = m_dateTimeView.Value;

            return new DateTime(dt.Year, dt.Month, 1);
        }

        private static int GetWeekdaysDifference(DayOfWeek day1, DayOfWeek day2)
        {
            int diff = ((int)day1) - ((int)day2);

            // This wraps a negative difference into the range 0 to 6 going forward through the
            // week.
            return diff < 0 ? diff + 7 : diff;
        }
    }
}
