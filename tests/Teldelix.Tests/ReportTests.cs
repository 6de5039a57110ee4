/*
 * Drives the running app through host commands to check the reports screens in both generations:
 * the Reports section opened by OpenSection and the older ReportsTab toggled from the main menu.
 * Each shared check takes a tab path and builds child paths from it, so the same steps run against
 * both. Every action goes through Run or a ListBox set_selectedIndex call, and Player.RunUntilIdle
 * or Idle must finish before the screen or the server is read. Server state is read back by
 * posting to the app's PHP endpoints with the current user's id and session token. Tests that add
 * aircraft, tows, reports or permissions undo them before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Data.Json;
using Data.Reports;
using Data.User;
using UnityEngine.UI;
using UnityStandIn;
using UserInterface.Generic;
using UserInterface.Tab;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// H. Reports (jobs.md J53, J55, J56) in the new Reports section and the old ReportsTab.
	[Collection(nameof(App))]
	public class ReportTests
	{
		/// <summary>
		/// Root paths of the two generations; every other path is the root plus a child name, such
		/// as NewTab + "/m_ListBoxReport".
		/// </summary>
		private const string NewTab = "PanelLeftAndCentralPanels/Reports", OldTab = "MainMenu/ReportsTab";

		private readonly AppFixture m_App;

		public ReportTests(AppFixture app)
		{
			m_App = app;
		}

		private static void Open(string tab)
		{
			// The new section opens by its section index. The old tab is a toggle, so calling this
			// on an open old tab closes it, and several tests end that way.
			if (tab == NewTab)
				OpenSection(6);
			else
				ToggleOldTab(OldTab);
		}

		// The old tab opened afresh, which fetches the org's data (a test before may have left it open)
		private static void OpenOldTabAfresh()
		{
			// Toggling an open tab closes it, so it is closed first; the second toggle then opens
			// it and makes it fetch again.
			if (Commands.Find(OldTab).GetComponent<ReportsTabController>().isOpen)
				ToggleOldTab(OldTab);
			ToggleOldTab(OldTab);
		}

		private static ListBoxItem[] Items(string list)
		{
			return Commands.Find(list).GetComponent<ListBox>().GetItems();
		}

		private static string[] Labels(ListBoxItem item)
		{
			// Every Text under the item in hierarchy order, which for a report row is its cell
			// labels; this is compared with a table's column labels or a row's labels.
			return item.GetComponentsInChildren<Text>().Select(text => text.text).ToArray();
		}

		// The scheduled-report row of the list that the test works on, named so that host commands reach it
		private static string Row(string tab, Func<UserReport, bool> which)
		{
			// Single throws unless exactly one scheduled report matches, so a Save that added no
			// row or two rows fails here. The rename lets the fixed path below reach the row
			// whatever its clone name.
			Items(tab + "/m_ListBoxReportTypes").Single(item => item.userData is UserReport report && which(report)).name = "TestRow";
			return tab + "/m_ListBoxReportTypes/m_Container/TestRow";
		}

		private JsonArray ServerReports()
		{
			UserProfile user = UserProfile.currentUser;
			// Keeps only the "reports" array of the reply, the scheduled reports as the server
			// holds them.
			return m_App.Post("getUserData.php", new { userID = user.userID, sessionToken = user.sessionToken, dataToFetch = 16 })["reports"].AsArray();
		}

		private void ShowsEveryReportAndFiltersTheEventLog(string tab)
		{
			Open(tab);
			ListBoxItem[] types = Items(tab + "/m_ListBoxReportTypes");
			// One list item per report type; item i's userData is the type id, cast to int below.
			Assert.Equal(ReportDefinitions.GetReportTypes().Count(), types.Length);
			for (int i = 0; i < types.Length; i++)
			{
				// Selection goes through set_selectedIndex, not a click on the item.
				Run("call " + tab + "/m_ListBoxReportTypes ListBox.set_selectedIndex " + i);
				Assert.True(Player.RunUntilIdle());
				// The expected report is built straight from the same definitions. Only the first
				// table's column labels and the total row count are compared, so the list may show
				// more items than rows, but not fewer.
				Report report = ReportDefinitions.GetReport((int)types[i].userData, DateTime.Now, ReportDetail.Partial, "");
				ListBoxItem header = Commands.Find(tab + "/m_ReportHeaderContainer").GetComponentsInChildren<ListBoxItem>().Last();
				Assert.Equal(report.tables[0].columnLabels, Labels(header));
				Assert.True(Items(tab + "/m_ListBoxReport").Length >= report.tables.Sum(table => table.rows.Count));
			}

			// FindIndex gives -1 when no item carries the activity log's id.
			int eventLog = Array.FindIndex(types, item => (int)item.userData == (int)ReportType.ActivityLog);
			Run("call " + tab + "/m_ListBoxReportTypes ListBox.set_selectedIndex " + eventLog);
			Assert.True(Player.RunUntilIdle());
			int unfiltered = Items(tab + "/m_ListBoxReport").Length;
			// The placeholder shows that the filter works on tails. Text typed in lower case comes
			// back in upper case: n650ga shows as N650GA.
			Assert.Equal("Tail", Commands.Find(tab + "/Filter/Placeholder").GetComponent<Text>().text);
			Run("set " + tab + "/Filter n650ga");
			Assert.True(Player.RunUntilIdle());
			Assert.Equal("N650GA", Commands.Find(tab + "/Filter").GetComponent<InputField>().text);
			List<string[]> shown = Items(tab + "/m_ListBoxReport").Select(Labels).ToList();
			Assert.True(shown.Count < unfiltered);
			// Each row of the report built with the same filter must be among the rows shown,
			// compared as whole label arrays.
			foreach (var row in ReportDefinitions.GetReport((int)ReportType.ActivityLog, DateTime.Now, ReportDetail.Partial, "N650GA").tables.SelectMany(table => table.rows))
				Assert.Contains(row.labels, shown);
		}

		// The Scheduled and Regular toggles switch the list; a report type's schedule button adds a row, whose
		// time, format, Save and Delete add, change and delete the scheduled report on the server.
		private void SchedulesChangesAndDeletesAReport(string tab, string scheduledToggle, string regularToggle)
		{
			Open(tab);
			Run("click " + scheduledToggle);
			Assert.True(Player.RunUntilIdle());
			// On the Scheduled list each item's userData is a UserReport, so the list must equal
			// the user's reports in the same order.
			Assert.Equal(UserProfile.currentUser.userReports, Items(tab + "/m_ListBoxReportTypes").Select(item => item.userData));
			Run("click " + regularToggle);
			Assert.True(Player.RunUntilIdle());
			ListBoxItem[] types = Items(tab + "/m_ListBoxReportTypes");
			// On the Regular list userData is the boxed type id, hence the cast to object for
			// Equal.
			Assert.Equal(ReportDefinitions.GetReportTypes().Select(type => (object)type.id), types.Select(item => item.userData));

			// Ids from before the add, so the new report is the one id not among them, whatever
			// ids earlier runs left behind.
			var before = ServerReports().Select(report => (uint)report["id"]).ToList();
			// Without a #index the path reaches the first report type's item, which is why the
			// added report's type is checked against types[0].
			Run("click \"" + tab + "/m_ListBoxReportTypes/m_Container/ReportTypeItem(Clone)/Schedule\"");
			Assert.True(Player.RunUntilIdle());
			// A row not yet saved carries id 0; after Save it is found again by the id the server
			// gave it.
			string row = Row(tab, report => report.id == 0);
			// Time is typed as four digits and stored on the server as the string "0930"; the
			// format button sets outputTypeID.
			Run("set " + row + "/Time 0930");
			Run("click " + row + "/Format/PDF");
			Run("click " + row + "/Save");
			Assert.True(Player.RunUntilIdle());
			JsonNode added = ServerReports().Single(report => !before.Contains((uint)report["id"]));
			uint id = (uint)added["id"];
			Assert.Equal((int)types[0].userData, (int)added["reportTypeID"]);
			Assert.Equal("0930", (string)added["scheduledTime"]);
			Assert.Equal((int)UserReport.OutputType.PDF, (int)added["outputTypeID"]);

			row = Row(tab, report => report.id == id);
			Run("set " + row + "/Time 1015");
			Run("click " + row + "/Format/CSV");
			Run("click " + row + "/Save");
			Assert.True(Player.RunUntilIdle());
			JsonNode changed = ServerReports().Single(report => (uint)report["id"] == id);
			Assert.Equal("1015", (string)changed["scheduledTime"]);
			Assert.Equal((int)UserReport.OutputType.CSV, (int)changed["outputTypeID"]);

			Run("click " + Row(tab, report => report.id == id) + "/Delete");
			Assert.True(Player.RunUntilIdle());
			// Deletion must reach both the server and the on-screen list.
			Assert.DoesNotContain(ServerReports(), report => (uint)report["id"] == id);
			Assert.DoesNotContain(Items(tab + "/m_ListBoxReportTypes"), item => item.userData is UserReport report && report.id == id);
		}

		[Fact]
		public void J53_EveryReportShowsItsTableAndTheEventLogFiltersByTailInBothGenerations()
		{
			m_App.AtMain();
			ShowsEveryReportAndFiltersTheEventLog(NewTab);
			ShowsEveryReportAndFiltersTheEventLog(OldTab);
		}

		[Fact]
		public void J53_MovementScheduleNamesTheFacilityThatAnAircraftLeaves()
		{
			m_App.AtMain();
			UserFacility facility = UserProfile.currentUser.userFacilities[0];
			// A fresh tail for each run, an M followed by the first five hex digits of a new Guid
			// in upper case, so this test's rows can be found by tail whatever earlier runs left.
			string tail = "M" + Guid.NewGuid().ToString("N")[..5].ToUpperInvariant();
			// The aircraft is in the user's first facility, then later has facility 0, so the
			// schedule should show an In row and an Out row that both name that facility.
			uint id = ForecasterTests.AddAircraft(m_App, tail, ForecasterTests.Snapshot(1, "10:00:00", 1, facility.id), ForecasterTests.Snapshot(3, "11:00:00", 2, 0));
			// Reopening the old tab fetches the user's data with the new aircraft before the
			// section shows it.
			OpenOldTabAfresh();
			Open(NewTab);
			ListBoxItem[] types = Items(NewTab + "/m_ListBoxReportTypes");
			Run("call " + NewTab + "/m_ListBoxReportTypes ListBox.set_selectedIndex " + Array.FindIndex(types, item => (int)item.userData == (int)ReportType.AddFunds));
			Assert.True(Player.RunUntilIdle());
			// Movement rows have five labels: date, time, tail, direction and facility, as the
			// next test's row shows. Rows of other lengths are skipped.
			string[][] rows = Items(NewTab + "/m_ListBoxReport").Select(Labels).Where(row => row.Length == 5 && row[2] == tail).ToArray();
			Assert.Equal(new[] { "In", "Out" }, rows.Select(row => row[3]));
			// The facility's name is nameA and nameB joined by one space.
			Assert.All(rows, row => Assert.Equal(facility.nameA + " " + facility.nameB, row[4]));

			UserProfile user = UserProfile.currentUser;
			m_App.Post("deleteAircraft.php", new { userID = user.userID, sessionToken = user.sessionToken, ids = new[] { id } });
			// Toggles the old tab, left open above, closed again.
			Open(OldTab);
		}

		// Without a filter the schedule starts today: a move-in of today shows (it was dropped once its hour had passed)
		[Fact]
		public void J53_MovementScheduleShowsTodaysMovements()
		{
			m_App.AtMain();
			UserFacility facility = UserProfile.currentUser.userFacilities[0];
			string tail = "T" + Guid.NewGuid().ToString("N")[..5].ToUpperInvariant();
			// A single move-in today at 00:00, so its hour has already passed whenever the test
			// runs.
			uint id = ForecasterTests.AddAircraft(m_App, tail, ForecasterTests.Snapshot(0, "00:00:00", 1, facility.id));
			OpenOldTabAfresh();
			OpenSection(0);
			Open(NewTab);
			int schedule = Array.FindIndex(Items(NewTab + "/m_ListBoxReportTypes"), item => (int)item.userData == (int)ReportType.AddFunds);
			// The #n suffix picks the n-th cloned item counted from 1, hence the + 1 on the
			// zero-based index. Unlike set_selectedIndex, this is a real click.
			Run("click \"" + NewTab + "/m_ListBoxReportTypes/m_Container/ReportTypeItem(Clone)#" + (schedule + 1) + "\"");
			Idle();
			string[] row = Assert.Single(Items(NewTab + "/m_ListBoxReport").Select(Labels), labels => labels.Length == 5 && labels[2] == tail);
			// The whole row: today's date as yyyy-MM-dd, 00:00, the tail, In and the facility's
			// two names.
			Assert.Equal(new[] { DateTime.Today.ToString("yyyy-MM-dd"), "00:00", tail, "In", facility.nameA + " " + facility.nameB }, row);

			UserProfile user = UserProfile.currentUser;
			m_App.Post("deleteAircraft.php", new { userID = user.userID, sessionToken = user.sessionToken, ids = new[] { id } });
			Open(OldTab);
			OpenSection(0);
		}

		// A lead's tows that add up to a day or more keep every hour in the total time, on screen and in the CSV
		// (the whole days were dropped)
		[Fact]
		public void J53_J54_TowTotalsOfADayOrMoreKeepTheirDays()
		{
			m_App.AtMain();
			OpenSection(0);
			Open(NewTab);
			UserProfile user = UserProfile.currentUser;
			// The user's tow list as loaded; finally puts it back so later tests see it unchanged.
			List<TowLogRecord> seeded = user.towRecords;
			TowLogRecord Tow(string start, string finish)
			{
				// A JSON round trip copies the first seeded tow, so changing lead and times leaves
				// the seed alone. At least one tow must be seeded.
				TowLogRecord tow = UnityEngine.JsonUtility.FromJson<TowLogRecord>(UnityEngine.JsonUtility.ToJson(seeded[0]));
				tow.lead = "Day Lead";
				tow.start = start;
				tow.finish = finish;
				return tow;
			}
			// The list is replaced through reflection, not by assignment.
			var towRecords = typeof(UserProfile).GetProperty(nameof(UserProfile.towRecords));
			// Two tows of 14 h (06:00 to 20:00) and 12 h 30 (06:00 to 18:30) for one lead add up
			// to 26:30:00, more than a day.
			towRecords.SetValue(user, new List<TowLogRecord> { Tow("2026-05-14 06:00", "2026-05-14 20:00"), Tow("2026-05-15 06:00", "2026-05-15 18:30") });
			string file = Path.Combine(Path.GetTempPath(), "tows-" + Guid.NewGuid().ToString("N") + ".csv");
			TextReader stdin = Console.In;
			try
			{
				int towLog = Array.FindIndex(Items(NewTab + "/m_ListBoxReportTypes"), item => (int)item.userData == (int)ReportType.TowLog);
				Run("click \"" + NewTab + "/m_ListBoxReportTypes/m_Container/ReportTypeItem(Clone)#" + (towLog + 1) + "\"");
				Idle();
				Assert.Equal(2, Items(NewTab + "/m_ListBoxReport").Select(Labels).Count(row => row.Length == 5 && row[2] == "26:30:00"));
				// The save dialog takes its path from standard input, one line per dialog.
				Console.SetIn(new StringReader(file + "\n"));
				Run("click " + NewTab + "/CSV");
				// CSV lines end with the total, the average and the count: 26:30:00 over 2 tows is
				// 13:15:00 each.
				Assert.Equal(2, File.ReadLines(file).Count(line => line.EndsWith(",26:30:00,13:15:00,2")));
			}
			finally
			{
				// Standard input, the tow list and the temp file are restored even when an
				// assertion fails.
				Console.SetIn(stdin);
				towRecords.SetValue(user, seeded);
				File.Delete(file);
			}
			OpenSection(0);
		}

		// J54: after a switch of the Regular/Scheduled tabs no report is chosen, and PDF and CSV take no click (the
		// export threw); once one is chosen, the save dialog's path gets it, in both generations
		[Fact]
		public void J54_ExportWaitsForAChosenReportAndSavesItAsPdfAndCsvInBothGenerations()
		{
			m_App.AtMain();
			// A unique temp folder, removed with everything in it by finally.
			string folder = Path.Combine(Path.GetTempPath(), "j54-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			TextReader stdin = Console.In;
			try
			{
				foreach (string tab in new[] { NewTab, OldTab })
				{
					Open(tab);
					// The toggle group is under RegularScheduled in the new section and under Tabs
					// in the old tab.
					string tabs = tab + (tab == NewTab ? "/RegularScheduled" : "/Tabs");
					// Switching to Scheduled and back to Regular leaves no report chosen.
					Run("set " + tabs + "/Scheduled true");
					Run("set " + tabs + "/Regular true");
					Idle();
					Console.SetIn(new StringReader(Path.Combine(folder, "none.csv") + "\n"));
					// A path is queued in case a dialog reads one. The CSV click must throw
					// ArgumentException and log no error.
					Assert.Empty(ErrorsDuring(() => Assert.Throws<ArgumentException>(() => Run("click " + tab + "/CSV"))));
					Assert.Throws<ArgumentException>(() => Run("click " + tab + "/PDF"));

					Run("click \"" + tab + "/m_ListBoxReportTypes/m_Container/ReportTypeItem(Clone)\"");
					Idle();
					// The file is named after the first path segment, so the two generations write
					// different files.
					string file = Path.Combine(folder, tab.Split('/')[0]);
					// Two lines: the PDF path with its extension, then the CSV path without one.
					// The CSV export adds .csv, as the read below expects.
					Console.SetIn(new StringReader(file + ".pdf\n" + file + "\n"));
					Run("click " + tab + "/PDF");
					Run("click " + tab + "/CSV");
					Assert.True(new FileInfo(file + ".pdf").Length > 0);
					// The first report type's CSV starts with its title line.
					Assert.Equal("Inventory by Facility", File.ReadLines(file + ".csv").First());
				}
			}
			finally
			{
				Console.SetIn(stdin);
				Directory.Delete(folder, true);
			}
		}

		// The section opens on its report types: left on Scheduled, it comes back on Regular, and a report type
		// picked there shows its report (it was read as a scheduled report and threw)
		[Fact]
		public void J53_TheReportsSectionLeftOnScheduledOpensAgainOnItsReportTypes()
		{
			m_App.AtMain();
			Open(NewTab);
			Run("click " + NewTab + "/RegularScheduled/Scheduled");
			OpenSection(0);
			Open(NewTab);
			// Reopened after leaving, the section is back on Regular.
			Assert.True(Commands.Find(NewTab + "/RegularScheduled/Regular").GetComponent<Toggle>().isOn);
			// Picking the first report type must log no error and make PDF clickable.
			Assert.Empty(ErrorsDuring(() => Run("click \"" + NewTab + "/m_ListBoxReportTypes/m_Container/ReportTypeItem(Clone)\"")));
			Idle();
			Assert.True(Commands.Find(NewTab + "/PDF").GetComponent<Button>().interactable);
		}

		// The admin gives the user's permissions, with Tow Log taken away or given back
		private void SetTowLog(string userName, bool granted)
		{
			UserProfile user = UserProfile.currentUser;
			// Finds the target user by userName in the admin data; First throws when there is
			// none.
			JsonNode target = m_App.Post("admin/getAdminData.php", new { userID = user.userID, sessionToken = user.sessionToken })["users"].AsArray().First(u => (string)u["userName"] == userName);
			// OR sets the TowLog bit and AND with its complement clears it. Other bits of stufe
			// stay as they were, so a repeated call changes nothing.
			uint stufe = granted ? (uint)target["stufe"] | (uint)UserPermission.TowLog : (uint)target["stufe"] & ~(uint)UserPermission.TowLog;
			// tabAccess and writeAccess are sent back unchanged, so only stufe moves.
			var request = new { userID = user.userID, sessionToken = user.sessionToken, targetUserID = (uint)target["id"], stufe, tabAccess = (uint)target["tabAccess"], writeAccess = (uint)target["writeAccess"] };
			Assert.Equal(1, (int)m_App.Post("admin/setPermission.php", request)["error"]["err_numb"]);
		}

		// A scheduled Tow Log report of a user who has lost the Tow Log permission is refused with a notice when picked
		// on the Scheduled list (its report was read as a report type and threw), in both generations
		[Fact]
		public void J53_AScheduledTowLogReportIsRefusedWithoutThePermissionInBothGenerations()
		{
			// The admin calls run as the user that AtMain logs in by default, which is why finally
			// logs that user in again before giving the permission back.
			m_App.AtMain();
			SetTowLog("operator", false);
			try
			{
				m_App.AtMain("operator", "operator123");
				UserProfile user = UserProfile.currentUser;
				var report = new { reportTypeID = (int)ReportType.TowLog, outputTypeID = 0, scheduledTime = "0800" };
				// Added straight on the server: a Tow Log report at 0800 with outputTypeID 0. Its
				// id is the first entry of the reply's reports.
				uint id = (uint)m_App.Post("addScheduledReport.php", new { userID = user.userID, sessionToken = user.sessionToken, reports = new[] { report } })["reports"][0]["id"];
				// Reopening the old tab fetches the new report into its Scheduled list.
				OpenOldTabAfresh();
				foreach (string tab in new[] { OldTab, NewTab })
				{
					if (tab == NewTab)
						Open(NewTab);
					Run("click " + tab + (tab == NewTab ? "/RegularScheduled" : "/Tabs") + "/Scheduled");
					Idle();
					// A click on the row itself must log no error and show an InfoDialog whose
					// message ends with the permission notice.
					Assert.Empty(ErrorsDuring(() => Run("click " + Row(tab, scheduled => scheduled.id == id))));
					Idle();
					Assert.EndsWith("Your access level does not include Tow Log reports.", Text("InfoDialog(Clone)/Message"));
					Run("click InfoDialog(Clone)/Button");
					Idle();
					// Toggles the old tab closed before the new section opens.
					if (tab == OldTab)
						Open(OldTab);
				}
				m_App.Post("deleteScheduledReport.php", new { userID = user.userID, sessionToken = user.sessionToken, ids = new[] { id } });
			}
			finally
			{
				m_App.AtMain();
				SetTowLog("operator", true);
			}
		}

		[Fact]
		public void J55_J56_TheReportsSectionSchedulesChangesAndDeletesAReport()
		{
			m_App.AtMain();
			SchedulesChangesAndDeletesAReport(NewTab, NewTab + "/RegularScheduled/Scheduled", NewTab + "/RegularScheduled/Regular");
		}

		[Fact]
		public void J55_J56_TheOldReportsTabSchedulesChangesAndDeletesAReport()
		{
			m_App.AtMain();
			SchedulesChangesAndDeletesAReport(OldTab, OldTab + "/Tabs/Scheduled", OldTab + "/Tabs/Regular");
		}
	}
}
