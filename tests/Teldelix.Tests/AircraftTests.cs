/*
 * Aircraft and fleet screens, in the new sections and in the old tabs, are driven through fixture
 * commands, and the result is checked against the user's aircraft as getUserData.php returns them.
 * Some tests create an aircraft through the UI. Others post one straight to addAircraft.php with
 * stays built by Stay, then restart the app and log in again so that it loads the aircraft. Stays
 * compares the server's snapshots as "date time actionType facilityID" strings. All dates are
 * counted from DateTime.Today, so the expected strings are worked out when the test runs. Each
 * test begins at AtMain and ends in section 0 or with the old tab closed.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Data.Json;
using Data.User;
using Lorderen.DateTimePicker;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// E and F. Aircraft and fleet (jobs.md J39-J44) in both generations, with dates typed or picked in the
	// date-time picker (J74).
	[Collection(nameof(App))]
	public class AircraftTests
	{
		private const string Screen = "PanelLeftAndCentralPanels/Aircraft", Details = Screen + "/AircraftDetails",
			Fleet = "PanelLeftAndCentralPanels/Fleet", FleetDetails = Fleet + "/AircraftDetails",
			OldAircraftTab = "MainMenu/AircraftTab", OldFleetTab = "MainMenu/FleetTab";

		private readonly AppFixture m_App;

		public AircraftTests(AppFixture app)
		{
			m_App = app;
		}

		// Opens the first category and make of the type list and clicks the first model
		private static void PickFirstModel(string types)
		{
			// The order matters: the make row is clicked after its category has opened, and the
			// model row after its make. Idle waits only after the third click.
			Run("click " + types + "/m_Container/AircraftCategoryItem(Clone)");
			Run("click " + types + "/m_Container/AircraftMakeItem(Clone)");
			Run("click " + types + "/m_Container/AircraftModelItem(Clone)");
			Idle();
		}

		// Brings the picker up with its button, types the month into its title and picks the month's first day
		private static DateTime PickFirstDay(string button, string picker, DateTime month)
		{
			Run("click " + button);
			Idle();
			// The title is set to the month's full name and four-digit year in the app's
			// configured date format. The quotes keep that two-word text together as one value.
			Run("set " + picker + "/Month/Title \"" + month.ToString("MMMM yyyy", Config.Instance.DateTimeFormat) + "\"");
			Run("call " + picker + "/Month/Items/Item(Clone) Lorderen.DateTimePicker.DateTimeView.Select");
			// Day 1 of the month is returned whatever the picker did, and the tests then compare
			// the fields and the server against it.
			return new DateTime(month.Year, month.Month, 1);
		}

		private JsonObject ServerAircraft(string tail)
		{
			UserProfile user = UserProfile.currentUser;
			JsonObject reply = m_App.Post("getUserData.php", new { userID = user.userID, sessionToken = user.sessionToken, dataToFetch = 8 });
			// Single fails the test when the tail is missing or appears more than once among the
			// user's aircraft.
			return reply["aircraft"].AsArray().Select(a => a.AsObject()).Single(a => (string)a["tail"] == tail);
		}

		private static string Day(int days)
		{
			// Day(-2), for example, is the date two days before today in yyyy-MM-dd, the form in
			// which the server's snapshotDate is compared.
			return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
		}

		private static object Stay(int days, string time, int actionType, uint facilityID)
		{
			// Only one of timeIn and timeOut is filled. Stay(-3, "08:00:00", 1, id) gives timeIn
			// "08:00:00" and an empty timeOut, while Stay(3, "10:00:00", 2, 0) gives an empty
			// timeIn and timeOut "10:00:00". Position and rotation are always zero.
			return new { snapshotDate = Day(days), attime = time, actionType, facilityID, position = new { x = 0, y = 0, z = 0 }, rotation = 0,
				timeIn = actionType == 1 ? time : "", timeOut = actionType == 1 ? "" : time };
		}

		// An aircraft of the first model, stored by the server as another user would, then the app started again to load it
		private void AddAircraftAndRestart(string tail, params object[] snapshots)
		{
			UserProfile user = UserProfile.currentUser;
			var aircraft = new { tail, typeID = Data.AppData.aircraftModels[0].id, inFleet = true, snapshots };
			// The post must answer err_numb 1 before the app is restarted.
			Assert.Equal(1, (int)m_App.Post("addAircraft.php", new { userID = user.userID, sessionToken = user.sessionToken, aircraft = new[] { aircraft } })["error"]["err_numb"]);
			m_App.Restart();
			// After the restart the fixture's admin logs in again, so any screen state from before
			// is gone and the new aircraft comes from the server.
			m_App.LogIn(Admin, AdminPassword);
		}

		// Finds the tail with the fleet screen's search field and clicks its row
		private static void OpenFleetAircraft(string tail)
		{
			OpenSection(2);
			// The search text narrows the list, and the click that follows takes its first row as
			// the searched tail.
			Run("set " + Fleet + "/Search " + tail);
			Idle();
			Run("click " + Fleet + "/_listBoxAircraft/m_Container/ListBoxItem(Clone)");
			Idle();
		}

		private static string[] Stays(JsonObject aircraft)
		{
			// A departure at noon without a facility, for example, reads "<date> 12:00:00 2 0".
			return aircraft["snapshots"].AsArray().Select(s => $"{s["snapshotDate"]} {s["attime"]} {s["actionType"]} {s["facilityID"]}").ToArray();
		}

		[Fact]
		public void J39_AfterATakenTailTheCorrectedTailJoinsTheFleet()
		{
			m_App.AtMain();
			OpenSection(3);
			PickFirstModel(Screen + "/AircraftTypes");
			Run("set " + Details + "/_tail N172SK");
			// The first tail must be refused with an info dialog. After the dialog is closed, the
			// same form adds a second tail, which the server must hold with inFleet true.
			Run("click " + Details + "/AddToFleet");
			Idle();
			Assert.Contains("Aircraft tail already exists.", Run("tree InfoDialog(Clone)/Message"));
			Run("call InfoDialog(Clone) InfoDialog.OnClick_Button");

			Run("set " + Details + "/_tail N39RT");
			Run("click " + Details + "/AddToFleet");
			Idle();
			Assert.True((bool)ServerAircraft("N39RT")["inFleet"]);
			OpenSection(0);
		}

		[Fact]
		public void J40_TheAircraftScreenAddsANewAircraftIntoAFacilityOnAPickedDay()
		{
			m_App.AtMain();
			OpenSection(3);
			PickFirstModel(Screen + "/AircraftTypes");
			Run("set " + Details + "/_tail N40NW");
			// Day 1 of the month two months ahead is picked, and _dateIn must then show it with a
			// four-digit year.
			DateTime day = PickFirstDay(Details + "/OpenInPicker", Details + "/InPicker", DateTime.Today.AddMonths(2));
			Assert.Contains(day.ToString("MM-dd-yyyy"), Run("tree " + Details + "/_dateIn"));

			Run("click " + Screen + "/AddToFacility");
			Idle();
			// In this list the row index is one more than the facility's index in userFacilities:
			// index 1 here must give userFacilities[0], as the asserts below check.
			Run("call " + Screen + "/MoveToFacility/Facilities ListBox.set_selectedIndex 1");
			Idle();

			UserFacility facility = UserProfile.currentUser.userFacilities[0];
			Assert.Contains("Future Facility: " + facility.nameA, Run("tree " + Screen + "/Location"));
			// Exactly one arrival (actionType 1) must exist, at that facility's id and on the
			// picked day in yyyy-MM-dd.
			JsonNode arrival = ServerAircraft("N40NW")["snapshots"].AsArray().Single(s => (int)s["actionType"] == 1);
			Assert.Equal(facility.id, (uint)arrival["facilityID"]);
			Assert.Equal(day.ToString("yyyy-MM-dd"), (string)arrival["snapshotDate"]);
			OpenSection(0);
		}

		[Fact]
		public void J40_TheOldTabAddsANewAircraftOnTheDayPickedInItsTwoDigitYearFormat()
		{
			m_App.AtMain();
			ToggleOldTab(OldAircraftTab);
			PickFirstModel(OldAircraftTab + "/AircraftTypes");
			Run("set " + OldAircraftTab + "/Details/m_InputTail N40OT");
			DateTime day = PickFirstDay(OldAircraftTab + "/OpenInPicker", OldAircraftTab + "/InPicker", DateTime.Today.AddMonths(3));
			// The old tab shows a two-digit year. The quote after it anchors the match at the end
			// of the field's text, so a four-digit year would not match.
			Assert.Contains(day.ToString("MM-dd-yy") + "\"", Run("tree " + OldAircraftTab + "/Details/m_InputInDate"));

			Run("click " + OldAircraftTab + "/AddToFacility");
			// Here the old tab's facility list is picked at index 0, and only the arrival's date
			// is checked, not its facility.
			Run("call " + OldAircraftTab + "/m_ListBoxFacilities ListBox.set_selectedIndex 0");
			Idle();

			JsonNode arrival = ServerAircraft("N40OT")["snapshots"].AsArray().Single(s => (int)s["actionType"] == 1);
			Assert.Equal(day.ToString("yyyy-MM-dd"), (string)arrival["snapshotDate"]);
			ToggleOldTab(OldAircraftTab);
		}

		[Fact]
		public void J40_TheAircraftScreenStoresTheOutDateOfAFutureStayAndTheFleetShowsIt()
		{
			m_App.AtMain();
			OpenSection(3);
			PickFirstModel(Screen + "/AircraftTypes");
			DateTime dateIn = DateTime.Today.AddMonths(2), dateOut = dateIn.AddDays(4);
			Run("set " + Details + "/_tail N40NA");
			// The in-date is typed with a four-digit year and the out-date with two. Both must
			// reach the server as yyyy-MM-dd, and "0900" and "1200" must become 09:00:00 and
			// 12:00:00.
			Run("set " + Details + "/_dateIn " + dateIn.ToString("MM-dd-yyyy"));
			Run("set " + Details + "/_timeIn 0900");
			Run("set " + Details + "/_dateOut " + dateOut.ToString("MM-dd-yy"));
			Run("set " + Details + "/_timeOut 1200");
			Run("click " + Screen + "/AddToFacility");
			Idle();
			PickRow(Screen + "/MoveToFacility/Facilities", UserProfile.currentUser.userFacilities[0].nameA);

			string[] stays = Stays(ServerAircraft("N40NA"));
			// The arrival is stored as actionType 1 with facility 0's id. The departure is stored
			// as actionType 2 with facility 0.
			Assert.Contains(dateIn.ToString("yyyy-MM-dd") + " 09:00:00 1 " + UserProfile.currentUser.userFacilities[0].id, stays);
			Assert.Contains(dateOut.ToString("yyyy-MM-dd") + " 12:00:00 2 0", stays);
			OpenFleetAircraft("N40NA");
			// The fleet screen must show both dates with four-digit years, including the one typed
			// with two.
			Assert.Equal(dateIn.ToString("MM-dd-yyyy"), Text(FleetDetails + "/_dateIn"));
			Assert.Equal(dateOut.ToString("MM-dd-yyyy"), Text(FleetDetails + "/_dateOut"));
			OpenSection(0);
		}

		[Fact]
		public void J40_TheAircraftScreenAsksForHHmmWhenANewAircraftsInTimeIsNotInIt()
		{
			m_App.AtMain();
			OpenSection(3);
			PickFirstModel(Screen + "/AircraftTypes");
			Run("set " + Details + "/_tail N40TM");
			Run("set " + Details + "/_dateIn " + DateTime.Today.AddDays(9).ToString("MM-dd-yyyy"));
			// "930" has three digits and is not HHmm. Picking a facility must log no error, and
			// the screen must answer with the format message instead.
			Run("set " + Details + "/_timeIn 930");
			Run("click " + Screen + "/AddToFacility");
			Idle();
			Assert.Empty(ErrorsDuring(() => PickRow(Screen + "/MoveToFacility/Facilities", UserProfile.currentUser.userFacilities[0].nameA)));

			Assert.Equal("Dates and times must be in the format of MM-DD-YYYY and HHMM.", Text("InfoDialog(Clone)/Message"));
			Run("click InfoDialog(Clone)/Button");
			OpenSection(0);
		}

		[Fact]
		public void J40_AnAircraftAddedToTheFleetFirstKeepsTheOutDateOfItsStay()
		{
			m_App.AtMain();
			OpenSection(3);
			PickFirstModel(Screen + "/AircraftTypes");
			Run("set " + Details + "/_tail N40FF");
			// The aircraft joins the fleet first with no dates. The stay is added afterwards
			// through AddToFacility, and its departure must still be stored.
			Run("click " + Details + "/AddToFleet");
			Idle();
			DateTime dateIn = DateTime.Today.AddMonths(2), dateOut = dateIn.AddDays(4);
			Run("set " + Details + "/_dateIn " + dateIn.ToString("MM-dd-yyyy"));
			Run("set " + Details + "/_timeIn 0900");
			Run("set " + Details + "/_dateOut " + dateOut.ToString("MM-dd-yyyy"));
			Run("set " + Details + "/_timeOut 1200");
			Run("click " + Screen + "/AddToFacility");
			Idle();
			PickRow(Screen + "/MoveToFacility/Facilities", UserProfile.currentUser.userFacilities[0].nameA);
			Assert.Contains(dateOut.ToString("yyyy-MM-dd") + " 12:00:00 2 0", Stays(ServerAircraft("N40FF")));
			OpenSection(0);
		}

		[Fact]
		public void J42_TheFleetShowsTheCurrentFacilityOfAnAircraftWithAnEarlierStay()
		{
			m_App.AtMain();
			UserFacility facility = UserProfile.currentUser.userFacilities[0];
			// An arrival 300 days ago, a departure 290 days ago, then an arrival 3 days ago at the
			// same facility: the label, with two spaces after the colon, must name that facility.
			AddAircraftAndRestart("N42ES", Stay(-300, "09:00:00", 1, facility.id), Stay(-290, "17:00:00", 2, 0), Stay(-3, "08:00:00", 1, facility.id));
			OpenSection(2);
			PickRow(Fleet + "/_listBoxAircraft", "N42ES");

			Assert.Contains("Current Facility:  " + facility.nameA + " " + facility.nameB, Run("tree " + Fleet + "/_aircraftCurrentHangarText"));
			OpenSection(0);
		}

		[Fact]
		public void J42_TheFleetShowsTheFacilityThatTheAircraftIsInNowNotItsNextOne()
		{
			m_App.AtMain();
			var facilities = UserProfile.currentUser.userFacilities;
			// Yesterday's arrival is at facilities[2] and tomorrow's at facilities[1]. The label
			// must name facilities[2], so the seeded user needs at least three facilities.
			AddAircraftAndRestart("N42RE", Stay(-1, "14:00:00", 1, facilities[2].id), Stay(1, "09:00:00", 1, facilities[1].id));
			OpenFleetAircraft("N42RE");

			Assert.Equal("Current Facility:  " + facilities[2].nameA + " " + facilities[2].nameB, Text(Fleet + "/_aircraftCurrentHangarText"));
			OpenSection(0);
		}

		[Fact]
		public void J42_TheFleetShowsTheFacilityOfAStayUntilItsCheckOutTime()
		{
			m_App.AtMain();
			UserFacility facility = UserProfile.currentUser.userFacilities[0];
			// The stay is built by hand because Stay fills only one of timeIn and timeOut. This
			// one runs from 00:00 to 23:59 today.
			AddAircraftAndRestart("N42CO", new { snapshotDate = Day(0), attime = "00:00:00", actionType = 1, facilityID = facility.id,
				position = new { x = 0, y = 0, z = 0 }, rotation = 0, timeIn = "00:00:00", timeOut = "23:59:00" });
			OpenFleetAircraft("N42CO");

			Assert.Equal("Current Facility:  " + facility.nameA + " " + facility.nameB, Text(Fleet + "/_aircraftCurrentHangarText"));
			OpenSection(0);
		}

		[Fact]
		public void J43_TheFleetScreenMovesTheArrivalLaterAndStoresTheNewOutDate()
		{
			m_App.AtMain();
			// The arrival is two days ago at 08:00 and the departure in three days at 10:00. The
			// edit moves the arrival to 10:00 and the departure to four days ahead at 12:00.
			AddAircraftAndRestart("N43LT", Stay(-2, "08:00:00", 1, UserProfile.currentUser.userFacilities[0].id), Stay(3, "10:00:00", 2, 0));
			OpenFleetAircraft("N43LT");
			Run("set " + FleetDetails + "/_timeIn 1000");
			Run("set " + FleetDetails + "/_dateOut " + DateTime.Today.AddDays(4).ToString("MM-dd-yyyy"));
			Run("set " + FleetDetails + "/_timeOut 1200");
			Run("click " + FleetDetails + "/Save");
			Idle();

			// The server must then hold exactly these two stays, in this order, with the arrival
			// date unchanged.
			Assert.Equal(new[] { Day(-2) + " 10:00:00 1 " + UserProfile.currentUser.userFacilities[0].id, Day(4) + " 12:00:00 2 0" }, Stays(ServerAircraft("N43LT")));
			OpenSection(0);
		}

		[Fact]
		public void J43_SavingTheFleetDetailsWithoutADateChangeKeepsTheStays()
		{
			m_App.AtMain();
			var facilities = UserProfile.currentUser.userFacilities;
			AddAircraftAndRestart("N43KP", Stay(-300, "09:00:00", 1, facilities[0].id), Stay(-290, "17:00:00", 2, 0),
				Stay(-1, "14:00:00", 1, facilities[2].id), Stay(1, "09:00:00", 1, facilities[1].id));
			// These are the stays before the edit. After saving only a new owner, the array must
			// match them exactly, order included.
			string[] stays = Stays(ServerAircraft("N43KP"));
			OpenFleetAircraft("N43KP");
			Run("set " + FleetDetails + "/_owner \"Summit Leasing\"");
			Run("click " + FleetDetails + "/Save");
			Idle();

			JsonObject saved = ServerAircraft("N43KP");
			Assert.Equal("Summit Leasing", (string)saved["owner"]);
			Assert.Equal(stays, Stays(saved));
			OpenSection(0);
		}

		[Fact]
		public void J43_TheOldFleetTabMovesTheCurrentArrivalAndKeepsLastYearsStay()
		{
			m_App.AtMain();
			uint facilityID = UserProfile.currentUser.userFacilities[0].id;
			AddAircraftAndRestart("N43OF", Stay(-300, "09:00:00", 1, facilityID), Stay(-290, "17:00:00", 2, 0), Stay(-3, "08:00:00", 1, facilityID));
			ToggleOldTab(OldFleetTab);
			PickRow(OldFleetTab + "/m_ListBoxAircraft", "N43OF");
			// The old tab must show the latest arrival's date, three days ago, with a two-digit
			// year.
			Assert.Contains(DateTime.Today.AddDays(-3).ToString("MM-dd-yy") + "\"", Run("tree " + OldFleetTab + "/Details/m_InputInDate"));

			Run("set " + OldFleetTab + "/Details/m_InputInTime 1000");
			// No save command is sent: the test expects the new time on the server once the tab
			// has closed.
			ToggleOldTab(OldFleetTab);

			JsonArray stays = ServerAircraft("N43OF")["snapshots"].AsArray();
			// Last year's arrival and departure are checked by date and type, and the recent
			// arrival by its new time.
			Assert.Contains(stays, s => (string)s["snapshotDate"] == Day(-300) && (int)s["actionType"] == 1);
			Assert.Contains(stays, s => (string)s["snapshotDate"] == Day(-290) && (int)s["actionType"] == 2);
			Assert.Contains(stays, s => (string)s["snapshotDate"] == Day(-3) && (string)s["attime"] == "10:00:00");
		}

		[Fact]
		public void J43_AnEditInTheOldFleetTabKeepsTheAircraftsServices()
		{
			m_App.AtMain();
			ToggleOldTab(OldFleetTab);
			PickRow(OldFleetTab + "/m_ListBoxAircraft", "N650GA");	// seed: fuel and cleaning
			Run("set " + OldFleetTab + "/Details/m_InputPurpose Charter");
			ToggleOldTab(OldFleetTab);

			JsonObject saved = ServerAircraft("N650GA");
			Assert.Equal("Charter", (string)saved["purpose"]);
			// Both service flags must still be true after only the purpose was edited.
			Assert.True((bool)saved["cvFUEL"] && (bool)saved["cvCLNG"]);
		}

		[Fact]
		public void J43_TheFleetScreenSavesAnOutDayPickedInItsPicker()
		{
			m_App.AtMain();
			AddAircraftAndRestart("N43FS", Stay(-2, "08:00:00", 1, UserProfile.currentUser.userFacilities[0].id));
			OpenSection(2);
			PickRow(Fleet + "/_listBoxAircraft", "N43FS");
			// The out picker is used one month ahead. _dateOut must show the picked day, and after
			// Save a departure (actionType 2) on that day must exist.
			DateTime day = PickFirstDay(FleetDetails + "/OpenOutPicker", FleetDetails + "/OutPicker", DateTime.Today.AddMonths(1));
			Assert.Contains(day.ToString("MM-dd-yyyy"), Run("tree " + FleetDetails + "/_dateOut"));

			Run("click " + FleetDetails + "/Save");
			Idle();
			Assert.Contains(ServerAircraft("N43FS")["snapshots"].AsArray(), s => (int)s["actionType"] == 2 && (string)s["snapshotDate"] == day.ToString("yyyy-MM-dd"));
			OpenSection(0);
		}

		[Fact]
		public void J41_TheOutlineEditorShowsAHandleOnEachVertex()
		{
			// The test logs in with another account. The same LeftShift+Tab key is sent again at
			// the end, before the tab is closed.
			m_App.AtMain("developer", "developer123");
			ToggleOldTab(OldAircraftTab);
			PickFirstModel(OldAircraftTab + "/AircraftTypes");
			Run("key LeftShift+Tab");
			Idle();

			Transform editor = Commands.Find(OldAircraftTab + "/VertexMaker").transform;
			// Handles are the editor's children whose names end in "(Clone)". At least three are
			// needed, each active in the hierarchy and carrying an Image.
			Transform[] handles = Enumerable.Range(0, editor.childCount).Select(editor.GetChild).Where(t => t.name.EndsWith("(Clone)")).ToArray();
			Assert.True(handles.Length > 2);
			Assert.All(handles, handle => Assert.True(handle.gameObject.activeInHierarchy && handle.GetComponent<Image>() != null));
			Run("key LeftShift+Tab");
			ToggleOldTab(OldAircraftTab);
		}

		[Fact]
		public void J44_TheFleetScreensMoveMenuPutsTheAircraftIntoAnotherFacility()
		{
			m_App.AtMain();
			var facilities = UserProfile.currentUser.userFacilities;
			// The aircraft arrives at facilities[0] two days ago and at facilities[1] yesterday.
			// The move menu must list one row more than the user has facilities.
			AddAircraftAndRestart("N44MV", Stay(-2, "08:00:00", 1, facilities[0].id), Stay(-1, "08:00:00", 1, facilities[1].id));
			OpenSection(2);
			PickRow(Fleet + "/_listBoxAircraft", "N44MV");
			Run("set " + FleetDetails + "/_dateIn " + DateTime.Today.AddDays(5).ToString("MM-dd-yy"));
			Run("set " + FleetDetails + "/_timeIn 0900");
			Run("click " + Fleet + "/Move");
			Idle();
			Assert.Equal(facilities.Count + 1, Commands.Find(Fleet + "/ChangeHangar/Facilities").GetComponent<ListBox>().count);

			// Index 3 picks facilities[2]. After the move only one stay may remain, at that
			// facility and dated five days ahead.
			Run("call " + Fleet + "/ChangeHangar/Facilities ListBox.set_selectedIndex 3");
			Idle();
			JsonNode stay = Assert.Single(ServerAircraft("N44MV")["snapshots"].AsArray());
			Assert.Equal(facilities[2].id, (uint)stay["facilityID"]);
			Assert.Equal(Day(5), (string)stay["snapshotDate"]);

			// A time in another form than HHmm moves it now
			Run("set " + FleetDetails + "/_dateIn " + DateTime.Today.AddDays(5).ToString("MM-dd-yy"));
			Run("set " + FleetDetails + "/_timeIn 930");
			Run("click " + Fleet + "/Move");
			Idle();
			// Index 2 picks facilities[1]. The single stay left must be dated today, not the typed
			// day five days ahead.
			Run("call " + Fleet + "/ChangeHangar/Facilities ListBox.set_selectedIndex 2");
			Idle();
			stay = Assert.Single(ServerAircraft("N44MV")["snapshots"].AsArray());
			Assert.Equal(facilities[1].id, (uint)stay["facilityID"]);
			Assert.Equal(Day(0), (string)stay["snapshotDate"]);
			OpenSection(0);
		}
	}
}
