/*
 * Drives the running app through host commands to create, edit, copy and delete facilities in the
 * new Utilities section and in the old UtilitiesTab. In the new section, names, rate and doors are
 * typed in a separate details panel. Steps go through Do, which issues each command and then waits
 * once for the player to go idle. Results are read back from the server with getFacility.php and
 * flattened by Walls into one string, so a whole hangar outline is checked by one assertion. Each
 * test deletes the facilities it made, through the UI or straight on the server.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Data.Json;
using Data.User;
using UnityStandIn;
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Tab;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// D. Utilities (jobs.md J33-J36): design, copy and delete a facility in the new section and the old UtilitiesTab.
	[Collection(nameof(App))]
	public class UtilitiesTests
	{
		/// <summary>
		/// Panel is the details panel beside the new section; CreateInNew prefixes its commands
		/// with this path.
		/// </summary>
		private const string New = "PanelLeftAndCentralPanels/Utilities", Panel = "PanelLeftAndCentralPanels/UtilitiesRightHangarDimensions", Old = "MainMenu/UtilitiesTab";

		private readonly AppFixture m_App;

		public UtilitiesTests(AppFixture app)
		{
			m_App = app;
		}

		private static void Do(params string[] commands)
		{
			foreach (string command in commands)
				Run(command);
			// The single wait after the whole batch means the commands in it are not separated by
			// idle.
			Assert.True(Player.RunUntilIdle());
		}

		private static void OpenOld()
		{
			// Its button closes the tab when it is open
			if (Commands.Find(Old).GetComponent<TabController>().isOpen)
				Run("call MainMenu Scenes.MainMenuController.OnClick_Tab " + Old);
			// The close above makes this open a fresh tab rather than toggle an open one shut.
			Do("call MainMenu Scenes.MainMenuController.OnClick_Tab " + Old);
		}

		private static ListBox List(string tab)
		{
			return Commands.Find(tab + "/m_ListBoxFacilities").GetComponent<ListBox>();
		}

		// Shape A named "Bay <nameB>", saved in the old tab: the new facility is selected
		private static UserFacility CreateInOld(string nameB)
		{
			Do("call " + Old + " UtilitiesTabController.OnClick_Create", "call " + Old + " UtilitiesTabController.OnClick_FacilityShape 0",
				"set " + Old + "/FacilityTab/NameA Bay", "set " + Old + "/FacilityTab/NameB " + nameB, "click " + Old + "/FacilityTab/Save");
			// After Save the new facility is the list's selected item.
			return (UserFacility)List(Old).selectedItem.userData;
		}

		private static void DeleteInApp(string tab, uint id)
		{
			// Selects the row by the facility's id, asks to delete and confirms the dialog.
			// FindIndex gives -1 when the id is not listed.
			Do("call " + tab + "/m_ListBoxFacilities ListBox.set_selectedIndex " + Array.FindIndex(List(tab).GetItems(), item => ((UserFacility)item.userData).id == id),
				"call " + tab + " UtilitiesTabController.OnClick_Delete", "call ConfirmDialog(Clone) ConfirmDialog.OnClick_Submit");
		}

		private static string Message(UnityEngine.Component dialog)
		{
			return dialog.transform.Find("Message").GetComponent<UnityEngine.UI.Text>().text;
		}

		// The facility as the server holds it now (null when it has none), with its obstacles
		private JsonObject Held(uint id)
		{
			UserProfile user = UserProfile.currentUser;
			JsonObject reply = m_App.Post("getFacility.php", new { userID = user.userID, sessionToken = user.sessionToken, facilityID = id });
			// A reply without facilities, as after a delete, gives null, which the last test
			// asserts.
			return reply["facilities"] != null ? reply : null;
		}

		// A shape A hangar "Bay <nameB>" made in the new section, the panel's commands (paths inside it) run before its Save: its id
		private static uint CreateInNew(string nameB, params string[] panelCommands)
		{
			Do(new[] { "click PanelLeftAndCentralPanels/UtilitiesHangarCampusMenu/Create", "click PanelLeftAndCentralPanels/UtilitiesHangarCampusMenu/Shapes/A",
				"set " + Panel + "/NameA Bay", "set " + Panel + "/NameB " + nameB }.Concat(panelCommands.Select(c => c.Insert(c.IndexOf(' ') + 1, Panel + "/"))).Append("click " + Panel + "/Save").ToArray());
			return ((UserFacility)List(New).selectedItem.userData).id;
		}

		// Each wall as "length:door widths", the main door starred
		private static string Walls(JsonObject held)
		{
			// Walls in server order, joined by |. Each wall is its dimension, a colon, then its
			// door widths in stored order joined by commas. For example, 100:60*|140:20|100:|140:
			// is walls of 100 and 140, with a main door of 60 on the first and a door of 20 on the
			// second.
			return string.Join("|", held["facilities"][0]["segments"].AsArray().Select(s => (double)s["dimension"] + ":" +
				string.Join(",", s["doors"].AsArray().Select(d => (double)d["dimension"] + ((bool)d["isMainDoor"] ? "*" : "")))));
		}

		[Fact]
		public void J33_TheNewSectionCreatesAHangarWithAMainAndAnExtraDoorAndRefusesItsNameTwice()
		{
			m_App.AtMain();
			OpenSection(5);
			// Used twice: the second create with the same name must be refused.
			string[] create = { "call " + New + " UtilitiesTabController.OnClick_Create", "call " + New + " UtilitiesTabController.OnClick_FacilityShape 0",
				"set " + New + "/FacilityTab/Dimensions/0/Input 100", "set " + New + "/FacilityTab/Dimensions/1/Input 140",
				"set " + Panel + "/NameA Bay", "set " + Panel + "/NameB J33" };
			Do(create.Concat(new[] { "set " + Panel + "/Doors/Main/Offset 10", "set " + Panel + "/Doors/Main/Width 60",
				"click " + Panel + "/AddDoor", "set " + Panel + "/Doors/1/Wall B", "set " + Panel + "/Doors/1/Width 20", "click " + Panel + "/Save" }).ToArray());

			ListBoxItem selected = List(New).selectedItem;
			Assert.Equal("Bay J33", selected._textLabel.text + " " + selected.transform.Find("_textSubLabel").GetComponent<TMPro.TMP_Text>().text);
			uint id = ((UserFacility)selected.userData).id;
			// Shape A with inputs 100 and 140 gives four walls alternating 100 and 140, with the
			// 60 main door on the first and the 20 extra door on wall B.
			Assert.Equal("100:60*|140:20|100:|140:", Walls(Held(id)));

			Do(create.Append("click " + Panel + "/Save").ToArray());
			// The duplicate save shows the server's refusal in an InfoDialog, which is dismissed
			// before the first hangar is deleted.
			Assert.Equal("stx: Facility name already exists.", Message(Shown<InfoDialog>()));
			Run("call InfoDialog(Clone) InfoDialog.OnClick_Button");
			DeleteInApp(New, id);

			// Leaving the section (its toggle turned off by the group) leaves the UI usable
			OpenSection(0);
			Assert.True(Commands.Find("PanelLeftAndCentralPanels").GetComponent<UnityEngine.CanvasGroup>().interactable);
		}

		// The details panel alone holds names, rate and doors: a wall typed after them keeps them
		[Fact]
		public void J34_TheNewSectionKeepsThePanelsNameRateAndDoorWhenAWallChangesAfterThem()
		{
			m_App.AtMain();
			OpenSection(5);
			// The dimensions are typed last, after the names, rate and main door.
			Do("click PanelLeftAndCentralPanels/UtilitiesHangarCampusMenu/Create", "click PanelLeftAndCentralPanels/UtilitiesHangarCampusMenu/Shapes/A",
				"set " + Panel + "/NameA Bay", "set " + Panel + "/NameB Order33", "set " + Panel + "/Rate 2.5",
				"set " + Panel + "/Doors/Main/Offset 10", "set " + Panel + "/Doors/Main/Width 60",
				"set " + New + "/FacilityTab/Dimensions/0/Input 100", "set " + New + "/FacilityTab/Dimensions/1/Input 140", "click " + Panel + "/Save");

			uint id = ((UserFacility)List(New).selectedItem.userData).id;
			JsonNode held = Held(id)["facilities"][0];
			Assert.Equal("Bay Order33 2.5", (string)held["nameA"] + " " + (string)held["nameB"] + " " + (double)held["rate"]);
			Assert.Equal("100:60*|140:|100:|140:", Walls(Held(id)));
			DeleteInApp(New, id);
		}

		// A main door typed after an extra one is a door of its own; an offset of one digit is kept
		[Fact]
		public void J33_TheNewSectionKeepsAMainDoorTypedAfterAnExtraDoor()
		{
			m_App.AtMain();
			OpenSection(5);
			// With no dimensions typed, shape A stays 150 by 200. Both doors end on the first
			// wall, the extra door listed before the main one.
			uint id = CreateInNew("Order", "click AddDoor", "set Doors/Main/Offset 5", "set Doors/Main/Width 60", "set Doors/1/Width 20");
			JsonObject held = Held(id);
			Assert.Equal("150:20,60*|200:|150:|200:", Walls(held));
			// doors[1] is the main door; its offset of 5 is kept.
			Assert.Equal(5, (double)held["facilities"][0]["segments"][0]["doors"][1]["offset"]);
			DeleteInApp(New, id);
		}

		// With no main door, the main door's wall takes the only extra door as the main one; its old row changes and deletes no door
		[Fact]
		public void J33_TheNewSectionMovesTheExtraDoorThatTheMainDoorsWallTakes()
		{
			m_App.AtMain();
			OpenSection(5);
			uint id = 0;
			// The extra door goes to wall B, the main door to wall C, then the extra door is
			// deleted. No error may be logged, and only the 60 main door on the third wall
			// remains.
			Assert.Empty(ErrorsDuring(() => id = CreateInNew("Taken", "click AddDoor", "set Doors/1/Wall B", "set Doors/Main/Wall C",
				"set Doors/1/Width 20", "click Doors/1/Delete", "set Doors/Main/Width 60")));
			Assert.Equal("150:|200:|150:60*|200:", Walls(Held(id)));
			DeleteInApp(New, id);
		}

		// Door sizes typed in metres are kept in feet and shown again in metres
		[Fact]
		public void J33_TheNewSectionKeepsMetricDoorSizesInFeet()
		{
			m_App.AtMain();
			OpenSection(5);
			// The metric setting holds only inside the using block.
			using (Metric())
			{
				// 18 m is 18 / 0.3048 = 59.06 ft and 9 m is 29.53 ft on the server, while the
				// field still shows 18.
				uint id = CreateInNew("Metric", "set Doors/Main/Width 18", "click AddDoor", "set Doors/1/Width 9", "set Doors/1/Wall B");
				Assert.Equal("18", Text(Panel + "/Doors/Main/Width"));
				JsonNode segments = Held(id)["facilities"][0]["segments"];
				Assert.Equal(59.06, Math.Round((double)segments[0]["doors"][0]["dimension"], 2));
				Assert.Equal(29.53, Math.Round((double)segments[1]["doors"][0]["dimension"], 2));
				DeleteInApp(New, id);
			}
		}

		// An extra door whose width was erased goes to its new wall, the main door stays
		[Fact]
		public void J34_TheNewSectionMovesAnExtraDoorWithAnErasedWidth()
		{
			m_App.AtMain();
			OpenSection(5);
			// Width 20 is erased to an empty string before the wall change, yet the door lands on
			// wall B with width 20.
			uint id = CreateInNew("Erased", "set Doors/Main/Width 60", "click AddDoor", "set Doors/1/Width 20", "set Doors/1/Width \"\"", "set Doors/1/Wall B");
			Assert.Equal("150:60*|200:20|150:|200:", Walls(Held(id)));
			DeleteInApp(New, id);
		}

		[Fact]
		public void J34_TheOldTabEditsWallsAndDoors()
		{
			m_App.AtMain();
			OpenOld();
			uint id = CreateInOld("J34").id;

			// selectedIndex 2 and 3 put the doors on the second and third walls, as the result
			// below shows.
			Do("call " + Old + " UtilitiesTabController.OnClick_Edit", "set " + Old + "/FacilityTab/Dimensions/1/Input 180", "set " + Old + "/FacilityTab/SafetyZone 4",
				"call " + Old + "/FacilityTab/Doors/0/Walls ListBox.set_selectedIndex 2", "set " + Old + "/FacilityTab/Doors/0/Width 70",
				"call " + Old + "/FacilityTab/Doors/1/Walls ListBox.set_selectedIndex 3", "set " + Old + "/FacilityTab/Doors/1/Width 12",
				"click " + Old + "/FacilityTab/Save");

			// Shape A's depth stays 150; the first door becomes the main one
			JsonObject held = Held(id);
			Assert.Equal("150:|180:70*|150:12|180:", Walls(held));
			// The safety zone of 4 is applied to every wall.
			Assert.All(held["facilities"][0]["segments"].AsArray(), s => Assert.Equal(4, (double)s["safetyZoneWidth"]));
			DeleteInApp(Old, id);
		}

		[Fact]
		public void J35_TheNewSectionCopiesAFacilityWithItsObstaclesUpToTheLimit()
		{
			m_App.AtMain();
			OpenSection(5);
			UserProfile user = UserProfile.currentUser;
			// The first facility with at least one obstacle now. FindIndex gives -1 when none has
			// one, and the indexing below then throws.
			int source = user.userFacilities.FindIndex(f => user.GetObstaclesInFacility(DateTime.Now, f.id).Length > 0);
			uint sourceID = user.userFacilities[source].id;
			uint[] before = user.userFacilities.Select(f => f.id).ToArray();

			Do("call " + New + "/m_ListBoxFacilities ListBox.set_selectedIndex " + source, "call " + New + " UtilitiesTabController.OnClick_Copy");
			// The copy is the only facility id not present before.
			JsonObject original = Held(sourceID), copy = Held(user.userFacilities.Single(f => !before.Contains(f.id)).id);
			Assert.Equal(Walls(original), Walls(copy));
			// Obstacles are compared by their descriptions in stored order.
			Func<JsonObject, string> obstacles = held => string.Join(",", held["obstacles"].AsArray().Select(o => (string)o["description"]));
			Assert.NotEmpty(obstacles(copy));
			Assert.Equal(obstacles(original), obstacles(copy));

			// Copies until the limit dialog shows, at most 20 more times, so the loop ends even if
			// the dialog never appears.
			for (int i = 0; i < 20 && !Shown<InfoDialog>(); i++)
				Do("call " + New + " UtilitiesTabController.OnClick_Copy");
			Assert.Equal("stx: Exceeded maximum number of facilities.", Message(Shown<InfoDialog>()));
			Run("call InfoDialog(Clone) InfoDialog.OnClick_Button");
			// Deletes on the server every facility that was not there at the start, including the
			// first copy.
			m_App.Post("deleteFacility.php", new { userID = user.userID, sessionToken = user.sessionToken, ids = user.userFacilities.Select(f => f.id).Except(before) });
			OpenSection(5);
		}

		[Fact]
		public void J36_DeletingAFacilityKeepsAnAircraftOutsideTheFleetThatLeftIt()
		{
			m_App.AtMain();
			OpenOld();
			uint id = CreateInOld("J36 stay").id;
			UserProfile user = UserProfile.currentUser;
			// Snapshot JSON at 10:00:00 on the date a given number of days from today, with the
			// given facility and actionType.
			JsonObject Stay(int day, uint facilityID, int actionType) => new JsonObject { ["snapshotDate"] = DateTime.Today.AddDays(day).ToString("yyyy-MM-dd"), ["attime"] = "10:00:00",
				["actionType"] = actionType, ["facilityID"] = facilityID, ["position"] = new JsonObject { ["x"] = 0, ["y"] = 0, ["z"] = 0 }, ["rotation"] = 0 };
			// An aircraft outside the fleet, in the new facility tomorrow and with facility 0
			// three days on.
			var aircraft = new JsonObject { ["tail"] = "N36OUT", ["typeID"] = 1, ["inFleet"] = false, ["snapshots"] = new JsonArray(Stay(1, id, 1), Stay(3, 0, 2)) };
			m_App.Post("addAircraft.php", new JsonObject { ["userID"] = user.userID, ["sessionToken"] = user.sessionToken, ["aircraft"] = new JsonArray(aircraft) });

			DeleteInApp(Old, id);
			JsonObject held = m_App.Post("getUserData.php", new { userID = user.userID, sessionToken = user.sessionToken, dataToFetch = 8 });
			// The aircraft is still held after its facility is gone.
			Assert.Contains(held["aircraft"].AsArray(), a => (string)a["tail"] == "N36OUT");
		}

		[Fact]
		public void J36_TheOldTabDeletesAFacilityAfterItsConfirm()
		{
			m_App.AtMain();
			OpenOld();
			uint id = CreateInOld("J36").id;

			Do("call " + Old + " UtilitiesTabController.OnClick_Delete");
			// The delete waits for the ConfirmDialog; only its Submit removes the facility from
			// the list and the server.
			Assert.Equal("Are you sure you want to delete this facility?", Message(Shown<ConfirmDialog>()));
			Do("call ConfirmDialog(Clone) ConfirmDialog.OnClick_Submit");
			Assert.DoesNotContain(List(Old).GetItems(), item => ((UserFacility)item.userData).id == id);
			Assert.Null(Held(id));
		}
	}
}
