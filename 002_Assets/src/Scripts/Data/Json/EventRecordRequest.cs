/*
 * One event for the server's log: which entity did what in which facility. [Serializable] lets
 * JsonUtility write it inside an enclosing body; only the two ids can be read back.
 */
using System;
using UnityEngine;

namespace Data.Json
{
    [Serializable]
    public class EventRecordRequest
    {
        [SerializeField] private uint entityID;
        [SerializeField] private uint facilityID;
        [SerializeField] private EventRecordActionType actionType;

        public uint EntityID { get { return entityID; } }
        public uint FacilityID { get { return facilityID; } }

        public EventRecordRequest(uint entityID, uint facilityID, EventRecordActionType actionType)
        {
            this.entityID = entityID;
            this.facilityID = facilityID;
            this.actionType = actionType;
        }
    }
}
