namespace Data.Json
{
    // Snapshot action codes (UserEntitySnapshot.actionType) under the forecaster's names.
    public enum EUserAircraftActions
    {
        ARRIVED = UserEntity.EnterFacilityActionType,
        DEPARTED = UserEntity.ExitFacilityActionType,
    }
}
