using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Lorderen.DateTimePicker;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Teldelix.Tests
{
    // The date picker through its views (Views/Resources/DateTimePicker.json: a month of days, a year of
    // months, a decade of years): a picked day becomes the selected date, the month view steps, and a
    // level up shows the months, then the years, whose items open their level again.
    // The stand-in's objects are shared, so this runs alone.
    [Collection(nameof(CurrentUser))]
    public class DateTimePickerTests
    {
        [Fact]
        public void PickADayStepAMonthGoUpALevel()
        {
            string previousRoot = Views.root;
            // The views are read from the source folder next to this file, found through
            // CallerFilePath, so that folder must exist where the tests run.
            Views.root = Path.Combine(Folder(), "Views");
            GameObject picker = null;
            try
            {
                picker = Object.Instantiate(Resources.Load<GameObject>("DateTimePicker"));
                var dateTimePicker = picker.GetComponent<DateTimePicker>();
                var picked = new List<DateTime>();
                dateTimePicker.OnDateTimeChanged.AddListener(picked.Add);
                Transform month = picker.transform.Find("Month"), year = picker.transform.Find("Year"), decade = picker.transform.Find("Decade");
                // One frame lets the picker build its views before the first Select.
                Player.RunFrame();

                // A day picked in the month keeps the selected time
                dateTimePicker.Select(new DateTime(2024, 2, 10, 9, 30, 0));
                // February 2024 is a leap month, so it has 29 days.
                Assert.Equal(29, Items(month).Count);
                Item(month, new DateTime(2024, 2, 20)).Select();
                Assert.Equal(new DateTime(2024, 2, 20, 9, 30, 0), picked.Last());
                Assert.Equal(new[] { 20 }, Items(month).Where(i => i.Selected).Select(i => i.Value.Day));

                // Next month: March's days under March's title; a day picked there
                month.Find("Next").GetComponent<DateTimeModifier>().IncreaseDate();
                Player.RunFrame();
                // March has 31 days.
                Assert.Equal(31, Items(month).Count);
                Assert.Equal(new DateTime(2024, 3, 1).ToString("MMMM yyyy", Config.Instance.DateTimeFormat), month.Find("Title").GetComponent<TextMeshProUGUI>().text);
                Item(month, new DateTime(2024, 3, 5)).Select();
                Assert.Equal(new DateTime(2024, 3, 5, 9, 30, 0), dateTimePicker.SelectedDateTime);

                // Up: the months of 2024, the selected one marked; a month opens its days, the selection stays
                month.GetComponent<MonthView>().Up();
                Assert.False(month.gameObject.activeSelf);
                Assert.Equal(12, Items(year).Count);
                Assert.Equal(new[] { 3 }, Items(year).Where(i => i.Selected).Select(i => i.Value.Month));
                Item(year, new DateTime(2024, 6, 1)).Select();
                Assert.False(year.gameObject.activeSelf);
                // June's 30 days are shown while the selected date stays 5 March.
                Assert.Equal(30, Items(month).Count);
                Assert.Equal(new DateTime(2024, 3, 5, 9, 30, 0), dateTimePicker.SelectedDateTime);

                // Up twice: the years of the decade; a year opens its months
                month.GetComponent<MonthView>().Up();
                year.GetComponent<YearView>().Up();
                // The decade of 2024 runs from 2020 to 2029.
                Assert.Equal(Enumerable.Range(2020, 10), Items(decade).Select(i => i.Value.Year));
                Item(decade, new DateTime(2027, 1, 1)).Select();
                Assert.True(year.gameObject.activeSelf);
                // The months of the picked year start with 1 January 2027.
                Assert.Equal(new DateTime(2027, 1, 1), Items(year).First().Value);
                // Skip(1) drops the change made by the Select call above. Opening a month or a
                // year adds nothing to the list.
                Assert.Equal(new[] { new DateTime(2024, 2, 20, 9, 30, 0), new DateTime(2024, 3, 5, 9, 30, 0) }, picked.Skip(1));
            }
            finally
            {
                // Restored even when an assert fails, so later tests load views from the usual
                // root.
                Views.root = previousRoot;
                if (picker != null)
                    Object.DestroyImmediate(picker);
            }
        }

        // The items of a view: the children of its container
        private static List<DateTimeView> Items(Transform view)
        {
            Transform container = view.Find("Items");
            return Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).GetComponent<DateTimeView>()).ToList();
        }

        private static DateTimeView Item(Transform view, DateTime date)
        {
            // Single throws if the date is not shown, or is shown twice.
            return Items(view).Single(i => i.Value.Date == date);
        }

        private static string Folder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);
    }
}
