using System;

namespace Data.User
{
	// Which tabs the user may open. Bit i is the admin screens' view access toggle i (the tabs' order).
	[Flags]
	public enum TabPermission : uint
	{
		None = 0,
		Facilities = 1 << 0,
		Fleet = 1 << 1,
		Aircraft = 1 << 2,
		Obstacles = 1 << 3,
		Utilities = 1 << 4,
		Reports = 1 << 5,
		Options = 1 << 6,
		Help = 1 << 7,
	}
}
