/*
 * CopyFrom copies the status categories deeply and every other field one by one, and DataEquals
 * compares the same fields. The conversion helpers turn stored feet into the preferred unit and
 * back. SavePreferences queues an update request built from this object.
 */
using System;
using System.Collections.Generic;

namespace Data.Json
{
    // The user's preferences, kept by the server (getUserData.php returns them, updatePrefs.php stores them).
    // Lengths are kept in feet; the screens show them in the preferred unit.
    [Serializable]
    public class UserPrefs
    {
        /// <summary>
        /// The exact international foot: for example, 100 ft shows as 30.48 m.
        /// </summary>
        private const float MetersPerFoot = 0.3048f;

        /// <summary>
        /// Any field added to this class must also be added to CopyFrom and DataEquals, or copies
        /// and comparisons will miss it.
        /// </summary>
        public List<StatusCategory> statusCategories = new List<StatusCategory>();

        public float collisionBuffer;
        public float collisionMaxDistance;
        public bool collisionSoundEnabled;

        public float majorGrid;
        public float minorGrid;
        public float rampGrid;

        public bool useGrayBackground;
        public bool displayObstacleLabels;
        public bool showDisplayLabels;
        public int labelTagline1;
        public int labelTagline2;
        public int labelTagline3;
        public int labelTagSize;
        public bool displayTooltips;
        public bool displayFacilityWatermark;

        public bool useMetric;
        public float soundLevel;
        public ushort sessionTimeOutInMinutes;     // 0 = never

        public string unlockPassword;
        public bool inventoryLocked;
        public bool facilitiesLocked;

        public bool TruTowEnabled;

        /// <summary>
        /// Leaves every field at its default and the category list empty.
        /// </summary>
        public UserPrefs() { }

        /// <summary>
        /// A copy through CopyFrom; changes to the copy's categories do not reach the source.
        /// </summary>
        public UserPrefs(UserPrefs clone)
        {
            CopyFrom(clone);
        }

        public void CopyFrom(UserPrefs clone)
        {
            // Each category is copied through its own copy constructor, so the two lists share no
            // StatusCategory objects; every other field is a value or an immutable string.
            statusCategories = clone.statusCategories.ConvertAll(statusCategory => new StatusCategory(statusCategory));
            collisionBuffer = clone.collisionBuffer;
            collisionMaxDistance = clone.collisionMaxDistance;
            collisionSoundEnabled = clone.collisionSoundEnabled;
            majorGrid = clone.majorGrid;
            minorGrid = clone.minorGrid;
            rampGrid = clone.rampGrid;
            useGrayBackground = clone.useGrayBackground;
            displayObstacleLabels = clone.displayObstacleLabels;
            showDisplayLabels = clone.showDisplayLabels;
            labelTagline1 = clone.labelTagline1;
            labelTagline2 = clone.labelTagline2;
            labelTagline3 = clone.labelTagline3;
            labelTagSize = clone.labelTagSize;
            displayTooltips = clone.displayTooltips;
            displayFacilityWatermark = clone.displayFacilityWatermark;
            useMetric = clone.useMetric;
            soundLevel = clone.soundLevel;
            sessionTimeOutInMinutes = clone.sessionTimeOutInMinutes;
            unlockPassword = clone.unlockPassword;
            inventoryLocked = clone.inventoryLocked;
            facilitiesLocked = clone.facilitiesLocked;
            TruTowEnabled = clone.TruTowEnabled;
        }

        public bool DataEquals(UserPrefs other)
        {
            // Categories must match in count and order: the same categories in a different order
            // count as different.
            if (statusCategories.Count != other.statusCategories.Count)
            {
                return false;
            }
            for (int i = 0; i < statusCategories.Count; i++)
            {
                if (!statusCategories[i].DataEquals(other.statusCategories[i]))
                {
                    return false;
                }
            }

            // Floats are compared exactly, so a value that went through a unit round trip can
            // differ by rounding. A null and an empty unlock password count as equal.
            return collisionBuffer == other.collisionBuffer
                && collisionMaxDistance == other.collisionMaxDistance
                && collisionSoundEnabled == other.collisionSoundEnabled
                && majorGrid == other.majorGrid
                && minorGrid == other.minorGrid
                && rampGrid == other.rampGrid
                && useGrayBackground == other.useGrayBackground
                && displayObstacleLabels == other.displayObstacleLabels
                && showDisplayLabels == other.showDisplayLabels
                && labelTagline1 == other.labelTagline1
                && labelTagline2 == other.labelTagline2
                && labelTagline3 == other.labelTagline3
                && labelTagSize == other.labelTagSize
                && displayTooltips == other.displayTooltips
                && displayFacilityWatermark == other.displayFacilityWatermark
                && useMetric == other.useMetric
                && soundLevel == other.soundLevel
                && sessionTimeOutInMinutes == other.sessionTimeOutInMinutes
                && (unlockPassword ?? "") == (other.unlockPassword ?? "")
                && inventoryLocked == other.inventoryLocked
                && facilitiesLocked == other.facilitiesLocked
                && TruTowEnabled == other.TruTowEnabled;
        }

        /// <summary>
        /// Returns feet unchanged unless useMetric is set; for example, 10 ft gives 3.048 m.
        /// </summary>
        public float ConvertFeetToPreferredUnit(float feet)
        {
            return useMetric ? feet * MetersPerFoot : feet;
        }

        /// <summary>
        /// The inverse of ConvertFeetToPreferredUnit: 3.048 m gives 10 ft.
        /// </summary>
        public float ConvertPreferredUnitToFeet(float value)
        {
            return useMetric ? value / MetersPerFoot : value;
        }

        public float ConvertSquareFeetToPreferredUnit(float squareFeet)
        {
            // Area scales by the square of the factor: 1000 sq ft gives about 92.9 m².
            return useMetric ? squareFeet * MetersPerFoot * MetersPerFoot : squareFeet;
        }

        public string GetPreferredUnitSymbol()
        {
            // Matches the output of ConvertFeetToPreferredUnit; there is no symbol for square
            // units here.
            return useMetric ? "m" : "ft";
        }

        public void SavePreferences()
        {
            // Adds the update to RequestQueue and returns at once; no result is reported back to
            // this object.
            RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updatePrefs.php", new ModifyUserPrefsRequest(this)));
        }
    }
}
