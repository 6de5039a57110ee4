/*
 * Exercises obstacle editing in the old ObstaclesTab under MainMenu and in the new Obstacles
 * section. It drives the controls with the shared fixture's commands and checks the results
 * against the user's profile and what getUserData.php returns. ServerObstacle looks up one saved
 * obstacle by description, so each test saves under a description it then reads back. Several
 * steps call controller methods by name instead of clicking, and Idle runs the app on after each
 * save before results are read. The last test logs in as the developer, works the outline editor
 * with keys and checks the obstacle type on the server through getAppData.php.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Data;
using Data.Json;
using Data.User;
using UnityEngine;
using UnityStandIn;
using UserInterface.Generic;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// G. Obstacles (jobs.md J47, J49, J51) in the old ObstaclesTab and the new Obstacles section, and the developer's
	// collision-outline editor (J41).
	[Collection(nameof(App))]
	public class ObstacleTests
	{
		/// <summary>
		/// OldTab is the old menu's obstacles tab; Screen is the new section, opened as section 4.
		/// </summary>
		private const string OldTab = "MainMenu/ObstaclesTab", Screen = "PanelLeftAndCentralPanels/Obstacles";

		private readonly AppFixture m_App;

		public ObstacleTests(AppFixture app)
		{
			m_App = app;
		}

		// The obstacles the server holds for the user's org
		private JsonObject ServerObstacle(string description)
		{
			UserProfile user = UserProfile.currentUser;
			JsonObject reply = m_App.Post("getUserData.php", new { userID = user.userID, sessionToken = user.sessionToken, dataToFetch = 4 });
			// dataToFetch = 4 asks for the obstacles; SingleOrDefault gives null when no obstacle
			// has the description and throws when two have it, so descriptions read here must be
			// unique on the server.
			return reply["obstacles"].AsArray().Select(o => o.AsObject()).SingleOrDefault(o => (string)o["description"] == description);
		}

		[Fact]
		public void J47_TheOldTabListsTheObstaclesAndSavesANewOne()
		{
			m_App.AtMain();
			ToggleOldTab(OldTab);
			// The list shows the profile's obstacles by description, in the profile's order.
			Assert.Equal(UserProfile.currentUser.userObstacles.Select(o => o.description), Labels(OldTab + "/m_ListBoxObstacles"));

			Run("click " + OldTab + "/Tabs/New");
			Idle();
			// After New, the same list offers obstacle types, so "Triangle" here picks a type for
			// the new obstacle.
			PickRow(OldTab + "/m_ListBoxObstacles", "Triangle");
			Run("set " + OldTab + "/m_InputDescription Old tab cone");
			Run("set " + OldTab + "/Dimensions/0 4");
			Run("set " + OldTab + "/Dimensions/1 5");
			Run("call " + OldTab + " UserInterface.Tab.ObstaclesTabController.OnValueChanged_InputField");
			Run("call " + OldTab + " UserInterface.Tab.ObstaclesTabController.OnClick_Save");
			Idle();

			// After saving, the tab switches to Existing with the new obstacle selected, and the
			// server holds the Triangle pick as typeID 1.
			Assert.Contains("isOn=true", Run("tree " + OldTab + "/Tabs/Existing"));
			Assert.Equal("Old tab cone", Commands.Find(OldTab + "/m_ListBoxObstacles").GetComponent<ListBox>().selectedItem._textLabel.text);
			Assert.Equal(1, (int)ServerObstacle("Old tab cone")["typeID"]);
			ToggleOldTab(OldTab);
		}

		// The Square's side (its second dimension) is typed in the old tab and in the new screen
		[Fact]
		public void J47_TheSquaresSideIsTypedInTheOldTabAndTheNewScreen()
		{
			m_App.AtMain();
			ToggleOldTab(OldTab);
			Run("click " + OldTab + "/Tabs/New");
			Idle();
			PickRow(OldTab + "/m_ListBoxObstacles", "Square");
			// The side is Dimensions/1 in the old tab, while the new screen below types the same
			// value into Dimensions/2.
			Run("set " + OldTab + "/Dimensions/1 20");
			Run("set " + OldTab + "/m_InputDescription Old square");
			Run("click " + OldTab + "/Save");
			Idle();
			ToggleOldTab(OldTab);

			OpenSection(4);
			Run("click " + Screen + "/CreateNew");
			PickRow(Screen + "/_obstaclesList", "Square");
			Run("set " + Screen + "/Dimensions/2 20");
			Run("set " + Screen + "/_obstacleDescription New square");
			Run("click " + Screen + "/Save");
			Idle();
			// Both records hold 10 then 20: only the side is typed, the first dimension in neither
			// place.
			Assert.Equal(new[] { 10f, 20f }, ServerObstacle("Old square")["dimensions"].AsArray().Select(d => (float)d));
			Assert.Equal(new[] { 10f, 20f }, ServerObstacle("New square")["dimensions"].AsArray().Select(d => (float)d));
			OpenSection(0);
		}

		// Save with no obstacle selected (create mode closed) leaves the screen usable
		[Fact]
		public void J48_SaveAfterCreateModeClosedLeavesTheScreenUsable()
		{
			m_App.AtMain();
			OpenSection(4);
			// The second CreateNew click closes create mode, so Save runs with nothing selected;
			// ErrorsDuring must collect no logged error.
			Assert.Empty(ErrorsDuring(() =>
			{
				Run("click " + Screen + "/CreateNew");
				Run("set " + Screen + "/_obstacleDescription Unsaved cone");
				Run("click " + Screen + "/CreateNew");
				Run("click " + Screen + "/Save");
				Idle();
			}));
			// The nearest CanvasGroup at or above the screen must still take input.
			Assert.True(Commands.Find(Screen).GetComponentInParent<CanvasGroup>().interactable);
			OpenSection(0);
		}

		[Fact]
		public void J51_TheOldTabCopiesAnObstacleIntoTheNewTab()
		{
			m_App.AtMain();
			ToggleOldTab(OldTab);
			PickRow(OldTab + "/m_ListBoxObstacles", "Fuel truck");
			// Copy fills the New tab from the selected obstacle, which the New toggle being on
			// confirms.
			Run("call " + OldTab + " UserInterface.Tab.ObstaclesTabController.OnClick_Copy");
			Idle();

			Assert.Contains("isOn=true", Run("tree " + OldTab + "/Tabs/New"));
			Run("set " + OldTab + "/m_InputDescription Second fuel truck");
			Run("call " + OldTab + " UserInterface.Tab.ObstaclesTabController.OnValueChanged_InputField");
			Run("call " + OldTab + " UserInterface.Tab.ObstaclesTabController.OnClick_Save");
			Idle();

			JsonObject source = ServerObstacle("Fuel truck"), copy = ServerObstacle("Second fuel truck");
			Assert.Equal((int)source["typeID"], (int)copy["typeID"]);
			Assert.Equal(source["dimensions"].AsArray().Select(d => (float)d), copy["dimensions"].AsArray().Select(d => (float)d));
			// The copy keeps the source's type and dimensions but gets a tail of its own.
			Assert.NotEqual((string)source["tail"], (string)copy["tail"]);
			ToggleOldTab(OldTab);
		}

		[Fact]
		public void J47_ANewObstacleSavedBeforeATypeIsPickedKeepsTheLoginWorking()
		{
			m_App.AtMain();
			OpenSection(4);
			Assert.Empty(ErrorsDuring(() =>
			{
				// No type row is picked, so the obstacle is saved without a type and the server
				// stores it as typeID 0.
				Run("call " + Screen + " ObstacleController.OnClickNew");
				Run("set " + Screen + "/_obstacleDescription Untyped cone");
				Run("call " + Screen + " ObstacleController.OnValueChanged_InputField");
				Run("call " + Screen + " ObstacleController.OnClick_Save");
				Idle();
			}));
			Assert.Contains("Untyped cone", Labels(Screen + "/_obstaclesList"));
			Assert.Equal(0, (int)ServerObstacle("Untyped cone")["typeID"]);

			// Started again, the app logs in and lists it
			m_App.Restart();
			// LogIn has to get through with the untyped obstacle among the user's data before the
			// list is checked again.
			m_App.LogIn(Admin, AdminPassword);
			OpenSection(4);
			Assert.Contains("Untyped cone", Labels(Screen + "/_obstaclesList"));
			OpenSection(0);
		}

		[Fact]
		public void J49_BackOnTheScreenANewObstacleIsPlacedIntoAFacility()
		{
			m_App.AtMain();
			OpenSection(4);
			OpenSection(0);
			// Visiting section 4, leaving and coming back puts the screen in the state of a second
			// visit before placing.
			OpenSection(4);
			Run("call " + Screen + " ObstacleController.OnClickNew");
			Run("set " + Screen + "/_obstacleDescription Placed cone");
			Run("call " + Screen + " ObstacleController.OnValueChanged_InputField");
			Run("call " + Screen + " ObstacleController.OnClick_Place");
			// Row 1 of the facilities list is taken to be the profile's facility at index 1.
			UserFacility facility = UserProfile.currentUser.userFacilities[1];
			// Selecting through the ListBox's selectedIndex setter completes the placement started
			// by OnClick_Place.
			Run("call " + Screen + "/_facilitiesList ListBox.set_selectedIndex 1");
			Idle();

			Assert.Contains("text=\"" + facility.nameA + "\"", Run("tree " + Screen + "/_obstacleLocation"));
			// The placement is stored as the obstacle's first snapshot, holding that facility's
			// id.
			Assert.Equal(facility.id, (uint)ServerObstacle("Placed cone")["snapshots"][0]["facilityID"]);
			OpenSection(0);
		}

		[Fact]
		public void J41_TheDeveloperAddsAVertexToAnObstacleTypesOutline()
		{
			m_App.AtMain("developer", "developer123");
			ToggleOldTab(OldTab);
			Run("click " + OldTab + "/Tabs/New");
			Idle();
			// The new obstacle uses type 0, the type whose outline the later checks read on the
			// server.
			PickRow(OldTab + "/m_ListBoxObstacles", AppData.GetObstacleTypeByID(0).name);
			Run("call " + OldTab + " UserInterface.Tab.ObstaclesTabController.OnValueChanged_InputField");
			Run("call " + OldTab + " UserInterface.Tab.ObstaclesTabController.OnClick_Save");
			Idle();

			Transform editor = Commands.Find(OldTab + "/VertexMaker").transform;
			// Reads each handle's anchored position; Vector2 is a value type, so the array keeps
			// the positions as they were when read.
			Vector2[] Handles() => Enumerable.Range(0, editor.childCount).Select(i => ((RectTransform)editor.GetChild(i)).anchoredPosition).ToArray();
			var log = new List<string>();
			// Every logged message is kept so the editor's save message can be found afterwards.
			Application.LogCallback logged = (condition, stackTrace, type) => log.Add(condition);
			Application.logMessageReceived += logged;
			try
			{
				Assert.Empty(ErrorsDuring(() =>
				{
					Run("key LeftShift+Tab");
					Run("key V");
					Vector2[] handles = Handles();
					Run("key S");
					Assert.Equal(handles, Handles());	// the handles stay put while the outline is saved
					Idle();
				}));
			}
			finally
			{
				// Unsubscribed in finally so a failed assertion does not leave the callback adding
				// messages during later tests.
				Application.logMessageReceived -= logged;
			}

			Assert.Contains("VertexMaker: Save successful!", log);
			UserProfile user = UserProfile.currentUser;
			JsonObject type = m_App.Post("getAppData.php", new { userID = user.userID, sessionToken = user.sessionToken })["obstacleTypes"].AsArray().Single(t => (int)t["id"] == 0).AsObject();
			// The server's type 0 must have one collision vertex more than the app's own type 0.
			Assert.Equal(AppData.GetObstacleTypeByID(0).vectors.Length + 1, type["collisionVertices"].AsArray().Count);
			ToggleOldTab(OldTab);
		}
	}
}
