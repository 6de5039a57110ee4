/*
 * Defines the shared vocabulary of the date-time picker: enums for date-time granularity, view
 * level, date attributes and per-date display flags. It also defines the contracts for a single
 * selectable date cell and for the picker that holds the selected value and switches its view
 * level.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Lorderen.DateTimePicker
{
    public enum DateTimeLevel
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second,
    }
    
    /// <summary>
    /// Because MultipleYears is pinned to -1, Year through Second keep the same numbers 0 to 5 as
    /// in DateTimeLevel.
    /// </summary>
    public enum DateTimeViewLevel
    {
        MultipleYears = -1,
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second,
    }

    public enum DateTimeAttribute
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second,
        Date,
        Decade,
    }

    public enum DateProperty
    {
        Active, 
        Selected, 
        Today,
    }

    public interface IDateTime
    {        
        DateTime Value { get; set; }
        UnityEvent<DateTime> OnValueChanged { get; }

        DateTimeLevel Level { get; }

        void Select();

        bool Active { get; set; }
        bool Today { get; }
        bool Selected { get; }

        UnityEvent<DateProperty, bool> OnPropertyChanged { get; }
        bool GetProperty(DateProperty property);
    }

    public interface IDateTimePicker
    {        
        DateTime SelectedDateTime { get; set; }
        UnityEvent<DateTime> OnDateTimeChanged { get; }

        void ChangeViewLevel(DateTimeViewLevel level, DateTime value);
        void SelectToday();

        /// <summary>
        /// When the caller gives no view level, the month view is the default.
        /// </summary>
        void Select(DateTime date, DateTimeViewLevel viewLevel = DateTimeViewLevel.Month);
    }
}
