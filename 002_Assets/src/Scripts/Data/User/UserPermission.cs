using System;

namespace Data.User
{
	// The user's access level ("stufe"). Bit i is the admin screens' permission toggle i (Admin is toggle 3).
	[Flags]
	public enum UserPermission : uint
	{
		None = 0,
		TruTow = 1 << 0,
		CAD = 1 << 1,
		Hangar4caster = 1 << 2,
		Admin = 1 << 3,
		TruView = 1 << 4,
		TowLog = 1 << 5,
		AircraftTypeFavorites = 1 << 6,
		ActiveCampus = 1 << 7,
	}
}
