/*
 * Event log action kinds; AircraftEventRecord shows any kind but the first two as "Updated".
 */
namespace Data.Json
{
    public enum EventRecordActionType
    {
        AddedToFacility,
        RemovedFromFacility,
        UpdatedInFacility,
    }
}
