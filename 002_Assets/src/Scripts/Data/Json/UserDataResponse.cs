/*
 * Bulk user data reply: facilities, background metadata, obstacles, aircraft, reports,
 * preferences, tow records, event records and favourite aircraft type ids. The arrays start empty,
 * so a failed parse leaves none of them null. userPrefs has no initializer and can be null.
 */
using System;
using Data.User;

namespace Data.Json
{
    [Serializable]
    public class UserDataResponse : JsonResponse
    {
        public static new UserDataResponse FromJson(string json)
        {
            return FromJson<UserDataResponse>(json);
        }

        public UserFacility[] facilities = new UserFacility[0];
        public UserFacilityBackground[] facilityBackgroundMeta = new UserFacilityBackground[0];
        public UserObstacle[] obstacles = new UserObstacle[0];
        public UserAircraft[] aircraft = new UserAircraft[0];
        public UserReport[] reports = new UserReport[0];
        public UserPrefs userPrefs;
        public TowLogRecord[] towRecords = new TowLogRecord[0];
        public AircraftEventRecord[] aircraftEventRecords = new AircraftEventRecord[0];
        public int[] aircraftTypeFavorites = new int[0];
    }
}
