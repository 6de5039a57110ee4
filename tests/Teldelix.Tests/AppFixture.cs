using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Data.User;
using Scenes;
using TMPro;
using UnityEngine;
using UnityStandIn;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Xunit;
using Object = UnityEngine.Object;

namespace Teldelix.Tests
{
	// Every test that runs the app is in this collection: one at a time, on the one started app and server.
	[CollectionDefinition(nameof(App), DisableParallelization = true)]
	public class App : ICollectionFixture<AppFixture>
	{
	}

	// The start, as a user makes it: the server stand-in on a free loopback port, scene Login with WebConfig
	// pointed at it, a seeded user logged in through the login screen, frames until scene Main is up.
	public sealed class AppFixture : IDisposable
	{
		/// <summary>
		/// The seeded account that the fixture's start logs in with, and the default user of
		/// AtMain.
		/// </summary>
		public const string Admin = "admin", AdminPassword = "admin123";

		private static readonly HttpClient s_Http = new HttpClient();
		private readonly Process m_Server;
		private string m_LoggedInAs;

		// The server's root, e.g. "http://127.0.0.1:40123/"
		public string serverUrl { get; }

		// PlayerPrefs of every test go to a folder of their own
		[ModuleInitializer]
		internal static void UseTemporaryDataFolder()
		{
			// Runs once when the test assembly loads, before any fixture or test, so the app never
			// reads the data folder before this variable is set. Each run gets a new, uniquely
			// named temporary folder.
			Environment.SetEnvironmentVariable("TELDELIX_DATA_DIR", Directory.CreateTempSubdirectory("teldelix-tests-").FullName);
		}

		public AppFixture()
		{
			// The test host sets DOTNET_HOST_PATH to the dotnet it runs on. Without it, the
			// "dotnet" found on PATH starts the server.
			var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
			start.ArgumentList.Add("--urls");
			// Port 0 lets the OS pick a free port. The port it picked is only known from the
			// server's "Now listening on: " line.
			start.ArgumentList.Add("http://127.0.0.1:0");
			var listening = new TaskCompletionSource<string>();
			m_Server = Process.Start(start);
			m_Server.OutputDataReceived += (sender, e) =>
			{
				if (e.Data != null && e.Data.Contains("Now listening on: "))
					listening.TrySetResult(e.Data.Substring(e.Data.IndexOf("http", StringComparison.Ordinal)).Trim().TrimEnd('/') + "/");
			};
			// The error stream is read and dropped so a full pipe cannot stall the server.
			m_Server.ErrorDataReceived += (sender, e) => { };
			m_Server.BeginOutputReadLine();
			m_Server.BeginErrorReadLine();
			try
			{
				if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
					throw new InvalidOperationException("The server stand-in did not start");
				serverUrl = listening.Task.Result;

				// As the Login scene's file does for port 5080: the prefab's WebConfig fields
				WebConfig config = Resources.Load<GameObject>("App/AppServices").GetComponent<WebConfig>();
				foreach (string field in new[] { "m_WebHostUrl", "m_DevHostUrl" })
					typeof(WebConfig).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, serverUrl);

				Restart();
				LogIn(Admin, AdminPassword);
			}
			catch
			{
				// Kills the whole process tree, so a failed start leaves no server running behind
				// the failed fixture.
				m_Server.Kill(true);
				throw;
			}
		}

		public void Dispose()
		{
			try
			{
				// The app goes back to scene Login with nobody logged in before the server dies.
				// The finally kills the server even if this throws.
				Restart();
			}
			finally
			{
				m_Server.Kill(true);
				m_Server.Dispose();
			}
		}

		#region The app

		// Runs a typed command of the host (tree, set, click, call, wait) and returns what it prints
		public static string Run(string command)
		{
			return Commands.Execute(command);
		}

		// The first active component of the type in the scene, e.g. a dialog; null if none shows
		public static T Shown<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		// Runs frames until the app has nothing left to do
		public static void Idle()
		{
			Assert.True(Player.RunUntilIdle(), "Still busy; the screen:\n" + Run("tree"));
		}

		// The logged-in user's prefs in metres, as the old Options tab's Metric toggle leaves them, until disposed
		public static IDisposable Metric()
		{
			Data.Json.UserPrefs prefs = UserProfile.currentUser.userPrefs;
			bool useMetric = prefs.useMetric;
			prefs.useMetric = true;
			return new CurrentUser.Restore(() => prefs.useMetric = useMetric);
		}

		// The toggles of the new UI's selector bar, by section
		private static readonly string[] s_Sections = { "Home", "Facilities", "Fleet", "Aircraft", "Obstacles", "Utilities", "Reports", "Forecaster", "UserGuide", "Options", "Admin" };

		// Switches the new UI's section (0 home ... 10 admin): clicks its toggle in the selector bar
		public static void OpenSection(int index)
		{
			Run("click PanelLeftAndCentralPanels/PanelExpandedTabSelectorIcons/" + s_Sections[index]);
			Idle();
		}

		// Opens or closes an older tab (MainMenu/...Tab): clicks its button (MainMenu/...Tab/TabButton)
		public static void ToggleOldTab(string tab)
		{
			Run("click MainMenu/" + Path.GetFileName(tab) + "/TabButton");
			Idle();
		}

		// The text that a label or an input field shows
		public static string Text(string path)
		{
			GameObject go = Commands.Find(path);
			// Tries an input field, then a TMP label, then a legacy Text. It throws if the object
			// has none of them.
			return go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<UnityEngine.UI.Text>().text;
		}

		// The labels of a list's rows
		public static string[] Labels(string list)
		{
			return Commands.Find(list).GetComponent<ListBox>().GetItems().Select(item => item._textLabel.text).ToArray();
		}

		// Picks the row of the list that shows the label
		public static void PickRow(string list, string label)
		{
			// A label not in the list gives index -1, which is passed on as it is.
			Run("call " + list + " ListBox.set_selectedIndex " + Array.IndexOf(Labels(list), label));
			Idle();
		}

		// The errors and exceptions that the app logs while the action runs
		public static List<string> ErrorsDuring(Action action)
		{
			var errors = new List<string>();
			Application.LogCallback log = (condition, stackTrace, type) =>
			{
				if (type == LogType.Error || type == LogType.Exception)
					errors.Add(condition + "\n" + stackTrace);
			};
			Application.logMessageReceived += log;
			try
			{
				action();
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			return errors;
		}

		public static void WaitFor(Func<bool> condition, float seconds = 30f)
		{
			Assert.True(Player.RunUntil(condition, seconds), "Waited in vain; the screen:\n" + Run("tree"));
		}

		// Logged in, scene Login gone, the player running
		public bool mainIsUp
		{
			get { return !Player.hasQuit && UserProfile.currentUser.userPrefs != null && Shown<LoginController>() == null; }
		}

		// Starts the app afresh on scene Login, as a user starting it again (after a quit, or on another platform);
		// nobody is logged in in a new process
		public void Restart()
		{
			// Cleared first, so a failed login makes the next AtMain start afresh.
			m_LoggedInAs = null;
			UserProfile.currentUser.LogOut();
			Player.Start("Login");
			Player.RunFrame();
		}

		// Types the user name and password into the login form and clicks Log In, then runs frames until the
		// app shows something to answer (a dialog) or scene Main is up
		public void SubmitLogin(string userName, string password)
		{
			Run("set Login/UserName \"" + userName + "\"");
			Run("set Login/Password \"" + password + "\"");
			Run("click Login/LogIn");
			WaitForAnswerOrMain();
		}

		public void WaitForAnswerOrMain()
		{
			// This frame lets a dialog that was just answered close. Without it, the still open
			// dialog would end the wait at once.
			Player.RunFrame();
			WaitFor(() => mainIsUp || Shown<InfoDialog>() || Shown<UserInboxDialog>() || Shown<UserAliasDialog>() || Shown<SupervisorDialog>());
		}

		// Logs in through the login screen, then answers the start's dialogs until Main is up
		public void LogIn(string userName, string password)
		{
			SubmitLogin(userName, password);
			AnswerUntilMain();
			m_LoggedInAs = userName;
		}

		// Closes the inbox and takes the first alias and org until Main is up and done with its first requests
		public void AnswerUntilMain()
		{
			while (!mainIsUp)
			{
				// Any screen other than these three fails the test, so the loop cannot spin
				// forever.
				if (Shown<UserInboxDialog>())
					Run("call UserInboxDialog(Clone) UserInboxDialog.OnClick_Button");
				else if (Shown<UserAliasDialog>())
					Run("click UserAliasDialog(Clone)/Aliases/m_Container/ListBoxItem(Clone)");
				else if (Shown<SupervisorDialog>())
					Run("click SupervisorDialog(Clone)/Orgs/m_Container/ListBoxItem(Clone)");
				else
					Assert.Fail("The login stopped; the screen:\n" + Run("tree"));
				WaitForAnswerOrMain();
			}
			Assert.True(Player.RunUntilIdle(), "Main stays busy; the screen:\n" + Run("tree"));
		}

		// Scene Main up for the user, no dialog open: as it is, else started afresh and logged in
		public void AtMain(string userName = Admin, string password = AdminPassword)
		{
			// Another user, or an InfoDialog or ConfirmDialog left open, forces a fresh start.
			if (!mainIsUp || m_LoggedInAs != userName || Shown<InfoDialog>() || Shown<ConfirmDialog>())
			{
				Restart();
				LogIn(userName, password);
			}
		}

		#endregion

		#region The server

		// Posts the request to the server's api/v1/<api> as the app does and returns its JSON reply
		public JsonObject Post(string api, object request)
		{
			var content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
			HttpResponseMessage reply = s_Http.PostAsync(serverUrl + "api/v1/" + api, content).Result;
			// Blocks on the reply. The cast throws if the body is not a JSON object.
			return (JsonObject)JsonNode.Parse(reply.Content.ReadAsStringAsync().Result);
		}

		// Whether the server knows the current user's session (any call but login answers -3 when it doesn't)
		public bool HasSession(uint userID, string sessionToken)
		{
			return (int)Post("getSupervisorOrgs.php", new { userID, sessionToken })["error"]["err_numb"] == 1;
		}

		#endregion
	}
}
