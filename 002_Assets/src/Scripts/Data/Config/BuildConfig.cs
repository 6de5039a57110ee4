using Data.User;
using UnityEngine;

namespace Data.Config
{
	// The settings of this build: which features and tabs it offers (UserProfile ANDs these masks with the
	// user's own permissions) and how the facility watermark looks. This build offers everything.
	public class BuildConfig
	{
		public static BuildConfig current { get; } = new BuildConfig();

		public string configName = "Teldelix";

		public UserPermission userAccess = ~UserPermission.None;
		public TabPermission tabAccess = ~TabPermission.None;

		public bool soundEnabled = true;
		public bool screenshotsEnabled = true;
		public bool facilityHUDEnabled = true;
		public bool obstacleHUDEnabled = true;
		public bool statusCategoriesEnabled = true;
		public bool entitySortingEnabled = true;
		public bool measurementToggleEnabled = true;

		// {width}, {depth}, {door-width} and {door-height} are filled in with the facility's values
		public string watermarkSubText = "{width} x {depth}\\nDoor {door-width} x {door-height}";
		public Color watermarkSubTextColor = Color.black;
		public Sprite watermarkLogo = null;		// this build has no logo
		public Vector2 watermarkLogoSize = Vector2.zero;
		public bool watermarkAlwaysVisible = true;
	}
}
