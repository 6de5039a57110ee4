/*
 * Request payloads sent as JSON. Each class subclasses JsonRequest and keeps its values in private
 * fields marked SerializeField, so the serializer writes them while outside code cannot change
 * them. The constructors only capture their arguments. The exceptions are the facility and
 * obstacle requests, which clear event records on the objects passed in, and the crash report,
 * which also captures app version, build config name and platform. Because the passed objects are
 * modified, building one of those requests changes the caller's data.
 */
using System;
using Data.User;
using UnityEngine;

namespace Data.Json
{
    public class ModifyUserFacilityBackgroundRequest : JsonRequest
    {
        [SerializeField] private uint facilityID;
        [SerializeField] private Vector3 position;
        [SerializeField] private float rotation;
        [SerializeField] private float scale;
        [SerializeField] private byte metaFlags;
        [SerializeField] private bool delete;

        public ModifyUserFacilityBackgroundRequest(uint facilityID, Vector3 position, float rotation, float scale,
            byte metaFlags)
        {
            this.facilityID = facilityID;
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            this.metaFlags = metaFlags;
            delete = false;
        }

        /// <summary>
        /// When deleting, position, rotation, scale and metaFlags keep their zero defaults. Passing
        /// delete as false therefore sends an all-zero background.
        /// </summary>
        public ModifyUserFacilityBackgroundRequest(uint facilityID, bool delete)
        {
            this.facilityID = facilityID;
            this.delete = delete;
        }
    }

    public class ModifyUserFacilityRequest : JsonRequest
    {
        [SerializeField] private bool allowDuplicates;
        [SerializeField] private UserFacility[] facilities;
        [SerializeField] private UserObstacle[] obstacles;

        /// <summary>
        /// ClearEventRecords runs on every facility passed in, but the obstacles are sent without
        /// clearing. A null facilities array throws in the loop.
        /// </summary>
        public ModifyUserFacilityRequest(UserFacility[] facilities, UserObstacle[] obstacles, bool allowDuplicates)
        {
            this.facilities = facilities;
            this.obstacles = obstacles;
            this.allowDuplicates = allowDuplicates;

            foreach (UserFacility f in facilities)
            {
                f.ClearEventRecords();
            }
        }

        /// <summary>
        /// Called with no arguments, facilities is an empty array and the loop does nothing.
        /// Obstacles are always sent as null.
        /// </summary>
        public ModifyUserFacilityRequest(params UserFacility[] facilities)
        {
            this.facilities = facilities;
            obstacles = null;
            allowDuplicates = false;

            foreach (UserFacility f in facilities)
            {
                f.ClearEventRecords();
            }
        }
    }

    public class ModifyUserObstacleRequest : JsonRequest
    {
        [SerializeField] private UserObstacle[] obstacles;

        /// <summary>
        /// Like the facility request, this clears each obstacle's event records in place, and a
        /// null array throws.
        /// </summary>
        public ModifyUserObstacleRequest(params UserObstacle[] obstacles)
        {
            this.obstacles = obstacles;
            foreach (UserObstacle o in obstacles)
            {
                o.ClearEventRecords();
            }
        }
    }

    public class ModifyUserPrefsRequest : JsonRequest
    {
        [SerializeField] private UserPrefs userPrefs;

        public ModifyUserPrefsRequest(UserPrefs userPrefs)
        {
            this.userPrefs = userPrefs;
        }
    }

    public class ModifyUserReportRequest : JsonRequest
    {
        [SerializeField] private UserReport[] reports;

        /// <summary>
        /// Reports are stored as given, with nothing cleared.
        /// </summary>
        public ModifyUserReportRequest(params UserReport[] reports)
        {
            this.reports = reports;
        }
    }

    public class ReadUserMessageRequest : JsonRequest
    {
        [SerializeField] private int messageID;

        public ReadUserMessageRequest(int messageID)
        {
            this.messageID = messageID;
        }
    }

    [Serializable]
    public class ReportCrashRequest : JsonRequest
    {
        [SerializeField] private string condition;
        [SerializeField] private string stackTrace;
        [SerializeField] private string appVersion;
        [SerializeField] private string appConfig;
        [SerializeField] private string platform;

        /// <summary>
        /// Version, config name and platform are read when the request is built, not when it is
        /// sent.
        /// </summary>
        public ReportCrashRequest(string condition, string stackTrace)
        {
            this.condition = condition;
            this.stackTrace = stackTrace;
            appVersion = Application.version;
            appConfig = Config.BuildConfig.current.configName;
            platform = Application.platform.ToString();
        }
    }

    public class SaveFolderDataRequest : JsonRequest
    {
        [SerializeField] private uint orgID;
        [SerializeField] private string folderName;

        public SaveFolderDataRequest(uint orgID, string folderName)
        {
            this.orgID = orgID;
            this.folderName = folderName;
        }
    }
}
