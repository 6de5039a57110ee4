/*
 * Parses the main app data reply: server constants plus arrays of obstacle types, aircraft
 * categories, makes, help assets and admin permissions. Every field has an initializer, so the
 * fallback instance from a failed parse holds empty arrays rather than nulls.
 */
using System;
using Data.Json.App;

namespace Data.Json
{
    [Serializable]
    public class AppDataResponse : JsonResponse
    {
        public static new AppDataResponse FromJson(string json)
        {
            return FromJson<AppDataResponse>(json);
        }

        public ServerConstants constants = new ServerConstants();

        public ObstacleType[] obstacleTypes = new ObstacleType[0];

        public AircraftCategory[] aircraftCategories = new AircraftCategory[0];

        /// <summary>
        /// Despite the field name, this holds makes. Each make needs Initialize before its models
        /// are used.
        /// </summary>
        public AircraftMake[] aircraftTypes = new AircraftMake[0];

        public HelpAsset[] helpAssets = new HelpAsset[0];

        public AdminPermission[] adminPermissions = new AdminPermission[0];
    }
}
