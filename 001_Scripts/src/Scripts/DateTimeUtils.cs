/*
 * Extension and helper methods that read, replace and compare single components of a DateTime, and
 * format single components as text. UpdateComponent builds a new DateTime with one component
 * swapped, capping the day to the target month's length. AreEqual compares at one level alone, or
 * at that level and every coarser one. Both GetAttribute overloads log a warning and fall back to
 * the day for values they do not handle. The Format methods map a short pattern to text, taking
 * month names from Config's culture.
 */
using System;
using TMPro;
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public static class DateTimeUtils {
		/// <summary>
		/// Date and Decade have no single component here, so they reach the warning and return the
		/// day.
		/// </summary>
		public static int GetAttribute(this DateTime date, DateTimeAttribute attribute) {
			
			switch (attribute) {
				case DateTimeAttribute.Year:
					return date.Year;
				case DateTimeAttribute.Month:
					return date.Month;
				case DateTimeAttribute.Day:
					return date.Day;
				case DateTimeAttribute.Hour:
					return date.Hour;
				case DateTimeAttribute.Minute:
					return date.Minute;
				case DateTimeAttribute.Second:
					return date.Second;
				case DateTimeAttribute.Date:
				case DateTimeAttribute.Decade:
					break;
			}
			
			Debug.LogWarning($"Get component method for {attribute} is not implemented. Fallback to day.");
			return date.Day;
		}
	
		
		public static int GetAttribute(this DateTime date, DateTimeLevel level) {
			switch (level) {
				case DateTimeLevel.Year:
					return date.Year;
				case DateTimeLevel.Month:
					return date.Month;
				case DateTimeLevel.Day:
					return date.Day;
				case DateTimeLevel.Hour:
					return date.Hour;
				case DateTimeLevel.Minute:
					return date.Minute;
				case DateTimeLevel.Second:
					return date.Second;
			}
			
			Debug.LogWarning($"Get component method for {level} is not implemented. Fallback to day.");
			return date.Day;
		}
		
		
		/// <summary>
		/// Reads the component at level from newDate and writes it into currentDate. For example,
		/// Month from 2023-02-10 into 2024-05-20 gives 2024-02-20.
		/// </summary>
		public static DateTime UpdateComponent(this DateTime currentDate, DateTimeLevel level, DateTime newDate) {
			int newValue = GetAttribute(newDate, level);
			return UpdateComponent(currentDate, level, newValue);
		}
		
		/// <summary>
		/// Every branch rebuilds through the six-argument constructor, so milliseconds are dropped
		/// and Kind becomes Unspecified. Callers must pass hours 0-23 and minutes or seconds 0-59,
		/// or the constructor throws ArgumentOutOfRangeException; GetNewDate in DateTextBinding
		/// clamps before calling.
		/// </summary>
		public static DateTime UpdateComponent(this DateTime currentDate, DateTimeLevel level, int newComponentValue) {
			switch (level) {
				case DateTimeLevel.Year: {
					// The day is capped for the new year, so 2024-02-29 moved to 2023 becomes
					// 2023-02-28.
					int day = GetValidDay(newComponentValue, currentDate.Month, currentDate.Day);
					return new DateTime(newComponentValue, currentDate.Month, day, currentDate.Hour, currentDate.Minute, currentDate.Second);
				}
				case DateTimeLevel.Month: {
					// Capping keeps the date valid, so 31 March moved to April becomes 30 April.
					int day = GetValidDay(currentDate.Year, newComponentValue, currentDate.Day);
					return new DateTime(currentDate.Year, newComponentValue, day, currentDate.Hour, currentDate.Minute, currentDate.Second);
				}
				case DateTimeLevel.Day:
					return new DateTime(currentDate.Year, currentDate.Month, GetValidDay(currentDate.Year, currentDate.Month, newComponentValue), currentDate.Hour, currentDate.Minute, currentDate.Second);
				case DateTimeLevel.Hour:
					return new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, newComponentValue, currentDate.Minute, currentDate.Second);
				case DateTimeLevel.Minute:
					return new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, currentDate.Hour, newComponentValue, currentDate.Second);
				case DateTimeLevel.Second:
					return new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, currentDate.Hour, currentDate.Minute, newComponentValue);
			}

			Debug.LogWarning($"Update method for {level} is missing");
			return currentDate;
		}



		/// <summary>
		/// Caps the day only from above, at the month's length; the result is never raised.
		/// </summary>
		private static int GetValidDay(int year, int month, int day) {
			return Math.Min(DateTime.DaysInMonth(year, month), day);
		}
	
		
		/// <summary>
		/// With compareParentAttributes false, only the component at level is compared. With it
		/// true, every level from Year through level must match, which relies on DateTimeLevel
		/// values rising from Year toward finer units. Example: 2024-03-05 and 2023-03-05 compared
		/// at Day are equal without parents and unequal with them.
		/// </summary>
		public static bool AreEqual(DateTime val0, DateTime val1, DateTimeLevel level, bool compareParentAttributes) {
			if (!compareParentAttributes) {
				return val0.GetAttribute(level) == val1.GetAttribute(level);
			}

			for (DateTimeLevel i = DateTimeLevel.Year; i <= level; i++) {
				if (val0.GetAttribute(i) != val1.GetAttribute(i)) {
					return false;
				}
			}

			return true;
		}
	
		
		public static string FormatDay(int day, string format) {
			switch (format) {
				case "dd":
					return $"{day:00}";
				case "d":
				default:
					return $"{day}";
			}
		}
	
		public static string FormatMonth(int month, string format) {
			var dateFormat = Config.Instance.CultureInfo.DateTimeFormat;
			switch (format) {
				case "M":
					return $"{month}";
				case "MM":
					return $"{month:00}";
				case "MMM":
					return $"{dateFormat.GetAbbreviatedMonthName(month)}";
				case "MMMM":
				// MMMM and any unknown pattern fall back to the full month name from Config's
				// culture.
				default:
					return $"{dateFormat.GetMonthName(month)}";
			}
		}
		
		public static string FormatYear(int year, string format) {
			switch (format) {
				case "y":
					// Gives the two-digit year without padding, so 2005 gives "5" while "yy" gives
					// "05".
					return $"{year % 100}";
				case "yy":
					return $"{year % 100:00}";
				case "yyy":
					return $"{year:000}";
				case "yyyy":
					return $"{year:0000}";
				default:
					return $"{year}";
			}
		}
		
		public static string FormatHour(int hour, string format) {
			switch (format) {
				case "h":
					return $"{hour}";
				case "hh":
					return $"{hour:00}";
				default:
					return $"{hour}";
			}
		}
		
		public static string FormatMinute(int minute, string format) {
			switch (format) {
				case "m":
					return $"{minute}";
				case "mm":
					return $"{minute:00}";
				default:
					return $"{minute}";
			}
		}
		
		public static string FormatSecond(int second, string format) {
			switch (format) {
				case "s":
					return $"{second}";
				case "ss":
					return $"{second:00}";
				default:
					return $"{second}";
			}
		}
		
		/// <summary>
		/// Ignores format. For example, 2024 gives a decade start of 2020 and returns "2020 -
		/// 2029".
		/// </summary>
		public static string FormatDecade(int year, string format) {
			int decadeStart = year/10*10;
			int decadeEnd = decadeStart + 9;
			return $"{decadeStart} - {decadeEnd}";
		}
	}
}
