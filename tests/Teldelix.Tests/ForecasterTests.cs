/*
 * Drives the running app through its forecaster by scripted clicks, drags and method calls,
 * checking the Gantt's rows and bars, the date strip, the actions menu's change-hangar and remove
 * toggles, the areas in the details panel and the opening of a child facility. Tests that need
 * their own data first post aircraft or facilities to the server with AddAircraft or AddFacility,
 * using stays built by Snapshot, and then open the forecaster on the first facility of the list.
 * Each such test ends with DeleteAndRestart, which removes what it posted and brings the app back
 * to Main, so the next test in the shared App collection starts from what the server holds.
 */
using System;
using System.Globalization;
using System.Linq;
using Data.Json;
using Data.User;
using TMPro;
using UnityStandIn;
using UserInterface.Generic;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// I. The forecaster (jobs.md J59, and its versions of J15, J20, J22 and J32): the Gantt by day, its date strip,
	// moving or removing an aircraft, the facility's details and opening a child facility from the actions menu.
	[Collection(nameof(App))]
	public class ForecasterTests
	{
		/// <summary>
		/// Scene paths joined with '/', which Run and Commands.Find resolve; Gantt, Renderer and
		/// Menu all sit under Forecaster, so moving the forecaster in the scene means changing only
		/// Forecaster.
		/// </summary>
		private const string Forecaster = "PanelLeftAndCentralPanels/Forecaster", Gantt = Forecaster + "/Gantt",
			Renderer = Forecaster + "/Screen/FacilityRenderer", Menu = Forecaster + "/ActionsMenu";

		/// <summary>
		/// The fixture xUnit shares with every class of the App collection; tests post to the
		/// server and restart the app through it.
		/// </summary>
		private readonly AppFixture m_App;

		public ForecasterTests(AppFixture app)
		{
			m_App = app;
		}

		// A snapshot as the server keeps it: the day from today, the time, arrival (1) or departure (2), the facility
		internal static object Snapshot(int day, string time, int actionType, uint facilityID)
		{
			// Only the time field that matches the action type is filled and the other stays
			// empty: Snapshot(-1, "10:00:00", 1, id) gives yesterday's date, timeIn "10:00:00" and
			// timeOut "". Position and rotation are always zero.
			return new
			{
				snapshotDate = DateTime.Today.AddDays(day).ToString("yyyy-MM-dd"), attime = time, actionType, facilityID,
				position = new { x = 0, y = 0, z = 0 }, rotation = 0,
				timeIn = actionType == UserEntity.EnterFacilityActionType ? time : "", timeOut = actionType == UserEntity.ExitFacilityActionType ? time : "",
			};
		}

		// A new aircraft of the org on the server (the app learns of it when it next fetches); its id
		internal static uint AddAircraft(AppFixture app, string tail, params object[] snapshots)
		{
			// The current user's id and session token go with the post, so a test must have logged
			// in before adding.
			UserProfile user = UserProfile.currentUser;
			var aircraft = new { tail, typeID = 1, owner = "Test", status = 0, rate = 1.0, snapshots };
			// The reply's aircraft array holds what was added in the posted order; the first
			// entry's id is cast to uint and later passed to deleteAircraft.php.
			return (uint)app.Post("addAircraft.php", new { userID = user.userID, sessionToken = user.sessionToken, aircraft = new[] { aircraft } })["aircraft"][0]["id"];
		}

		// Adds a 40 by 30 facility without doors on the server: its id
		private uint AddFacility(string nameA, string nameB, int type, params object[] snapshots)
		{
			UserProfile user = UserProfile.currentUser;
			// Four sides of 40, 30, 40 and 30 make the 40 by 30 outline; each side gets an empty
			// door list and no safety zone.
			var segments = new[] { 40, 30, 40, 30 }.Select(dimension => new { id = 0, dimension, safetyZoneWidth = 0, doors = new object[0] });
			var facility = new { nameA, nameB, shape = 0, type, rate = 1.0, segments, snapshots };
			// As in AddAircraft, the first id of the reply's facilities array is the new
			// facility's, later passed to deleteFacility.php.
			return (uint)m_App.Post("addFacility.php", new { userID = user.userID, sessionToken = user.sessionToken, facilities = new[] { facility } })["facilities"][0]["id"];
		}

		// Deletes what the test added on the server and starts the app afresh at Main, so that it holds what the server holds
		private void DeleteAndRestart(string api, params uint[] ids)
		{
			UserProfile user = UserProfile.currentUser;
			// Deletion goes straight to the server, and the restart then drops whatever the app
			// still held of the deleted entities.
			m_App.Post(api, new { userID = user.userID, sessionToken = user.sessionToken, ids });
			m_App.Restart();
			m_App.AtMain();
		}

		// The forecaster open on the first facility of the list
		private static void OpenOnFirstFacility()
		{
			OpenSection(7);
			// With no #n suffix, the path names the first ListBoxItem(Clone) in the container.
			Run("click \"" + Forecaster + "/Facilities/m_Container/ListBoxItem(Clone)\"");
			Assert.True(Player.RunUntilIdle());
		}

		// Selects the entity's view and opens the actions menu beside it, as a right click on it does
		private static void OpenMenuOn(string view, string type)
		{
			// Calling OnValueChanged_Toggle with true selects the view without a pointer event;
			// the controller's ToggleAircraftActionsMenu then opens the menu, which must be active
			// afterwards.
			Run("call \"" + view + "\" " + type + ".OnValueChanged_Toggle true");
			Run("call \"" + Forecaster + "/Hangar Rendering\" ForecasterHangarController.ToggleAircraftActionsMenu");
			Assert.True(Commands.Find(Menu).activeInHierarchy);
		}

		[Fact]
		public void J59_DraggingTheDateStripMovesTheGanttByDays()
		{
			m_App.AtMain();
			OpenOnFirstFacility();
			// There are 45 day cells, and child 22 is the middle one, with 22 cells on each side;
			// it must show today in MMM dd form.
			Assert.Equal(45, Commands.Find(Gantt + "/Days/Strip").transform.childCount);
			Assert.Equal(DateTime.Today.ToString("MMM dd"), Commands.Find(Gantt + "/Days/Strip").transform.GetChild(22).Find("Date").GetComponent<TMP_Text>().text);
			// The day text is parsed back into a DateTime with the current culture, so the drag's
			// effect is checked by comparing dates and not strings.
			Func<DateTime> shown = () => DateTime.ParseExact(Text(Gantt + "/_currentDayText"), "MMM dd yyyy", CultureInfo.CurrentCulture);
			DateTime before = shown();

			// Dragged to the right, the strip goes back in time
			Run("drag " + Gantt + "/Days/Strip 100 0");
			Assert.True(Player.RunUntilIdle());
			Assert.True(shown() < before);
			// After the move, cell 3's Date shows only the day number of the date the Gantt now
			// shows.
			Assert.Equal(shown().Day.ToString(), Text(Gantt + "/Days/3/Date"));
			Run("click " + Gantt + "/Today");
		}

		[Fact]
		public void J59_TheGanttShowsTheCurrentStayAndEndsItsBarAtAMoveToAnotherFacility()
		{
			m_App.AtMain();
			var facilities = UserProfile.currentUser.userFacilities;
			// A random five-character tag after G keeps this tail apart from other tests'
			// aircraft.
			string tail = "G" + Guid.NewGuid().ToString("N")[..5].ToUpperInvariant();
			// Two stays: one from 370 to 362 days ago at the first facility, and one from ten days
			// ago at the first facility, which ends with an arrival at the second facility two
			// days ahead.
			uint id = AddAircraft(m_App, tail, Snapshot(-370, "09:00:00", 1, facilities[0].id), Snapshot(-362, "17:00:00", 2, 0),
				Snapshot(-10, "08:00:00", 1, facilities[0].id), Snapshot(2, "09:00:00", 1, facilities[1].id));
			OpenOnFirstFacility();

			// Single throws unless exactly one active row among the first 25 shows the tail, so
			// the aircraft must appear exactly once.
			int row = Enumerable.Range(0, 25).Single(r => Commands.Find(Gantt + "/Rows/" + r).activeInHierarchy && Text(Gantt + "/Rows/" + r) == tail);
			Func<int, bool> bar = column => Commands.Find(Gantt + "/Columns/" + column + "/" + row + "/_background").activeInHierarchy;
			// The bar covers column 0 for the current stay but not column 6, which comes after the
			// move two days ahead.
			Assert.True(bar(0));
			Assert.False(bar(6));
			DeleteAndRestart("deleteAircraft.php", id);
		}

		[Fact]
		public void J59_TheGanttShowsAnArrivalLateOnItsLastDayAndKeepsAShortBarsTooltipAndWidth()
		{
			m_App.AtMain();
			uint facilityID = UserProfile.currentUser.userFacilities[0].id;
			// One random tag is shared by three tails; their first letters, A, E and L, set the
			// tails' order.
			string tag = Guid.NewGuid().ToString("N")[..4].ToUpperInvariant(), stay = "L" + tag, shortStay = "A" + tag, late = "E" + tag;
			// A stay from yesterday to eight days ahead, a one-day stay from day 5 to day 6, and
			// an arrival at 23:59 on day 3 that has no departure.
			uint[] ids = { AddAircraft(m_App, stay, Snapshot(-1, "08:00:00", 1, facilityID), Snapshot(8, "08:00:00", 2, 0)),
				AddAircraft(m_App, shortStay, Snapshot(5, "10:00:00", 1, facilityID), Snapshot(6, "10:00:00", 2, 0)),
				AddAircraft(m_App, late, Snapshot(3, "23:59:00", 1, facilityID)) };
			OpenOnFirstFacility();
			// Rows are found by the TailText their TailTextPointerEvents hold, not by the text
			// they show.
			Func<string, int> row = tail => Enumerable.Range(0, 25).Single(r => Commands.Find(Gantt + "/Rows/" + r).activeInHierarchy
				&& Commands.Find(Gantt + "/Rows/" + r).GetComponent<UserInterface.Help.TailTextPointerEvents>().TailText == tail);
			// The late arrival's row still shows its full tail as text.
			Assert.Equal(late, Text(Gantt + "/Rows/" + row(late)));

			// Two days on, the short stay comes into view on the first row (the tails' order), which held a long stay; a day later it stays there
			for (int day = 0; day < 2; day++)
				Run("click " + Gantt + "/Right");
			Assert.True(Player.RunUntilIdle());
			int shortRow = row(shortStay);
			TMP_Text shortText = Commands.Find(Gantt + "/Rows/" + shortRow).GetComponent<TMP_Text>();
			// The short stay's tooltip is enabled.
			Assert.True(shortText.GetComponent<UserInterface.Help.TooltipButton>().enabled);
			// The width is read now and compared after one more day forward: the short stay must
			// keep both its row and its width.
			float width = shortText.rectTransform.rect.width;
			Run("click " + Gantt + "/Right");
			Assert.True(Player.RunUntilIdle());
			Assert.Equal(shortRow, row(shortStay));
			Assert.Equal(width, shortText.rectTransform.rect.width);
			DeleteAndRestart("deleteAircraft.php", ids);
		}

		[Fact]
		public void J15_TheForecasterTriesAMoveOnceHoweverOftenItsHangarListOpened()
		{
			m_App.AtMain();
			string name = "Z" + Guid.NewGuid().ToString("N")[..5].ToUpperInvariant();
			// A random Z name and type 0; with no doors, no aircraft can be moved in.
			uint id = AddFacility(name, "NoDoor", 0);
			// The app is restarted so its facility list includes the new hangar.
			m_App.Restart();
			m_App.AtMain();
			OpenOnFirstFacility();
			OpenMenuOn(Renderer + "/Consolidated Entity Container/N172SK", "AircraftView");

			// The list opens, closes and opens again; the doorless hangar is picked
			for (int click = 0; click < 3; click++)
			{
				Player.RunFrame();
				Run("click " + Menu + "/Toggles/ChangeHangar");
			}
			Player.RunFrame();
			// Labels is zero-based and the #n suffix is one-based, hence the +1: a name third in
			// the list is picked as #3.
			Run("click \"" + Menu + "/ChangeHangar/Facilities/m_Container/ListBoxItem(Clone)#" + (Array.IndexOf(Labels(Menu + "/ChangeHangar/Facilities"), name) + 1) + "\"");
			Assert.Contains("Aircraft will not fit", Text("InfoDialog(Clone)/Message"));
			Run("click InfoDialog(Clone)/Button");
			Player.RunFrame();
			// No second InfoDialog appears after the first is closed, so the move was tried only
			// once even though the list opened twice.
			Assert.Null(Shown<UserInterface.Dialogs.InfoDialog>());
			DeleteAndRestart("deleteFacility.php", id);
		}

		[Fact]
		public void J22_TheForecastersFacilityDetailsShowTheAreasInSquareMetres()
		{
			m_App.AtMain();
			// The areas are read inside the scope that Metric() returns, which ends with the using
			// block.
			using (Metric())
			{
				OpenOnFirstFacility();
				string details = Forecaster + "/DetailsPanels/HangarDetails";
				// Used area plus available area should add up to the facility's whole area.
				float shown = float.Parse(Text(details + "/_areaUsed")) + float.Parse(Text(details + "/_areaAvailable"));
				// GetArea is in square feet; converting it to the user's preferred unit puts both
				// sides in the same unit.
				float area = UserProfile.currentUser.userPrefs.ConvertSquareFeetToPreferredUnit(UserProfile.currentUser.userFacilities[0].GetArea());
				// A tolerance of 1 absorbs the rounding in the shown text.
				Assert.InRange(shown, area - 1, area + 1);
			}
		}

		[Fact]
		public void J20_TheForecasterRemovesAnAircraftAndStaysOpen()
		{
			m_App.AtMain();
			uint facilityID = UserProfile.currentUser.userFacilities[0].id;
			string tail = "R" + Guid.NewGuid().ToString("N")[..5].ToUpperInvariant();
			// An arrival yesterday with no departure, so the aircraft is in the facility now.
			uint id = AddAircraft(m_App, tail, Snapshot(-1, "10:00:00", 1, facilityID));
			OpenOnFirstFacility();
			OpenMenuOn(Renderer + "/Consolidated Entity Container/" + tail, "AircraftView");

			Run("click " + Menu + "/Toggles/Remove");
			Assert.Equal("Confirm:  Remove selected aircraft from hangar?", Shown<UserInterface.Dialogs.ConfirmDialog>().transform.Find("Message").GetComponent<UnityEngine.UI.Text>().text);
			// The submit handler is called directly, as the Submit button would call it.
			Run("call ConfirmDialog(Clone) ConfirmDialog.OnClick_Submit");
			Assert.True(Player.RunUntilIdle());
			// After the removal the Gantt is still up, the menu is closed and the tail is gone
			// from the renderer.
			Assert.True(Commands.Find(Gantt).activeInHierarchy);
			Assert.False(Commands.Find(Menu).activeSelf);
			Assert.DoesNotContain(tail, Run("tree \"" + Renderer + "\""));
			UserProfile user = UserProfile.currentUser;
			// The server's own list of aircraft in the facility must no longer hold the tail.
			var inFacility = m_App.Post("getFacility.php", new { userID = user.userID, sessionToken = user.sessionToken, facilityID })["aircraft"].AsArray();
			Assert.DoesNotContain(inFacility, aircraft => (string)aircraft["tail"] == tail);
			DeleteAndRestart("deleteAircraft.php", id);
		}

		[Fact]
		public void J32_TheForecasterOpensAChildFacilityFromTheMenuAndFromItsRemoveToggle()
		{
			m_App.AtMain();
			UserProfile user = UserProfile.currentUser;
			string name = "C" + Guid.NewGuid().ToString("N")[..5].ToUpperInvariant();
			// A type 1 facility whose snapshot, from yesterday at midnight, puts it inside the
			// first facility, making it that facility's child.
			uint id = AddFacility(name, "Child", 1, Snapshot(-1, "00:00:00", 1, user.userFacilities[0].id));
			m_App.Restart();
			m_App.AtMain();
			// The ListBox is fetched once; later asserts read its selection after each way of
			// opening the child.
			ListBox list = Commands.Find(Forecaster + "/Facilities").GetComponent<ListBox>();

			OpenOnFirstFacility();
			// The child's view is named from nameA, a space and nameB.
			OpenMenuOn(Renderer + "/Facility Container/" + name + " Child", "FacilityView");
			Run("click " + Menu + "/OpenFacility");
			Assert.True(Player.RunUntilIdle());
			Assert.Equal(id, ((UserFacility)list.selectedItem.userData).id);
			Assert.Equal(name, list.selectedItem._textLabel.text);

			// The first facility is opened again so the Remove toggle can be tried from the
			// parent.
			Run("click \"" + Forecaster + "/Facilities/m_Container/ListBoxItem(Clone)\"");
			Assert.True(Player.RunUntilIdle());
			OpenMenuOn(Renderer + "/Facility Container/" + name + " Child", "FacilityView");
			Run("click " + Menu + "/Toggles/Remove");
			Assert.True(Player.RunUntilIdle());
			// On a facility view, Remove opens the child just as OpenFacility does, and the Gantt
			// stays shown.
			Assert.Equal(id, ((UserFacility)list.selectedItem.userData).id);
			Assert.True(Commands.Find(Gantt).activeInHierarchy);
			DeleteAndRestart("deleteFacility.php", id);
		}
	}
}
