using System;
using UnityEngine;

namespace Data.Json
{
    // One row of the event log: an aircraft added to, removed from or updated in a facility
    // (the server writes them from the EventRecordRequests that the entities send).
    [Serializable]
    public class AircraftEventRecord
    {
        [SerializeField] private uint id;
        [SerializeField] private string aircraftTail;
        [SerializeField] private EventRecordActionType actionType;
        [SerializeField] private string actionDateTime;
        [SerializeField] private string facilityName;
        [SerializeField] private string userName;

        public uint Id { get { return id; } }
        public string AircraftTail { get { return aircraftTail; } }
        public DateTime ActionDateTime { get { return DateTime.Parse(actionDateTime, System.Globalization.CultureInfo.InvariantCulture); } }
        public string FacilityName { get { return facilityName; } }
        public string UserName { get { return userName; } }

        public string GetActionTypeString()
        {
            switch (actionType)
            {
                case EventRecordActionType.AddedToFacility:
                    return "Added";
                case EventRecordActionType.RemovedFromFacility:
                    return "Removed";
                default:
                    return "Updated";
            }
        }
    }
}
