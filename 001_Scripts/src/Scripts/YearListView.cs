/*
 * Lists January 1 of every year from m_startYear through m_endYear for the base DateListView, lets
 * any year be chosen, and reports the Year view level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorderen.DateTimePicker
{
    public class YearListView : DateListView
    { 
        [SerializeField]
        private int m_startYear = 1900;

        [SerializeField]
        private int m_endYear = 2100;

        protected override IEnumerable<DateTime> GetDates()
        {
            // Both bounds are inclusive, so the defaults give 201 years (1900 to 2100); a start
            // above the end yields none.
            for (int i = m_startYear; i <= m_endYear; i++)
            {
                yield return new DateTime(i, 1, 1);
            }
        }

        protected override bool IsActiveDate(DateTime date)
        {
            return true;        // Can select any year
        }

        protected override DateTimeViewLevel GetLevel()
        {
            return DateTimeViewLevel.Year;
        }
    }
}
