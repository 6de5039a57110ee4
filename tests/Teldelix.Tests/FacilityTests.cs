/*
 * Drives the facility screens of both UI generations through the one started app and server. Each
 * test calls AtMain first, so it begins at scene Main for the right user. It then seeds data
 * straight on the server, opens a facility through typed host commands, and checks the screen
 * tree, labels, logged errors and the server's stored data. Seeding builds request JSON with
 * Snapshot, AddFacility and AddAircraft, and Request adds the logged-in user's session. Tests that
 * add facilities log in afresh before opening them, then delete them and log in again. Tests that
 * open the old tab close it before they end.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Data.Json;
using Data.User;
using TMPro;
using UnityEngine;
using UnityStandIn;
using UserInterface.Facility.Timeline;
using UserInterface.Generic;
using UserInterface.Tab;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// C. The facility screen (jobs.md J11-J32), in the old FacilitiesTab and the new Facilities section.
	[Collection(nameof(App))]
	public class FacilityTests
	{
		/// <summary>
		/// Paths in the old tab; OldRows is the facility list's container, whose
		/// DraggableFacilityItem(Clone) rows are clicked and dragged.
		/// </summary>
		private const string OldTab = "MainMenu/FacilitiesTab", OldEntities = OldTab + "/FacilityScreen/FacilityRenderer/Consolidated Entity Container",
			OldRows = OldTab + "/m_ListBoxFacilities/m_Container";
		/// <summary>
		/// Paths in the new Facilities section; Menu is the right-click actions menu, whose Toggles
		/// hold Details and Delete.
		/// </summary>
		private const string New = "PanelLeftAndCentralPanels/Facilities", NewEntities = New + "/FacilityScreen/FacilityRenderer/Consolidated Entity Container",
			Menu = New + "/AircraftActionsMenu";
		/// <summary>
		/// These must match the server's seeded facility ids; lookups by id below, through
		/// GetUserFacilityByID or a list row's userData, fail otherwise.
		/// </summary>
		private const uint Hangar1 = 101, Hangar2 = 102, RampEast = 103;	// seed

		/// <summary>
		/// The collection's single fixture; its app and server outlive each test, which is why
		/// every test starts with AtMain.
		/// </summary>
		private readonly AppFixture m_App;

		public FacilityTests(AppFixture app)
		{
			m_App = app;
		}

		// Opens the old tab afresh (closing it first if a test left it open) on its first facility
		private static void OpenOldTabOnFirstFacility()
		{
			// OnClick_Tab toggles the tab. A tab left open by an earlier test is closed here, so
			// the next call reopens it instead of closing it.
			if (Commands.Find(OldTab).GetComponent<FacilitiesTabController>().isOpen)
				Run("call MainMenu Scenes.MainMenuController.OnClick_Tab " + OldTab);
			Run("call MainMenu Scenes.MainMenuController.OnClick_Tab " + OldTab);
			// Frames run until idle so the reopened tab's rows exist before the click below.
			Assert.True(Player.RunUntilIdle());
			Run("click " + OldRows + "/DraggableFacilityItem(Clone)");
			Assert.True(Player.RunUntilIdle());
		}

		/// <summary>
		/// Needs the tab to be open: OnClick_Tab toggles, so on a closed tab this call would open
		/// it.
		/// </summary>
		private static void CloseOldTab()
		{
			Run("call MainMenu Scenes.MainMenuController.OnClick_Tab " + OldTab);
		}

		// Opens the facility from the new section's hangar or ramp list, fetching it afresh
		private static void OpenNewFacility(uint facilityID)
		{
			// Index 1 is Facilities in the fixture's section list.
			OpenSection(1);
			UserFacility facility = UserProfile.currentUser.GetUserFacilityByID(facilityID);
			// A facility of any type other than Hangar is looked for in the Ramps list.
			string list = New + "/FacilityList/" + (facility.type == UserFacility.FacilityType.Hangar ? "Hangars" : "Ramps");
			int index = Array.FindIndex(Commands.Find(list).GetComponent<ListBox>().GetItems(), item => ((UserFacility)item.userData).id == facilityID);
			// Clearing the selection first makes the next set a real change, so the facility is
			// opened again even if it was already selected.
			Run("call " + list + " ListBox.set_selectedIndex -1");
			Run("call " + list + " ListBox.set_selectedIndex " + index);
			Assert.True(Player.RunUntilIdle());
		}

		// Selects the entity with a click and opens its actions menu with a right click
		private static void OpenActionsMenu(string entity)
		{
			// The left click selects the entity; the right click then opens the actions menu for
			// that selection.
			Run("click \"" + NewEntities + "/" + entity + "\"");
			Run("rclick \"" + NewEntities + "/" + entity + "\"");
			Assert.True(Player.RunUntilIdle());
		}

		private static void OpenAircraftDetails(string tail)
		{
			OpenActionsMenu(tail);
			// Turning the Details toggle on opens the AircraftDetails panel that the J24 tests
			// read and save.
			Run("set " + Menu + "/Toggles/Details true");
			Assert.True(Player.RunUntilIdle());
		}

		/// <summary>
		/// Wraps the fixture's Post: a reply whose err_numb is not 1 fails the test, so callers can
		/// index the reply directly.
		/// </summary>
		private JsonObject Post(string api, object request)
		{
			JsonObject reply = m_App.Post(api, request);
			Assert.Equal(1, (int)reply["error"]["err_numb"]);
			return reply;
		}

		// The user's session and more fields, as a request of the app
		private static JsonObject Request(JsonObject fields)
		{
			// Adds the fields to the object passed in and returns it. The session comes from the
			// app's logged-in user, so seeded data belongs to the same user and org as the screen.
			fields["userID"] = UserProfile.currentUser.userID;
			fields["sessionToken"] = UserProfile.currentUser.sessionToken;
			return fields;
		}

		/// <summary>
		/// Builds one snapshot. day counts from today and hour is whole: day -10 and hour 8 give
		/// the date ten days ago and "08:00:00". timeIn or timeOut repeats that time only when
		/// actionType equals the matching UserEntity constant, else it is empty. The default
		/// position is 0,0.
		/// </summary>
		private static JsonObject Snapshot(uint facilityID, int day, int hour, int actionType, Vector2 position = default)
		{
			string at = $"{hour:00}:00:00";
			return new JsonObject
			{
				["snapshotDate"] = DateTime.Today.AddDays(day).ToString("yyyy-MM-dd"), ["attime"] = at, ["actionType"] = actionType, ["facilityID"] = facilityID,
				["position"] = new JsonObject { ["x"] = position.x, ["y"] = position.y, ["z"] = 0 }, ["rotation"] = 0,
				["timeIn"] = actionType == UserEntity.EnterFacilityActionType ? at : "", ["timeOut"] = actionType == UserEntity.ExitFacilityActionType ? at : "",
			};
		}

		// Adds a rectangular facility without doors to the org on the server with the rate and snapshots given: its id
		private uint AddFacility(string nameA, string nameB, int type, int width, int depth, double rate, params JsonObject[] snapshots)
		{
			// Four segments alternate width and depth as the rectangle's sides: width 100 and
			// depth 80 give 100, 80, 100, 80, each with no safety zone and an empty door list.
			var facility = new JsonObject
			{
				["nameA"] = nameA, ["nameB"] = nameB, ["shape"] = 0, ["type"] = type, ["rate"] = rate,
				["segments"] = new JsonArray(new[] { width, depth, width, depth }.Select(d => (JsonNode)new JsonObject { ["dimension"] = d, ["safetyZoneWidth"] = 0, ["doors"] = new JsonArray() }).ToArray()),
				["snapshots"] = new JsonArray(snapshots),
			};
			// Only one facility is sent, so its id is read from the first entry of the reply's
			// facilities array.
			return (uint)Post("addFacility.php", Request(new JsonObject { ["facilities"] = new JsonArray(facility) }))["facilities"][0]["id"];
		}

		// Adds an aircraft (a Cessna 172) to the org on the server with the snapshots given
		private uint AddAircraft(string tail, int customerType, params JsonObject[] snapshots)
		{
			// typeID 1 is also the type whose bodyLength J27 reads through GetAircraftTypeByID(1).
			var aircraft = new JsonObject { ["tail"] = tail, ["typeID"] = 1, ["customerType"] = customerType, ["snapshots"] = new JsonArray(snapshots) };
			return (uint)Post("addAircraft.php", Request(new JsonObject { ["aircraft"] = new JsonArray(aircraft) }))["aircraft"][0]["id"];
		}

		// What the server holds of the org's facilities (with their background meta) and aircraft
		private JsonObject ServerData()
		{
			return Post("getUserData.php", Request(new JsonObject { ["dataToFetch"] = 2 | 8 }));
		}

		private JsonObject ServerAircraft(uint id)
		{
			// Single fails the test if the id is missing or appears twice.
			return ServerData()["aircraft"].AsArray().Cast<JsonObject>().Single(a => (uint)a["id"] == id);
		}

		private static string[] Keys(JsonNode aircraft)
		{
			// Each snapshot becomes one string of date, time and facility id joined by spaces, so
			// whole snapshot lists compare by value. J24 swaps the time inside such a key, e.g.
			// "14:00:00" for "15:00:00".
			return aircraft["snapshots"].AsArray().Select(s => $"{s["snapshotDate"]} {s["attime"]} {s["facilityID"]}").ToArray();
		}

		[Fact]
		public void J12_TheOldTimelineOpensAtThisHourAndShowsTheFacilityAtAnotherYear()
		{
			m_App.AtMain();
			Assert.Empty(ErrorsDuring(() =>
			{
				OpenOldTabOnFirstFacility();
				Run("set " + OldTab + "/Calendar true");
				Assert.True(Player.RunUntilIdle());
			}));
			TimelineController timeline = Commands.Find(OldTab + "/Timeline").GetComponent<TimelineController>();
			Assert.True(timeline.gameObject.activeInHierarchy);
			// selectedDate is today cut to the whole hour: at 13:47 it is today at 13:00.
			Assert.Equal(DateTime.Now.Date.AddHours(DateTime.Now.Hour), timeline.selectedDate);
			string now = Run("tree \"" + OldEntities + "\"");
			Assert.Contains("N172SK", now);
			Assert.Equal(DateTime.Now.Hour < 16, now.Contains("N350KA"));	// seed: leaves today at 16:00

			// Years/1 is next year, as the assert below checks. By then the seeded departure is
			// past, so N350KA no longer shows.
			Run("click " + OldTab + "/Timeline/Years/1");
			Assert.True(Player.RunUntilIdle());
			Assert.Equal(DateTime.Now.Year + 1, timeline.selectedDate.Year);
			Assert.DoesNotContain("N350KA", Run("tree \"" + OldEntities + "\""));
			CloseOldTab();
		}

		[Fact]
		public void J13_AnObstacleDraggedTodayStillLeavesOnItsLaterMove()
		{
			m_App.AtMain();
			// The cart is in Hangar 1 from ten days ago and in Hangar 2 from five days on. Today's
			// drag must not lose that later move, which next year's view checks.
			var cart = new JsonObject { ["tail"] = "obstJ13", ["typeID"] = 2, ["description"] = "J13 cart", ["dimensions"] = new JsonArray(4, 2, 4, 2),
				["snapshots"] = new JsonArray(Snapshot(Hangar1, -10, 8, 1, new Vector2(40, 30)), Snapshot(Hangar2, 5, 8, 1)) };
			Post("addObstacle.php", Request(new JsonObject { ["obstacles"] = new JsonArray(cart) }));
			OpenOldTabOnFirstFacility();
			Run("drag \"" + OldEntities + "/J13 cart\" 20 0");
			Assert.True(Player.RunUntilIdle());

			Run("set " + OldTab + "/Calendar true");
			Run("click " + OldTab + "/Timeline/Years/1");
			Assert.True(Player.RunUntilIdle());
			Assert.DoesNotContain("J13 cart", Run("tree \"" + OldEntities + "\""));	// in Hangar 2 by then
			CloseOldTab();
		}

		[Fact]
		public void J12_TheOldTimelineKeepsOneMonthAndOneHourOnAndNamesThem()
		{
			m_App.AtMain();
			OpenOldTabOnFirstFacility();
			Run("set " + OldTab + "/Calendar true");
			Run("click " + OldTab + "/Timeline/Years/1");
			Run("click " + OldTab + "/Timeline/Hours/05");
			Run("click " + OldTab + "/Timeline/Months/Mar");	// back at 00:00 on the 1st
			// Picking the month reset the hour, so the hour is picked again: the expected date is
			// next year, March 1st, at 05:00.
			Run("click " + OldTab + "/Timeline/Hours/05");
			Assert.True(Player.RunUntilIdle());

			Assert.Equal(new DateTime(DateTime.Now.Year + 1, 3, 1, 5, 0, 0), Commands.Find(OldTab + "/Timeline").GetComponent<TimelineController>().selectedDate);
			// Reads the label of every toggle that is on in a timeline row, so the asserts require
			// exactly one month and one hour to be on.
			string[] TogglesOn(string row) => Commands.Find(OldTab + "/Timeline/" + row).GetComponentsInChildren<UnityEngine.UI.Toggle>().Where(t => t.isOn).Select(t => Text(OldTab + "/Timeline/" + row + "/" + t.name + "/Label")).ToArray();
			Assert.Equal(new[] { "Mar" }, TogglesOn("Months"));
			Assert.Equal(new[] { "05" }, TogglesOn("Hours"));
			CloseOldTab();
		}

		[Fact]
		public void AClickOnAnEntitySelectsIt()
		{
			m_App.AtMain();
			OpenNewFacility(Hangar1);
			Run("click \"" + NewEntities + "/Tool cabinet\"");	// seed: an obstacle in Hangar 1
			// The selected entity's name shows in the bottom panel's tail text.
			Assert.Equal("Tool cabinet", Text(New + "/BottomPanel/_tailParentText"));
		}

		[Fact]
		public void J14_TheSearchFieldFindsTheFleetAircraftToAddToTheFacility()
		{
			m_App.AtMain();
			uint id = AddAircraft("N14FND", 0, Snapshot(Hangar2, -10, 9, 1), Snapshot(0, -9, 9, 2));
			OpenNewFacility(Hangar2);
			Run("call " + New + "/BottomPanel FacilitiesBottomPanelController.OnClick_AddFromFleet");
			Run("set " + New + "/BottomPanel/Search N14FND");
			Assert.True(Player.RunUntilIdle());
			ListBoxItem[] found = Commands.Find(New + "/BottomPanel/FleetAircraft").GetComponent<ListBox>().GetItems();
			// Assert.Single fails unless the search leaves exactly one fleet row, and that row
			// must read N14FND.
			Assert.Equal("N14FND", Assert.Single(found)._textLabel.text);

			Run("click " + New + "/BottomPanel/FleetAircraft/m_Container/ListBoxItem(Clone)");
			Assert.True(Player.RunUntilIdle());
			Assert.Contains("N14FND", Run("tree \"" + NewEntities + "\""));
			// Adding from the fleet stores a new last snapshot on the server with Hangar 2's id.
			Assert.Equal(Hangar2, (uint)ServerAircraft(id)["snapshots"].AsArray().Last()["facilityID"]);
		}

		[Fact]
		public void J20_RemovingTheSelectedAircraftKeepsTheFacilityOnScreen()
		{
			m_App.AtMain();
			// Aircraft added by earlier tests stay in the shared server's data, so each test
			// places its own at a different point in Hangar 1 (0,-40 here; 30,40 or -30,-40 in
			// others).
			uint id = AddAircraft("N20RMV", 0, Snapshot(Hangar1, -1, 8, 1, new Vector2(0, -40)));
			OpenNewFacility(Hangar1);
			OpenActionsMenu("N20RMV");
			Run("set " + Menu + "/Toggles/Delete true");
			// Delete asks first; the message is compared exactly, double space included.
			Assert.Equal("Confirm:  Remove selected aircraft from hangar?", Text("ConfirmDialog(Clone)/Message"));
			Run("call ConfirmDialog(Clone) ConfirmDialog.OnClick_Submit");
			Assert.True(Player.RunUntilIdle());

			// After removal the section stays open while the actions menu closes.
			Assert.True(Commands.Find(New).activeInHierarchy);
			Assert.False(Commands.Find(Menu).activeInHierarchy);
			Assert.DoesNotContain("N20RMV", Run("tree \"" + NewEntities + "\""));
			// None of the aircraft's stored snapshots may still refer to Hangar 1.
			Assert.DoesNotContain(ServerAircraft(id)["snapshots"].AsArray(), s => (uint)s["facilityID"] == Hangar1);
		}

		[Fact]
		public void J24_TheDetailsShowTheCurrentStay()
		{
			m_App.AtMain();
			// Snapshots in Hangar 1 thirty days ago, at facility 0 twenty-five days ago, and in
			// Hangar 1 again two days ago at 08:00. The details must show the last stay, dated
			// MM-dd-yyyy with the time as HHMM.
			AddAircraft("N24NOW", 0, Snapshot(Hangar1, -30, 10, 1), Snapshot(0, -25, 12, 2), Snapshot(Hangar1, -2, 8, 1, new Vector2(0, 40)));
			OpenNewFacility(Hangar1);
			OpenAircraftDetails("N24NOW");
			Assert.Equal(DateTime.Today.AddDays(-2).ToString("MM-dd-yyyy"), Text(New + "/AircraftDetails/_dateIn"));
			Assert.Equal("0800", Text(New + "/AircraftDetails/_timeIn"));
		}

		[Fact]
		public void J24_SavingTheDetailsKeepsTheCustomerTypeAndTheNextStay()
		{
			m_App.AtMain();
			// customerType 1 must show as "Public". The aircraft is on RampEast from yesterday
			// 14:00 and in Hangar 2 from tomorrow 09:00.
			uint id = AddAircraft("N24SAV", 1, Snapshot(RampEast, -1, 14, 1, new Vector2(100, -50)), Snapshot(Hangar2, 1, 9, 1));
			string[] stays = Keys(ServerAircraft(id));
			OpenNewFacility(RampEast);
			OpenAircraftDetails("N24SAV");
			Assert.Contains("\"Public\"", Run("tree " + New + "/AircraftDetails/CustomerType"));

			// No out date: the arrival moves an hour later, the move to Hangar 2 tomorrow stays
			Run("set " + New + "/AircraftDetails/_timeIn 1500");
			Run("set " + New + "/AircraftDetails/_generalNotes \"Wash before departure\"");
			Run("call " + New + "/AircraftDetails FacilityAircraftDetailsPanel.OnClick_Save");
			Assert.True(Player.RunUntilIdle());
			JsonObject saved = ServerAircraft(id);
			Assert.Equal("Wash before departure", (string)saved["generalNotes"]);
			Assert.Equal(1, (int)saved["customerType"]);
			// Only the first key changes, 14:00:00 to 15:00:00. The second stay's key and
			// customerType 1 stay as they were.
			Assert.Equal(new[] { stays[0].Replace("14:00:00", "15:00:00"), stays[1] }, Keys(saved));
		}

		[Fact]
		public void J24_SavingTheDetailsKeepsTheBufferChargeAndTheStoragePreference()
		{
			m_App.AtMain();
			// Built here instead of with AddAircraft, which sends no chargeForBuffer or
			// storagePref.
			var aircraft = new JsonObject { ["tail"] = "N24BUF", ["typeID"] = 1, ["chargeForBuffer"] = true, ["storagePref"] = 1,
				["snapshots"] = new JsonArray(Snapshot(Hangar1, -1, 8, 1, new Vector2(30, 40))) };
			uint id = (uint)Post("addAircraft.php", Request(new JsonObject { ["aircraft"] = new JsonArray(aircraft) }))["aircraft"][0]["id"];
			OpenNewFacility(Hangar1);
			OpenAircraftDetails("N24BUF");
			// Both stored values must show in the panel before the save, so the save below sends
			// them back unchanged.
			Assert.Contains("isOn=true", Run("tree " + New + "/AircraftDetails/_chargeForBuffer"));
			Assert.Contains("isOn=true", Run("tree " + New + "/AircraftDetails/StoragePref/_hangar"));

			Run("click " + New + "/AircraftDetails/Save");
			Idle();
			JsonObject saved = ServerAircraft(id);
			Assert.True((bool)saved["chargeForBuffer"]);
			Assert.Equal(1, (int)saved["storagePref"]);
		}

		[Fact]
		public void J24_AWordInTheRateOrADurationFieldKeepsItsValueAndTheRestIsSaved()
		{
			m_App.AtMain();
			uint id = AddAircraft("N24TXT", 0, Snapshot(Hangar1, -1, 8, 1, new Vector2(-30, 40)));
			OpenNewFacility(Hangar1);
			OpenAircraftDetails("N24TXT");
			// Words in numeric fields: the save must log no error, store the notes, and leave
			// lastDuration at 0 on the server.
			Run("set " + New + "/AircraftDetails/_rate abc");
			Run("set " + New + "/AircraftDetails/_lastDuration two");
			Run("set " + New + "/AircraftDetails/_generalNotes \"Rate to follow\"");
			Assert.Empty(ErrorsDuring(() =>
			{
				Run("click " + New + "/AircraftDetails/Save");
				Idle();
			}));
			JsonObject saved = ServerAircraft(id);
			Assert.Equal("Rate to follow", (string)saved["generalNotes"]);
			Assert.Equal(0, (int)saved["lastDuration"]);
		}

		[Fact]
		public void J24_AnInDateInAnotherFormatIsRefusedAndTheStayKept()
		{
			m_App.AtMain();
			uint id = AddAircraft("N24FMT", 0, Snapshot(Hangar1, -1, 8, 1, new Vector2(30, -40)));
			string[] stays = Keys(ServerAircraft(id));
			OpenNewFacility(Hangar1);
			OpenAircraftDetails("N24FMT");
			// A yyyy-MM-dd date in a field that expects MM-dd-yyyy. The save is refused with an
			// InfoDialog, and the stored keys must equal those read before.
			Run("set " + New + "/AircraftDetails/_dateIn " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
			Run("click " + New + "/AircraftDetails/Save");
			Idle();
			Assert.Equal("Dates and times must be in the format of MM-DD-YYYY and HHMM.", Text("InfoDialog(Clone)/Message"));
			// Closing the dialog keeps the next test's AtMain from restarting because an
			// InfoDialog is showing.
			Run("click InfoDialog(Clone)/Button");
			Assert.Equal(stays, Keys(ServerAircraft(id)));
		}

		[Fact]
		public void J27_CollisionAvoidanceShowsTheOutlineAndTheContactPointsInBothGenerations()
		{
			m_App.AtMain();
			// GetBounds gives the hangar's rectangle. An aircraft centred on the midpoint of the
			// west wall lies across it, so there are contact points to show.
			Rect walls = UserProfile.currentUser.GetUserFacilityByID(Hangar1).GetBounds();
			AddAircraft("N27CAD", 0, Snapshot(Hangar1, -1, 8, 1, new Vector2(walls.xMin, walls.center.y)));	// across the wall

			OpenNewFacility(Hangar1);
			Run("set " + New + "/TopPanel/CollisionAvoidance true");
			Run("call " + New + "/TopPanel FacilitiesTopPanel.OnClick_Collision");
			Run("click \"" + NewEntities + "/N27CAD\"");
			// One frame lets the selection draw the outline and the contact markers;
			// ContactPoints/0 is the first marker.
			Player.RunFrame();
			Assert.True(Commands.Find(NewEntities + "/N27CAD/m_CollisionOutline").activeInHierarchy);
			Assert.True(Commands.Find(New + "/FacilityScreen/FacilityRenderer/ContactPoints/0").activeInHierarchy);

			// The old tab opens on its first facility, where the same aircraft is looked up by
			// name and its CAD toggle turned on.
			OpenOldTabOnFirstFacility();
			Run("set " + OldTab + "/CAD true");
			Run("click \"" + OldEntities + "/N27CAD\"");
			Player.RunFrame();
			Assert.True(Commands.Find(OldEntities + "/N27CAD/m_CollisionOutline").activeInHierarchy);
			Assert.True(Commands.Find(OldTab + "/FacilityScreen/FacilityRenderer/ContactPoints/0").activeInHierarchy);
			CloseOldTab();
		}

		[Fact]
		public void J27_TheCollisionOutlineCoversTheAircraftImage()
		{
			m_App.AtMain();
			Rect walls = UserProfile.currentUser.GetUserFacilityByID(Hangar1).GetBounds();
			float bodyLength = Data.AppData.GetAircraftTypeByID(1).bodyLength;
			// With walls.xMin 0 and a body length of 28, the centre is at x 6, so an end lying
			// along x reaches -8.
			AddAircraft("N27OUT", 0, Snapshot(Hangar1, -1, 8, 1, new Vector2(walls.xMin + bodyLength / 2 - 8, walls.center.y)));	// 8 ft through the west wall

			OpenOldTabOnFirstFacility();
			Run("set " + OldTab + "/CAD true");
			Run("click \"" + OldEntities + "/N27OUT\"");
			Player.RunFrame();
			Assert.True(Commands.Find(OldTab + "/FacilityScreen/FacilityRenderer/ContactPoints/0").activeInHierarchy);
			CloseOldTab();
		}

		[Fact]
		public void J28_TheOldStatusLegendShowsTheStatusesOnRequest()
		{
			m_App.AtMain();
			OpenOldTabOnFirstFacility();
			// Hidden until Legend is clicked; the first row's label must be the user's first
			// status category name.
			Assert.False(Commands.Find(OldTab + "/StatusLegend").activeInHierarchy);
			Run("click " + OldTab + "/Legend");
			Assert.True(Commands.Find(OldTab + "/StatusLegend").activeInHierarchy);
			Assert.Equal(UserProfile.currentUser.userPrefs.statusCategories[0].statusName, Text(OldTab + "/StatusLegend/0/Label"));
			CloseOldTab();
		}

		[Fact]
		public void J11_TheOldTabOpensAnotherFacilityWhileAnAircraftIsSelected()
		{
			m_App.AtMain();
			AddAircraft("N11SEL", 0, Snapshot(Hangar1, -1, 8, 1, new Vector2(-30, -40)));
			OpenOldTabOnFirstFacility();
			// The aircraft stays selected while the facility changes: this must log no error, show
			// Hangar 2's width in the subtitle and drop N11SEL from the entities.
			Run("click \"" + OldEntities + "/N11SEL\"");
			ListBox list = Commands.Find(OldTab + "/m_ListBoxFacilities").GetComponent<ListBox>();
			Assert.Empty(ErrorsDuring(() =>
			{
				Run("call " + OldTab + "/m_ListBoxFacilities ListBox.set_selectedIndex " + Array.FindIndex(list.GetItems(), item => ((UserFacility)item.userData).id == Hangar2));
				Assert.True(Player.RunUntilIdle());
			}));
			// Width formatted with "0.##": 120 gives "120 x ", 62.5 gives "62.5 x ".
			Assert.StartsWith(UserProfile.currentUser.GetUserFacilityByID(Hangar2).GetWidth().ToString("0.##") + " x ", Text(OldTab + "/m_txtScreenshotSubText"));
			Assert.DoesNotContain("N11SEL", Run("tree \"" + OldEntities + "\""));
			CloseOldTab();
		}

		[Fact]
		public void J11_AFacilityOpenedOverDiscardedChangesShowsItsName()
		{
			// The fixture remembers admin as logged in, so AtMain restarts here as operator, and
			// the next admin test's AtMain restarts again.
			m_App.AtMain("operator", "operator123");
			OpenNewFacility(Hangar1);
			Run("drag \"" + NewEntities + "/Tool cabinet\" 10 0");	// the operator may not write obstacles
			Run("click " + New + "/FacilityList/Hangars/m_Container/ListBoxItem(Clone)#2");
			// Opening another hangar with a pending obstacle change asks to discard it; after
			// Submit the new facility's name must show.
			Assert.EndsWith("Your changes to obstacles will be discarded.", Text("ConfirmDialog(Clone)/Message"));
			Run("click ConfirmDialog(Clone)/Submit");
			Idle();
			Assert.Equal("Hangar 2", Text(New + "/NewFacilities/_facilityScreenName"));
		}

		[Fact]
		public void J29_ABackgroundImageIsUploadedInBothGenerations()
		{
			m_App.AtMain();
			string image = Path.Combine(Path.GetTempPath(), "j29-background.png");
			// An 8 by 8 PNG in the temp folder is the picked file. Its path is fed through
			// Console.In before each upload, and the old reader is restored in finally.
			File.WriteAllBytes(image, new Texture2D(8, 8).EncodeToPNG());
			TextReader stdin = Console.In;
			try
			{
				Assert.Empty(ErrorsDuring(() =>
				{
					OpenNewFacility(Hangar2);
					Console.SetIn(new StringReader(image + "\n"));
					Run("call " + New + "/TopPanel FacilitiesTopPanel.OnClick_ShowAddBackground");
					Run("call " + New + "/FacilityScreen/AddBackgroundDialog(Clone) BackgroundEditMode.OnClick_Save");
					Assert.True(Player.RunUntilIdle());

					OpenOldTabOnFirstFacility();
					Console.SetIn(new StringReader(image + "\n"));
					Run("call " + OldTab + " FacilitiesTabController.OnClick_ShowAddBackground");
					Run("call " + OldTab + "/FacilityScreen/AddBackgroundDialog(Clone) BackgroundEditMode.OnClick_Save");
					Assert.True(Player.RunUntilIdle());
					CloseOldTab();
				}));
			}
			finally
			{
				Console.SetIn(stdin);
			}
			JsonArray backgrounds = ServerData()["facilityBackgroundMeta"].AsArray();
			Assert.Contains(backgrounds, b => (uint)b["facilityID"] == Hangar2);
			// The old tab's upload is expected for userFacilities[0], the facility that tab opens
			// on.
			Assert.Contains(backgrounds, b => (uint)b["facilityID"] == UserProfile.currentUser.userFacilities[0].id);
		}

		[Fact]
		public void J29_ABackgroundSaveThatTheServerRefusesLeavesTheStoredSettings()
		{
			m_App.AtMain();
			string dialog = New + "/FacilityScreen/AddBackgroundDialog(Clone)/EditMode", image = Path.Combine(Path.GetTempPath(), "j29-refused.png");
			File.WriteAllBytes(image, new Texture2D(8, 8).EncodeToPNG());
			TextReader stdin = Console.In;
			try
			{
				OpenNewFacility(RampEast);
				Console.SetIn(new StringReader(image + "\n"));
				Run("click " + New + "/TopPanel/Background");
				Run("click " + dialog + "/Save");
				Idle();
			}
			finally
			{
				Console.SetIn(stdin);
			}
			Post("setFacilityBackground.php", Request(new JsonObject { ["facilityID"] = RampEast, ["delete"] = true }));	// by another user

			// Reopened after the delete on the server: the save with CropToInterior off must get
			// the refusal, and after Cancel the dialog must show the stored setting, still on.
			Run("click " + New + "/TopPanel/Background");
			Run("set " + dialog + "/CropToInterior false");
			Run("click " + dialog + "/Save");
			Idle();
			Assert.EndsWith("No background image has been uploaded for this facility.", Text("InfoDialog(Clone)/Message"));
			Run("click InfoDialog(Clone)/Button");
			Run("click " + dialog + "/Cancel");
			Idle();
			Run("click " + New + "/TopPanel/Background");
			Assert.Contains("isOn=true", Run("tree " + dialog + "/CropToInterior"));
			// Deleting the background through the dialog leaves RampEast without one for later
			// tests.
			Run("click " + dialog + "/Delete");
			Run("click ConfirmDialog(Clone)/Submit");
			Idle();
		}

		[Fact]
		public void J31_AFacilityDraggedIntoAFolderIsCounted()
		{
			m_App.AtMain();
			OpenOldTabOnFirstFacility();
			Run("set " + OldTab + "/FolderName \"J31 Hangars\"");
			Run("click " + OldTab + "/CreateFolder");
			Assert.True(Player.RunUntilIdle());
			GameObject row = Commands.Find(OldRows + "/DraggableFacilityItem(Clone)");
			// Dragging the row onto the new folder puts it inside; the label then counts it as
			// (1).
			Run("drag " + OldRows + "/DraggableFacilityItem(Clone) " + OldRows + "/FacilityFolderItem(Clone)");

			Assert.Equal("J31 Hangars (1)", Text(OldRows + "/FacilityFolderItem(Clone)/labelText"));
			Assert.False(row.activeSelf);	// in the folder, which is closed
			CloseOldTab();
		}

		[Fact]
		public void J22_TheDetailsOfAHangarWithoutAreaShowAnActualRateOfZero()
		{
			m_App.AtMain();
			// Width and depth 0 give an area of zero. The actual rate must still show as 0.00, and
			// the set rate as 2.00. Both are formatted with ToString, so the culture's decimal
			// separator matches.
			uint id = AddFacility("J22", "Empty", 0, 0, 0, 2);
			// A fresh login is needed so that OpenNewFacility can find the new facility by id in
			// the user's data.
			m_App.Restart();
			m_App.LogIn(Admin, AdminPassword);

			Assert.Empty(ErrorsDuring(() => OpenNewFacility(id)));
			Assert.Equal(0m.ToString("F2"), Text(New + "/HangarDetails/_actualRate"));
			Assert.Equal(2.0.ToString("N2"), Text(New + "/HangarDetails/_rate"));
			Post("deleteFacility.php", Request(new JsonObject { ["ids"] = new JsonArray(id) }));
			// Logging in again after the delete leaves the app with only the seed's facilities for
			// later tests.
			m_App.Restart();
			m_App.LogIn(Admin, AdminPassword);
		}

		[Fact]
		public void J32_AChildFacilityOpensFromItsEntity()
		{
			m_App.AtMain();
			uint campus = AddFacility("J32", "Campus", 1, 300, 400, 1);
			// The child hangar has a snapshot inside the campus from yesterday at 00:00, so it
			// shows there as an entity.
			uint child = AddFacility("J32", "Hangar", 0, 100, 80, 1, Snapshot(campus, -1, 0, 1));
			m_App.Restart();
			m_App.LogIn(Admin, AdminPassword);

			// The Delete toggle reads "Open Facility" for a facility; the menu also has an Open Facility button
			foreach (string[] open in new[] { new[] { "set " + Menu + "/Toggles/Delete true" },
				new[] { "call " + Menu + " AircraftActionsMenu.OnClick_OpenFacility" } })
			{
				OpenNewFacility(campus);
				Run("click \"" + New + "/FacilityScreen/FacilityRenderer/Facility Container/J32 Hangar\"");
				Run("rclick \"" + New + "/FacilityScreen/FacilityRenderer/Facility Container/J32 Hangar\"");
				Assert.Equal("Open Facility", Text(Menu + "/Toggles/Delete/Label"));
				Assert.Empty(ErrorsDuring(() =>
				{
					Array.ForEach(open, command => Run(command));
					Assert.True(Player.RunUntilIdle());
				}));
				Assert.Equal("J32 Hangar", Text(New + "/NewFacilities/_facilityScreenName"));
				Assert.Equal(child, ((UserFacility)Commands.Find(New + "/FacilityList/Hangars").GetComponent<ListBox>().selectedItem.userData).id);
			}
			Post("deleteFacility.php", Request(new JsonObject { ["ids"] = new JsonArray(child, campus) }));
			m_App.Restart();
			m_App.LogIn(Admin, AdminPassword);
		}
	}
}
