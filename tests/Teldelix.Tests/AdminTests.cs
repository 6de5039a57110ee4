/*
 * Admin screens are driven through text commands from the shared fixture, and each result is
 * checked against the server's copy of a user. ServerUser posts to getAdminData.php with the
 * logged-in admin's id and session token, then picks the user by name. The test reads that copy
 * before and after each UI change. Each test starts at the main screen through AtMain. It ends by
 * opening section 0 again or by closing the old tab. The Collection attribute puts this class in
 * one xUnit collection, so its tests share one AppFixture and do not run in parallel with the rest
 * of that collection.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Data;
using Data.User;
using UnityEngine.UI;
using UnityStandIn;
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Tab;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// J67-J70 (jobs.md) in the old AdminTab and the new Admin section, done by the admin to the seeded user "former",
	// whom no other test edits; each test puts back what it changes.
	[Collection(nameof(App))]
	public class AdminTests
	{
		/// <summary>
		/// OldTab and Admin are hierarchy paths that the commands and Commands.Find take; Former is
		/// both the row picked in the user lists and the name looked up on the server.
		/// </summary>
		private const string OldTab = "MainMenu/AdminTab", Admin = "PanelLeftAndCentralPanels/Admin", Former = "former";

		private readonly AppFixture m_App;

		public AdminTests(AppFixture app)
		{
			m_App = app;
		}

		// The user as the server holds it
		private JsonNode ServerUser(string userName)
		{
			UserProfile user = UserProfile.currentUser;
			var users = m_App.Post("admin/getAdminData.php", new { userID = user.userID, sessionToken = user.sessionToken })["users"].AsArray();
			// First throws InvalidOperationException when no user in the "users" array has this
			// name, which fails the test.
			return users.First(u => (string)u["userName"] == userName);
		}

		// Section 10 with the panel that the top panel's toggle (Permissions, Aliases, Passwords) brings up
		private static void OpenAdminPanel(string panel)
		{
			OpenSection(10);
			Run("click " + Admin + "/TopPanel/" + panel);
			// RunUntilIdle must return true, so the test stops here if the run does not settle,
			// before the panel is looked up.
			Assert.True(Player.RunUntilIdle());
			// activeInHierarchy is true only when the panel and all its parents are active, which
			// proves that the click brought it up.
			Assert.True(Commands.Find(Admin + "/Panels/" + panel).activeInHierarchy);
		}

		private static void LeaveSection()
		{
			OpenSection(0);
		}

		// Toggle i of the view-access rows shows bit 1 << i; the Fleet toggle grants it on the server, and takes it back
		private void AssertTabAccessShownAndSet(string rows)
		{
			// Each bit of the server mask is compared with one of eight toggles. A mask of 5 (bits
			// 0 and 2), for example, needs toggles 0 and 2 on and the other six off.
			uint tabAccess = (uint)ServerUser(Former)["tabAccess"];
			for (int i = 0; i < 8; i++)
			{
				// << binds tighter than &, so this tests tabAccess & (1u << i). The row name is
				// the enum value's ToString, which gives the number itself for a bit with no named
				// member.
				Assert.Equal((tabAccess & 1u << i) != 0, Commands.Find(rows + "/" + (TabPermission)(1u << i) + "/Toggle").GetComponent<Toggle>().isOn);
			}
			Run("set " + rows + "/Fleet/Toggle true");
			Assert.True(Player.RunUntilIdle());
			// The expected value is the old mask OR Fleet's bit. If the user already had Fleet, it
			// equals the old mask.
			Assert.Equal(tabAccess | (uint)TabPermission.Fleet, (uint)ServerUser(Former)["tabAccess"]);
			Run("set " + rows + "/Fleet/Toggle false");
			Assert.True(Player.RunUntilIdle());
			// Setting the toggle off must give back exactly the mask read at the start, which also
			// leaves the user as this test found them.
			Assert.Equal(tabAccess, (uint)ServerUser(Former)["tabAccess"]);
		}

		[Fact]
		public void J68_TheOldTabShowsAndSetsAnotherUsersPermissionsAndAliases()
		{
			m_App.AtMain();
			// The same call opens the old tab here and closes it again at the end of the test.
			ToggleOldTab(OldTab);
			PickRow(OldTab + "/Users", Former);

			// First throws if app data has no permission with index 0. Its display name must be
			// the text of the Facilities row.
			string facilities = AppData.tabAccessPermissions.First(p => p.PermissionIndex == 0).DisplayName;
			Assert.Equal(facilities, Commands.Find(OldTab + "/Permissions/TabAccess/Facilities").GetComponent<Text>().text);
			AssertTabAccessShownAndSet(OldTab + "/Permissions/TabAccess");
			// Assert.Equal compares the two sequences element by element in order. List items
			// whose aliasName is empty are dropped before the comparison.
			Assert.Equal(ServerUser(Former)["aliases"].AsArray().Select(a => (string)a["name"]),
				Commands.Find(OldTab + "/Aliases/List").GetComponent<ListBox>().GetItems().Select(item => item.GetComponent<ListBoxItem_Alias>().aliasName).Where(name => name != ""));
			ToggleOldTab(OldTab);
		}

		[Fact]
		public void J68_TheAdminSectionShowsAndSetsAnotherUsersPermissions()
		{
			m_App.AtMain();
			OpenAdminPanel("Permissions");
			PickRow(Admin + "/UserList/Users", Former);
			// This is the same bit-by-bit check and Fleet round trip as in the old tab, on the new
			// section's rows.
			AssertTabAccessShownAndSet(Admin + "/Panels/Permissions/TabAccess");
			LeaveSection();
		}

		[Fact]
		public void J69_TheAliasesPanelAddsAliasesUpToItsMaximum()
		{
			m_App.AtMain();
			OpenAdminPanel("Aliases");
			PickRow(Admin + "/UserList/Users", Former);
			// Alias ids from before the test. The finally block deletes only aliases whose id is
			// not in this list, so aliases the user already had survive even when an assert fails.
			var before = ServerUser(Former)["aliases"].AsArray().Select(a => (uint)a["id"]).ToList();
			ListBox list = Commands.Find(Admin + "/Panels/Aliases/m_ListBoxAliases").GetComponent<ListBox>();
			string addRow = Admin + "/Panels/Aliases/m_ListBoxAliases/m_Container/NewAliasItem(Clone)";
			try
			{
				// The loop stops after five saves or as soon as no row carries
				// NewListboxItem_NewAlias, which Unity's object-to-bool conversion tests here. A
				// user who starts with two aliases therefore gets three more, and the loop ends
				// when the add row is gone.
				for (int n = 1; n <= 5 && list.GetItems().Any(item => item.GetComponent<NewListboxItem_NewAlias>()); n++)
				{
					Run("set " + addRow + "/AliasNameInput \"Shift " + n + "\"");
					Run("click " + addRow + "/Save");
					Assert.True(Player.RunUntilIdle());
				}
				var aliases = ServerUser(Former)["aliases"].AsArray().Select(a => (string)a["name"]).ToList();
				// Five aliases must be on the server whatever the loop saved, and every list row
				// must show those names in server order, with no add row left.
				Assert.Equal(5, aliases.Count);
				Assert.Equal(aliases, list.GetItems().Select(item => item._textLabel.text));
				Assert.DoesNotContain(list.GetItems(), item => item.GetComponent<NewListboxItem_NewAlias>());
			}
			finally
			{
				UserProfile user = UserProfile.currentUser;
				foreach (JsonNode alias in ServerUser(Former)["aliases"].AsArray().Where(a => !before.Contains((uint)a["id"])))
					m_App.Post("admin/deleteAlias.php", new { userID = user.userID, sessionToken = user.sessionToken, targetAliasID = (uint)alias["id"] });
			}
			LeaveSection();
		}

		[Fact]
		public void J70_ThePasswordsPanelSetsAnotherUsersPassword()
		{
			m_App.AtMain();
			OpenAdminPanel("Passwords");
			PickRow(Admin + "/UserList/Users", Former);
			Run("set " + Admin + "/Panels/Passwords/_newPassword Hangar2024");
			Run("set " + Admin + "/Panels/Passwords/_confirmPassword Hangar2024");
			Run("click " + Admin + "/Panels/Passwords/_submitButton");
			Assert.True(Player.RunUntilIdle());
			Assert.Contains("Password for 'former' changed!", Shown<InfoDialog>().transform.Find("Message").GetComponent<Text>().text);
			Run("call InfoDialog(Clone) InfoDialog.OnClick_Button");
			// The new password is checked on the server directly: login.php must answer with
			// err_numb 1.
			Assert.Equal(1, (int)m_App.Post("login.php", new { userName = Former, password = "Hangar2024" })["error"]["err_numb"]);

			// The seed's password again, for the other tests
			UserProfile user = UserProfile.currentUser;
			// The target id is read from the server. This reset runs only when every assert above
			// has passed, since no finally surrounds it.
			m_App.Post("admin/setPassword.php", new { userID = user.userID, sessionToken = user.sessionToken, targetUserID = (uint)ServerUser(Former)["id"], newPassword = "former123" });
			LeaveSection();
		}
	}
}
