using System;
using Lorderen.DateTimePicker;
using Xunit;

namespace Teldelix.Tests
{
    // The date picker's rule when a year or month is picked: the day stays, clamped to the new month's length;
    // a day alone is clamped to the month's length too.
    public class DateTimeUtilsTests
    {
        /// <summary>
        /// Each row changes one part and keeps the time of day. Jan 31 moved to February gives Feb
        /// 28 in 2023 but Feb 29 in 2024. Feb 29 2024 moved to 2023 gives the 28th, and moved to
        /// 2028 keeps the 29th.
        /// </summary>
        [Theory]
        [InlineData("2023-01-31 10:30:15", DateTimeLevel.Month, 2, "2023-02-28 10:30:15")]
        [InlineData("2024-01-31 10:30:15", DateTimeLevel.Month, 2, "2024-02-29 10:30:15")]
        [InlineData("2023-03-31 08:00:00", DateTimeLevel.Month, 4, "2023-04-30 08:00:00")]
        [InlineData("2023-04-15 08:00:00", DateTimeLevel.Month, 5, "2023-05-15 08:00:00")]
        [InlineData("2024-02-29 23:59:59", DateTimeLevel.Year, 2023, "2023-02-28 23:59:59")]
        [InlineData("2024-02-29 23:59:59", DateTimeLevel.Year, 2028, "2028-02-29 23:59:59")]
        [InlineData("2023-02-15 10:30:15", DateTimeLevel.Day, 31, "2023-02-28 10:30:15")]
        public void PickingYearMonthOrDayClampsTheDay(string current, DateTimeLevel level, int value, string expected)
        {
            var result = DateTime.Parse(current).UpdateComponent(level, value);

            Assert.Equal(DateTime.Parse(expected), result);
        }
    }
}
