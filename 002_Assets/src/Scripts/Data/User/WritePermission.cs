using System;

namespace Data.User
{
	// Which records the user may add, edit and save. Bit i is the admin screens' write access toggle i.
	[Flags]
	public enum WritePermission : uint
	{
		None = 0,
		Facilities = 1 << 0,
		Aircraft = 1 << 1,
		Obstacles = 1 << 2,
	}
}
