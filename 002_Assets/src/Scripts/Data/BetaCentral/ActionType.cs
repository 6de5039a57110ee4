using Data.Json;

namespace Data.BetaCentral
{
	// Snapshot action codes (UserEntitySnapshot.actionType) under SnapshotsUtility's names.
	public enum ActionType
	{
		DateIn = UserEntity.EnterFacilityActionType,
		DateOut = UserEntity.ExitFacilityActionType,
		PosInfo = UserEntity.MoveActionType,
	}
}
