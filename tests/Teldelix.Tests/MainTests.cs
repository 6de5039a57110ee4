/*
 * Drives the running app in scene Main through the shared fixture's text commands (click, set,
 * call, tree) and checks what the scene shows against the logged-in user's profile and the
 * server's replies. Each test first calls AtMain to reach scene Main as a user. It then opens
 * sections by index with OpenSection and reads labels, toggle states and active panels back from
 * paths under the left and central panels. Tests in the App collection share one running app, so
 * some tests end back on section 0, and the test that adds an aircraft deletes it and restarts.
 */
using System;
using System.Linq;
using System.Reflection;
using Data.Json;
using Data.User;
using TMPro;
using UnityEngine;
using UnityStandIn;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// J8-J10, J71, J72 (jobs.md) in scene Main: switch sections, the home dashboard, today's operational activity,
	// the user guide, the contact form.
	[Collection(nameof(App))]
	public class MainTests
	{
		/// <summary>
		/// Selector is the expanded menu's toggle group, with one toggle per section; Home is the
		/// dashboard panel that section 0 shows.
		/// </summary>
		private const string Selector = "PanelLeftAndCentralPanels/PanelExpandedTabSelectorIcons", Home = "PanelLeftAndCentralPanels/HomePanels/HomeDashboard";

		/// <summary>
		/// Given by xUnit from the App collection fixture; the same instance serves every test
		/// class in that collection.
		/// </summary>
		private readonly AppFixture m_App;

		public MainTests(AppFixture app)
		{
			m_App = app;
		}

		[Fact]
		public void J8_SectionsSwitchAndASectionWithoutPermissionSaysSo()
		{
			m_App.AtMain();
			Run("click " + Selector + "/Fleet");
			OpenSection(2);
			// Of the lines the tree command prints, exactly one may carry isOn=true, and it must
			// name Fleet, so only one section toggle is on.
			Assert.Contains("Fleet", Assert.Single(Run("tree " + Selector).Split('\n'), line => line.Contains("isOn=true")));
			Assert.False(Commands.Find(Home).activeInHierarchy);
			Assert.True(Commands.Find("PanelLeftAndCentralPanels/Fleet").activeInHierarchy);
			// Tails are sorted on both sides so only which aircraft are listed is compared, not
			// their order.
			Assert.Equal(UserProfile.currentUser.userAircraft.Select(a => a.tail).OrderBy(t => t),
				Labels("PanelLeftAndCentralPanels/Fleet/_listBoxAircraft").OrderBy(t => t));
			OpenSection(0);
			Assert.True(Commands.Find(Home).activeInHierarchy);
			Assert.False(Commands.Find("PanelLeftAndCentralPanels/Fleet").activeInHierarchy);

			// The seeded operator has no Obstacles tab: Home stays, its toggle stays on
			m_App.AtMain("operator", "operator123");
			OpenSection(4);
			// Opening a section the user lacks shows an InfoDialog with this message instead of
			// the section.
			Assert.Equal("stx: You do not have permission to access Obstacles", Shown<InfoDialog>().transform.Find("Message").GetComponent<UnityEngine.UI.Text>().text);
			Assert.False(Commands.Find("PanelLeftAndCentralPanels/Obstacles").activeInHierarchy);
			Assert.True(Commands.Find(Home).activeInHierarchy);
			Assert.Contains("isOn=true", Run("tree " + Selector + "/Home"));
			Assert.Contains("isOn=false", Run("tree " + Selector + "/Obstacles"));
			// Closes the dialog so it does not stay over the scene for later tests in the shared
			// app.
			Run("call InfoDialog(Clone) InfoDialog.OnClick_Button");
		}

		[Fact]
		public void J8_AResizeOfTheMenuElsewhereLetsTheForecasterOpenAfresh()
		{
			const string Forecaster = "PanelLeftAndCentralPanels/Forecaster";
			m_App.AtMain();
			// Picking the first facility gives the Forecaster a selection that the later visit
			// must not keep.
			OpenSection(7);
			Run("click \"" + Forecaster + "/Facilities/m_Container/ListBoxItem(Clone)\"");
			Idle();
			OpenSection(0);
			// The menu is shrunk and expanded again while Home is shown, away from the Forecaster.
			Run("click " + Selector + "/ShrinkMenu");
			Run("click PanelLeftAndCentralPanels/PanelTabSelectorIconsOnly/ExpandMenu");
			OpenSection(7);

			// As on any visit: no facility picked, none drawn
			Assert.DoesNotContain("isOn=true", Run("tree " + Forecaster + "/Facilities"));
			// The first printed line is the container itself; any further line would be something
			// drawn into it, so none may follow.
			Assert.Empty(Run("tree \"" + Forecaster + "/Screen/FacilityRenderer/Consolidated Entity Container\"").Trim().Split('\n').Skip(1));
			OpenSection(0);
		}

		[Fact]
		public void J8_AnOldTabsButtonGetsItsTooltipBackWhenTheTabCloses()
		{
			m_App.AtMain();
			// Held before toggling so the same component is read after each click.
			var tooltip = Commands.Find("MainMenu/HelpTab/TabButton").GetComponent<UserInterface.Help.TooltipButton>();
			ToggleOldTab("HelpTab");
			// While the tab is open its button offers to close it; closed again, the tooltip
			// returns to Help.
			Assert.Equal("Close Tab", tooltip.TooltipText);
			ToggleOldTab("HelpTab");
			Assert.Equal("Help", tooltip.TooltipText);
		}

		[Fact]
		public void J71_SectionEightShowsTheUserGuide()
		{
			m_App.AtMain();
			OpenSection(8);
			Assert.True(Commands.Find("PanelLeftAndCentralPanels/UserGuide").activeInHierarchy);
			Assert.NotEmpty(Text("PanelLeftAndCentralPanels/UserGuide/Text"));
		}

		[Fact]
		public void J72_TheContactFormWantsEveryFieldThenSends()
		{
			const string Form = "PanelLeftAndCentralPanels/ContactForm";
			m_App.AtMain();
			// As the scene's file does for port 5080: the form-mail stand-in of the server
			typeof(EmailFormController).GetField("formUrl", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(Commands.Find(Form).GetComponent<EmailFormController>(), m_App.serverUrl + "unity/send_form_email.php");
			Run("click " + Form + "/Open");
			// Fills fields 1 to 3 with their own names and leaves Field4 empty.
			for (int i = 1; i <= 3; i++)
				Run("set " + Form + "/Modal/Field" + i + " Field" + i);
			Run("click " + Form + "/Modal/Send");
			Assert.Equal("Please fill in all fields.", Text(Form + "/Modal/Status"));

			Run("set " + Form + "/Modal/Field4 \"The east door sticks.\"");
			Run("click " + Form + "/Modal/Send");
			// The send does not finish at once, so the status is polled until the success text
			// appears.
			WaitFor(() => Text(Form + "/Modal/Status") == "Sent successfully.");
			// After a successful send the message field is cleared.
			Assert.Contains("text=\"\"", Run("tree " + Form + "/Modal/Field4"));
			Run("click " + Form + "/Modal/Close");
			Assert.False(Commands.Find(Form + "/Modal").activeInHierarchy);
		}

		[Fact]
		public void J9_TheDashboardGreetsAndShowsTheFiguresOfTheSeed()
		{
			m_App.AtMain();
			OpenSection(0);
			UserProfile user = UserProfile.currentUser;
			var hangars = user.userFacilities.Where(f => f.type == UserFacility.FacilityType.Hangar).ToList();
			// Every facility that is not a hangar counts as a ramp, so the two lists split all
			// facilities between them.
			var ramps = user.userFacilities.Where(f => f.type != UserFacility.FacilityType.Hangar).ToList();

			Assert.Equal("Hello Admin", Text(Home + "/Greeting"));	// seed: admin's one alias
			// Aircraft counts are rebuilt from the profile with GetAircraftInFacilityOnAnyDate per
			// facility, summed over hangars here and over ramps on the next line.
			Assert.Equal(hangars.Sum(f => user.GetAircraftInFacilityOnAnyDate(f.id).Length).ToString(), Text(Home + "/AircraftInHangars"));
			Assert.Equal(ramps.Sum(f => user.GetAircraftInFacilityOnAnyDate(f.id).Length).ToString(), Text(Home + "/AircraftOnRamps"));
			// Occupancy is the mean of the hangars' area efficiency today with no decimals; e.g.
			// 40 and 80 give "60".
			Assert.Equal((hangars.Sum(f => f.GetAreaEfficiency(DateTime.Today)) / hangars.Count).ToString("F0"), Text(Home + "/Occupancy"));
			// Revenue is today's aircraft revenue summed over all facilities in N0 format, with
			// group separators and no decimals.
			Assert.Equal(user.userFacilities.Sum(f => f.GetAircraftRevenue(DateTime.Today)).ToString("N0"), Text(Home + "/RevenueRunRate"));
			// The move totals come straight from the server's populateDash.php reply for the
			// user's org.
			var moves = m_App.Post("populateDash.php?orgID=" + user.orgID, new { userID = user.userID, sessionToken = user.sessionToken });
			Assert.Equal(moves["currentTotal"].ToString(), Text(Home + "/Moves30Days"));
			Assert.Equal(moves["previousTotal"].ToString(), Text(Home + "/MovesYearAgo"));
		}

		[Fact]
		public void J10_TodaysActivityCountsMovesAndFlagsCapacity()
		{
			m_App.AtMain();
			OpenSection(0);
			UserProfile user = UserProfile.currentUser;
			// An aircraft's arrival or departure is its first one; it counts when it is today
			Func<int, int> today = type => user.userAircraft.Count(a => a.m_Snapshots.Find(s => s.actionType == type)?.date.Date == DateTime.Today);
			// Arrivals are counted from departureStart snapshots and departures from departureEnd
			// ones; an aircraft with no snapshot of that type gives null and is not counted.
			int arrivals = today((int)UserEntitySnapshot.ActionType.departureStart), departures = today((int)UserEntitySnapshot.ActionType.departureEnd);

			// Counts are right-aligned to width 2, e.g. 3 arrivals and 0 departures read " 3
			// Movements Today", " 3 Arrivals", " 0 Departures".
			Assert.Equal(new[] { $"{arrivals + departures,2} Movements Today", $"{arrivals,2} Arrivals", $"{departures,2} Departures" },
				Labels(Home + "/OperationalActivity/Operations"));
			// The Movements list holds one item per arrival or departure counted today.
			Assert.Equal(arrivals + departures, Commands.Find(Home + "/OperationalActivity/Movements").GetComponent<ListBox>().count);
			// Below 50 % is flagged green, 90 % or more orange
			var flagged = user.userFacilities.Select(f => (name: f.nameA + " " + f.nameB, full: f.GetAreaEfficiency(DateTime.Now)))
				.Where(f => f.full < 50 || f.full >= 90).OrderBy(f => f.full >= 90).ThenByDescending(f => f.full).ToList();
			// The Alerts list starts with one item per movement today and the capacity alerts
			// follow, so the movement items are skipped.
			var alerts = Commands.Find(Home + "/OperationalActivity/Alerts").GetComponent<ListBox>().GetItems().Skip(arrivals + departures).ToList();
			// The percentage is right-aligned to width 3 with no decimals, e.g. 7.6 gives "  8%
			// capacity  " followed by the facility's two names joined by a space.
			Assert.Equal(flagged.Select(f => $"{f.full,3:F0}% capacity  {f.name}"), alerts.Select(item => item._textLabel.text));
			Assert.Equal(flagged.Select(f => f.full < 50 ? Color.green : new Color(1, 0.4117647f, 0)), alerts.Select(item => item._textLabel.color));
		}

		[Fact]
		public void J10_ADepartureTodayShowsAfterAnArrivalTodayIntoNoFacility()
		{
			m_App.AtMain();
			// Adds an aircraft with two snapshots today through ForecasterTests; the returned id
			// is kept to delete it at the end.
			uint id = ForecasterTests.AddAircraft(m_App, "N10NF", ForecasterTests.Snapshot(0, "08:00:00", 1, 0), ForecasterTests.Snapshot(0, "15:00:00", 2, 0));
			// Restarting makes the app load the new aircraft from the server.
			m_App.Restart();
			m_App.AtMain();
			OpenSection(0);

			Assert.Contains(Labels(Home + "/OperationalActivity/Alerts"), alert => alert.StartsWith("N10NF    Departs 15:00:00"));
			Assert.Contains("N10NF", Labels(Home + "/OperationalActivity/Movements"));
			UserProfile user = UserProfile.currentUser;
			// Deletes the added aircraft and restarts, so other tests in the shared app see the
			// seed without it.
			m_App.Post("deleteAircraft.php", new { userID = user.userID, sessionToken = user.sessionToken, ids = new[] { id } });
			m_App.Restart();
		}
	}
}
