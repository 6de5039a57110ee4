using Data.Json;
using UnityEngine;
using Xunit;

namespace Teldelix.Tests
{
    // The options screens edit a copy of the preferences, show lengths in the preferred unit and read them back
    // in feet, and save only when the copy no longer equals the user's preferences.
    public class UserPrefsTests
    {
        private static UserPrefs CreatePrefs(bool useMetric)
        {
            var prefs = new UserPrefs { useMetric = useMetric, collisionBuffer = 12.5f, majorGrid = 50f, minorGrid = 10f };
            prefs.statusCategories.Add(new StatusCategory("Ready", Color.green));
            prefs.statusCategories.Add(new StatusCategory("Maintenance", Color.red));
            return prefs;
        }

        [Theory]
        [InlineData(false, 12.5f)]
        [InlineData(true, 12.5f)]
        [InlineData(true, 1234.56f)]
        public void LengthsShownInThePreferredUnitReadBackInFeet(bool useMetric, float feet)
        {
            var prefs = CreatePrefs(useMetric);

            // The shown value goes through text and back, as the screens read it; it must come
            // back to within 3 decimals.
            float shown = float.Parse(prefs.ConvertFeetToPreferredUnit(feet).ToString());
            Assert.Equal(feet, prefs.ConvertPreferredUnitToFeet(shown), 3);

            // A square foot is a foot squared in either unit
            float perFoot = prefs.ConvertFeetToPreferredUnit(1f);
            // Square feet convert by the square of the length factor.
            Assert.Equal(perFoot * perFoot, prefs.ConvertSquareFeetToPreferredUnit(1f), 6);
            // Imperial shows feet unchanged; metric shows a different number.
            Assert.Equal(!useMetric, shown == feet);
        }

        [Fact]
        public void MetricAndImperialDiffer()
        {
            Assert.NotEqual(CreatePrefs(false).GetPreferredUnitSymbol(), CreatePrefs(true).GetPreferredUnitSymbol());
            Assert.NotEqual(CreatePrefs(false).ConvertFeetToPreferredUnit(100f), CreatePrefs(true).ConvertFeetToPreferredUnit(100f));
        }

        [Fact]
        public void TheCopyIsSavedOnlyWhenChanged()
        {
            var prefs = CreatePrefs(true);
            // The screens edit this copy; DataEquals compares the data, not the reference.
            var modified = new UserPrefs(prefs);
            Assert.True(modified.DataEquals(prefs));

            // The status screen renames a category and recolours it in the copy
            modified.statusCategories[1].statusName = "Out of service";
            modified.statusCategories[1].backgroundColor = Color.blue;
            Assert.False(modified.DataEquals(prefs));
            // The categories are copied, not shared, so the edit leaves the user's preferences as
            // they were.
            Assert.Equal("Maintenance", prefs.statusCategories[1].statusName);

            // Saving copies the edited copy back into the user's preferences.
            prefs.CopyFrom(modified);
            Assert.True(prefs.DataEquals(modified));

            modified.useMetric = false;
            Assert.False(modified.DataEquals(prefs));
            modified.useMetric = true;
            // The session timeout counts in DataEquals as well.
            modified.sessionTimeOutInMinutes = 30;
            Assert.False(modified.DataEquals(prefs));
        }
    }
}
