/*
 * Runs the app's login flows end to end against the test server: logging in with the name
 * remembered, resuming a session on a mobile platform, picking an alias or an org, reading inbox
 * messages, and the ways a session ends (the logout button, a time-out, expiry on the server, a
 * closed account). Each test restarts the app or reaches Main through the shared AppFixture and
 * drives the UI with Run commands. It checks both UserProfile.currentUser and the server, through
 * HasSession or direct posts. Tests that change shared state, such as the platform, the host
 * address or the time-out, restore it in finally blocks or at their end, so later tests in the
 * collection start from the usual state.
 */
using System.Linq;
using System.Reflection;
using Data.User;
using Scenes;
using UnityEngine;
using UnityStandIn;
using UserInterface.Dialogs;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// J1-J6 (jobs.md): log in, resume, pick an alias, pick an org, read the inbox, log out; and the errors the
	// login shows.
	[Collection(nameof(App))]
	public class LoginTests
	{
		private readonly AppFixture m_App;

		public LoginTests(AppFixture app)
		{
			m_App = app;
		}

		/// <summary>
		/// Returns the number under error.err_numb in a reply; the cast throws if the reply has no
		/// error.
		/// </summary>
		private static int Err(System.Text.Json.Nodes.JsonObject reply)
		{
			return (int)reply["error"]["err_numb"];
		}

		/// <summary>
		/// Some accounts get an inbox at login; closing it and waiting lets the flow go on to its
		/// next dialog or to Main.
		/// </summary>
		private void CloseInboxIfShown()
		{
			if (Shown<UserInboxDialog>())
			{
				Run("click UserInboxDialog(Clone)/Button");
				m_App.WaitForAnswerOrMain();
			}
		}

		[Fact]
		public void J1_LogInRemembersTheNameAndOpensMain()
		{
			m_App.Restart();
			// Remember me is set before logging in, so that the name is stored for the next start.
			Run("set Login/RememberMe true");
			m_App.LogIn(Admin, AdminPassword);

			UserProfile user = UserProfile.currentUser;
			Assert.Equal("Skyline Aviation", user.owner);
			Assert.Equal("Admin", user.aliasName);
			Assert.True(m_App.HasSession(user.userID, user.sessionToken));

			m_App.Restart();
			// After a restart the user name field is filled in and the toggle is still on.
			Assert.Contains("text=\"admin\"", Run("tree Login/UserName"));
			Assert.Contains("isOn=true", Run("tree Login/RememberMe"));
			// Not the password: the device keeps none
			Assert.Contains("text=\"\"", Run("tree Login/Password"));
			Assert.False(PlayerPrefs.HasKey("Password"));
		}

		[Fact]
		public void J2_OnMobileTheNextStartResumesTheSession()
		{
			// A mobile platform makes the next start resume the session; the finally block puts
			// Linux back and restarts, so later tests begin at login.
			Player.platform = RuntimePlatform.IPhonePlayer;
			try
			{
				m_App.Restart();
				m_App.LogIn(Admin, AdminPassword);
				string token = UserProfile.currentUser.sessionToken;

				m_App.Restart();
				// No login is submitted: the app resumes by itself and the fixture answers its
				// dialogs until Main appears.
				m_App.WaitForAnswerOrMain();
				m_App.AnswerUntilMain();
				// The same token means the session was reused and not replaced by a new login.
				Assert.Equal(token, UserProfile.currentUser.sessionToken);
				Assert.Equal("Admin", UserProfile.currentUser.aliasName);
			}
			finally
			{
				Player.platform = RuntimePlatform.LinuxPlayer;
				m_App.Restart();
			}
		}

		[Fact]
		public void J3_TheOperatorPicksOneOfThreeAliases()
		{
			m_App.Restart();
			m_App.SubmitLogin("operator", "operator123");
			CloseInboxIfShown();

			string list = Run("tree UserAliasDialog(Clone)");
			Assert.Contains("\"Line Crew\"", list);
			Assert.Contains("\"Front Desk\"", list);
			Assert.Contains("\"Night Shift\"", list);
			// Index 1 is the second alias, Front Desk, which the server holds under id 13.
			Run("call UserAliasDialog(Clone)/Aliases ListBox.set_selectedIndex 1");
			m_App.WaitForAnswerOrMain();

			Assert.True(m_App.mainIsUp);
			Assert.Equal("Front Desk", UserProfile.currentUser.aliasName);
			Assert.Equal(13u, UserProfile.currentUser.aliasID);
		}

		[Fact]
		public void J4_TheSupervisorPicksAnOrgAndGetsItsData()
		{
			m_App.Restart();
			m_App.SubmitLogin("supervisor", "supervisor123");
			CloseInboxIfShown();

			// Shown in reverse order: North Field FBO first
			Assert.Contains("\"North Field FBO\"", Run("tree SupervisorDialog(Clone)/Orgs/m_Container/ListBoxItem(Clone)"));
			Assert.Contains("\"Skyline Aviation\"", Run("tree SupervisorDialog(Clone)"));
			// Clicks the first row, the org shown first, which must become orgID 2 with its single
			// hangar.
			Run("click SupervisorDialog(Clone)/Orgs/m_Container/ListBoxItem(Clone)");
			m_App.WaitForAnswerOrMain();

			UserProfile user = UserProfile.currentUser;
			Assert.True(m_App.mainIsUp);
			Assert.True(user.isSupervisor);
			Assert.Equal(2u, user.orgID);
			Assert.Equal(new[] { "North Hangar" }, user.userFacilities.Select(facility => facility.nameA));
		}

		[Fact]
		public void J5_AMessageReadInTheInboxIsNotSentAgain()
		{
			m_App.Restart();
			m_App.SubmitLogin("supervisor", "supervisor123");
			Assert.Contains("\"Two organisations\"", Run("tree UserInboxDialog(Clone)"));

			Run("click UserInboxDialog(Clone)/Messages/m_Container/ListBoxItem(Clone)");
			Player.RunFrame();
			string message = Run("tree UserInboxMessageDialog(Clone)");
			Assert.Contains("You can now view Skyline Aviation and North Field FBO.", message);
			Assert.Contains("text=\"OK\"", message);
			Run("call UserInboxMessageDialog(Clone) InfoDialog.OnClick_Button");
			// RunUntilIdle lets the read request finish before the inbox and the server are
			// checked.
			Assert.True(Player.RunUntilIdle());

			Assert.DoesNotContain("ListBoxItem", Run("tree UserInboxDialog(Clone)"));
			// A fresh login post returns no messages, so the read state is kept on the server and
			// not only in the app.
			var relogin = m_App.Post("login.php", new { userName = "supervisor", password = "supervisor123" });
			Assert.Empty(relogin["messages"].AsArray());

			// Nor listed on the home screen
			Run("click UserInboxDialog(Clone)/Button");
			m_App.WaitForAnswerOrMain();
			m_App.AnswerUntilMain();
			OpenSection(0);
			Assert.DoesNotContain("Two organisations", Run("tree PanelLeftAndCentralPanels/HomePanels/HomeDashboard/Messages/List"));
		}

		[Fact]
		public void J5_AMessageClosedWhileTheServerIsUnreachableGoesWithoutAnError()
		{
			const string Messages = "PanelLeftAndCentralPanels/HomePanels/HomeDashboard/Messages";
			m_App.Restart();
			m_App.LogIn(Admin, AdminPassword);
			OpenSection(0);
			Run("click " + Messages + "/List/m_Container/ListBoxItem(Clone)");

			// The connection is lost: the host's address now leads to a closed port
			FieldInfo host = typeof(WebConfig).GetField("m_CurrentHostUrl", BindingFlags.Instance | BindingFlags.NonPublic);
			WebConfig config = Shown<WebConfig>();
			object serverUrl = host.GetValue(config);
			host.SetValue(config, "http://127.0.0.1:1/");
			try
			{
				// ErrorsDuring collects the errors logged while the action runs; there must be
				// none.
				Assert.Empty(ErrorsDuring(() =>
				{
					Run("click " + Messages + "/OK");
					Idle();
				}));
			}
			finally
			{
				// Restored in finally so that a failed assert cannot leave later tests pointed at
				// the dead port.
				host.SetValue(config, serverUrl);
			}
			// The message leaves the list even though its request failed.
			Assert.DoesNotContain("ListBoxItem", Run("tree " + Messages + "/List"));
		}

		[Fact]
		public void J6_LogOutByTheButtonEndsTheSessionAndQuits()
		{
			m_App.AtMain();
			UserProfile user = UserProfile.currentUser;
			uint userID = user.userID;
			string token = user.sessionToken;

			Run("click PanelLeftAndCentralPanels/Profile/Logout");
			// For this user the logout quits the app, and the server no longer knows the session.
			WaitFor(() => Player.hasQuit);

			Assert.False(UserProfile.currentUser.isLoggedIn);
			Assert.False(m_App.HasSession(userID, token));
		}

		[Fact]
		public void J6_TheSupervisorLogsOutBackToLogin()
		{
			// The supervisor's logout returns to the login screen and does not quit.
			m_App.AtMain("supervisor", "supervisor123");

			Run("click PanelLeftAndCentralPanels/Profile/Logout");
			WaitFor(() => Shown<LoginController>());
			Assert.True(Player.RunUntilIdle());
			Assert.False(Player.hasQuit);
			Assert.NotNull(Shown<LoginController>());
		}

		[Fact]
		public void J6_TheSessionTimesOutBackToLogin()
		{
			m_App.AtMain("operator", "operator123");
			UserProfile user = UserProfile.currentUser;
			string token = user.sessionToken;
			// With a facility open, whose views read the user's preferences every frame
			OpenSection(1);
			Run("click PanelLeftAndCentralPanels/Facilities/FacilityList/Hangars/m_Container/ListBoxItem(Clone)");
			Assert.True(Player.RunUntilIdle());

			// As the Options panel saves it: a minute; the save's request starts the time-out's CronJob
			user.userPrefs.sessionTimeOutInMinutes = 1;
			user.userPrefs.SavePreferences();
			WaitFor(() => Shown<InfoDialog>(), 90f);
			Assert.True(Player.RunUntilIdle());
			Assert.Contains("Session timed out.", Run("tree InfoDialog(Clone)/Message"));
			// Exactly one InfoDialog is open, even though the open facility's views read the
			// preferences every frame.
			Assert.Single(Run("tree").Split('\n'), line => line.StartsWith("InfoDialog(Clone)"));
			Assert.False(m_App.HasSession(user.userID, token));

			Run("call InfoDialog(Clone) InfoDialog.OnClick_Button");
			WaitFor(() => Shown<LoginController>());
			Assert.False(UserProfile.currentUser.isLoggedIn);

			// Never again, for the other tests
			m_App.LogIn("operator", "operator123");
			// A time-out of 0 is saved, and the test waits for the request queue to empty so the
			// save reaches the server before the next test.
			UserProfile.currentUser.userPrefs.sessionTimeOutInMinutes = 0;
			UserProfile.currentUser.userPrefs.SavePreferences();
			WaitFor(() => RequestQueue.IsEmpty());
		}

		[Fact]
		public void J6_AnExpiredSessionGoesBackToLogin()
		{
			m_App.AtMain();
			UserProfile user = UserProfile.currentUser;

			// The session ends on the server (logged out elsewhere); the app's next request learns it
			Assert.Equal(1, Err(m_App.Post("logout.php", new { userID = user.userID, sessionToken = user.sessionToken })));
			// Any request then meets the ended session; saving the preferences is one that sends a
			// request.
			user.userPrefs.SavePreferences();
			WaitFor(() => Shown<InfoDialog>());
			Assert.Contains("Session expired.", Run("tree InfoDialog(Clone)/Message"));

			Run("call InfoDialog(Clone) InfoDialog.OnClick_Button");
			WaitFor(() => Shown<LoginController>());
			Assert.False(UserProfile.currentUser.isLoggedIn);
		}

		[Theory]
		[InlineData("admin", "wrong", "stx: Incorrect user name or password.")]
		[InlineData("admin", "", "stx: Please enter your user name and password.")]
		[InlineData("", "admin123", "stx: Please enter your user name and password.")]
		public void TheLoginSaysWhatIsWrong(string userName, string password, string error)
		{
			m_App.Restart();
			// Each case leaves the user logged out and the login screen up, with the server's
			// message in the InfoDialog.
			m_App.SubmitLogin(userName, password);

			Assert.Contains("text=\"" + error + "\"", Run("tree InfoDialog(Clone)/Message"));
			Assert.False(UserProfile.currentUser.isLoggedIn);
			Assert.NotNull(Shown<LoginController>());
		}

		[Fact]
		public void ADeniedLoginStopsAtTheInbox()
		{
			m_App.Restart();
			m_App.SubmitLogin("former", "former123");
			Assert.Contains("\"Account closed\"", Run("tree UserInboxDialog(Clone)"));
			UserProfile user = UserProfile.currentUser;
			string token = user.sessionToken;

			Run("click UserInboxDialog(Clone)/Button");
			// Closing the closed account's inbox logs the user out; the alias dialog never opens
			// and the session is gone on the server.
			WaitFor(() => !UserProfile.currentUser.isLoggedIn);
			Assert.True(Player.RunUntilIdle());

			Assert.NotNull(Shown<LoginController>());
			Assert.Null(Shown<UserAliasDialog>());
			Assert.False(m_App.HasSession(user.userID, token));
		}
	}
}
