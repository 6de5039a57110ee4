/*
 * Checks that option changes in the old OptionsTab and in section 9's panels reach the user's
 * preferences on the server, read back through getUserData.php. Each test runs inside
 * AtMainKeepingPrefs; disposing it copies the saved preferences back, saves them and waits for the
 * request queue to empty, so one test's changes do not carry into the next. The old tab saves when
 * it is closed and the new panels when section 0 is opened, while the Labels panel already saves
 * once the app is idle.
 */
using System;
using System.Text.Json.Nodes;
using Data.Json;
using Data.User;
using UnityEngine.UI;
using UnityStandIn;
using UserInterface.Dialogs;
using UserInterface.Facility;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// J61-J65 (jobs.md) in the old OptionsTab and the new Options section; each test puts the admin's preferences back.
	[Collection(nameof(App))]
	public class OptionsTests
	{
		private const string OldTab = "MainMenu/OptionsTab", Options = "PanelLeftAndCentralPanels/Options";

		private readonly AppFixture m_App;

		public OptionsTests(AppFixture app)
		{
			m_App = app;
		}

		// Scene Main as the admin; disposing puts the admin's preferences back, in the app and on the server
		private IDisposable AtMainKeepingPrefs()
		{
			m_App.AtMain();
			// UserPrefs' copy constructor takes the preferences as they are before the test
			// changes anything.
			var saved = new UserPrefs(UserProfile.currentUser.userPrefs);
			return new CurrentUser.Restore(() =>
			{
				UserProfile.currentUser.userPrefs.CopyFrom(saved);
				UserProfile.currentUser.userPrefs.SavePreferences();
				// AudioManager's volume is set apart from the preferences, so it is put back too.
				AudioManager.volume = saved.soundLevel;
				// Waits until queued requests are done so the restored preferences are on the
				// server before the next test reads them.
				WaitFor(() => RequestQueue.IsEmpty());
			});
		}

		private JsonNode ServerPrefs()
		{
			UserProfile user = UserProfile.currentUser;
			// dataToFetch = 1 asks for the preferences; only the userPrefs part of the reply is
			// returned.
			return m_App.Post("getUserData.php", new { userID = user.userID, sessionToken = user.sessionToken, dataToFetch = 1 })["userPrefs"];
		}

		// Opens or closes the old tab; closing saves
		private static void ClickOldTab()
		{
			ToggleOldTab(OldTab);
		}

		private static string Label(string path)
		{
			return Commands.Find(path).GetComponent<Text>().text;
		}

		// Section 9, then the panel of the menu toggle (Labels, GridsUnits, System)
		private static void OpenPanel(string panel)
		{
			OpenSection(9);
			Run("set " + Options + "/Menu/" + panel + " true");
			Assert.True(Player.RunUntilIdle());
			Assert.True(Commands.Find(Options + "/" + panel).activeInHierarchy);
		}

		// To Home; the open panel closes and saves
		private static void LeaveOptions()
		{
			OpenSection(0);
		}

		[Fact]
		public void J61_AStatusButtonOfTheOldTabRenamesItsCategory()
		{
			using (AtMainKeepingPrefs())
			{
				ClickOldTab();
				Run("click " + OldTab + "/Status/3");
				Run("set StatusPickerDialog(Clone)/Status Towing");
				// One frame lets the tab's status label take the new name.
				Player.RunFrame();
				Assert.Equal("Towing", Label(OldTab + "/Status/3/Label"));
				Run("call StatusPickerDialog(Clone) UserInterface.Dialogs.StatusPickerDialog.OnClick_Close");
				ClickOldTab();
				// Closing the tab saved the new name into category 3 on the server.
				Assert.Equal("Towing", (string)ServerPrefs()["statusCategories"][3]["statusName"]);
			}
		}

		[Fact]
		public void J63_TheOldTabShowsAndSavesTheLookOutDistance()
		{
			using (AtMainKeepingPrefs())
			{
				UserPrefs prefs = UserProfile.currentUser.userPrefs;
				ClickOldTab();
				// The slider shows the distance in the user's unit, while the preference holds
				// feet.
				Assert.Equal(prefs.ConvertFeetToPreferredUnit(prefs.collisionMaxDistance), Commands.Find(OldTab + "/MaxDistance").GetComponent<Slider>().value);
				Run("set " + OldTab + "/MaxDistance 25");
				Assert.Equal("25", Label(OldTab + "/MaxDistance/Label"));
				ClickOldTab();
				// The server holds feet: 25 in the preferred unit converted back, compared to 3
				// decimals.
				Assert.Equal(prefs.ConvertPreferredUnitToFeet(25), (float)ServerPrefs()["collisionMaxDistance"], 3);
			}
		}

		// A look-out of 60 ft, switched to metric and back in one visit, stays 60 ft
		[Fact]
		public void J63_TheOldTabKeepsTheLookOutThroughMetricAndBack()
		{
			using (AtMainKeepingPrefs())
			{
				ClickOldTab();
				Run("set " + OldTab + "/MaxDistance 60");
				ClickOldTab();
				// Closing saves 60 ft, and opening again starts a fresh visit.
				ClickOldTab();
				Run("click " + OldTab + "/Measurement/Metric");
				// 60 ft is 18.288 m, shown as 18; switching back must give 60 from the stored
				// feet, not 18 m converted back, which would be about 59.06.
				Assert.Equal("18", Label(OldTab + "/MaxDistance/Label"));
				Run("click " + OldTab + "/Measurement/Imperial");
				Assert.Equal("60", Label(OldTab + "/MaxDistance/Label"));
				ClickOldTab();
				Assert.Equal(60f, (float)ServerPrefs()["collisionMaxDistance"], 3);
			}
		}

		[Fact]
		public void J65_TheOldTabAsksBeforeReducingTheTimeOut()
		{
			using (AtMainKeepingPrefs())
			{
				ClickOldTab();
				Slider timeOut = Commands.Find(OldTab + "/TimeOut").GetComponent<Slider>();
				float never = timeOut.value;	// seed: the admin never times out
				string neverLabel = Label(OldTab + "/TimeOut/Label");
				Run("set " + OldTab + "/TimeOut 3");
				Assert.NotEqual(neverLabel, Label(OldTab + "/TimeOut/Label"));
				// The label already shows the lower value, and the confirmation appears a frame
				// later.
				Player.RunFrame();
				Assert.Contains("reduce the time out?", Label("ConfirmDialog(Clone)/Message"));

				Run("call ConfirmDialog(Clone) UserInterface.Dialogs.ConfirmDialog.OnClick_Cancel");
				// Cancel puts the slider and its label back to never timing out.
				Assert.Equal(never, timeOut.value);
				Assert.Equal(neverLabel, Label(OldTab + "/TimeOut/Label"));
				ClickOldTab();
				// Closing the tab afterwards asks nothing more.
				Assert.Null(Shown<ConfirmDialog>());
			}
		}

		[Fact]
		public void J62_GridsAndUnitsKeepMetricSpacingsAndOpenTheColourPicker()
		{
			using (AtMainKeepingPrefs())
			{
				UserProfile.currentUser.userPrefs.useMetric = true;	// as the old tab's Metric toggle leaves it
				// Kept to check that opening the panel in metric leaves the spacing on the server
				// unchanged.
				float majorGrid = UserProfile.currentUser.userPrefs.majorGrid;
				OpenPanel("GridsUnits");
				Assert.Empty(ErrorsDuring(() =>
				{
					Run("click " + Options + "/GridsUnits/MajorGridColor");
					Player.RunFrame();
					// The colour button opens the StatusPickerDialog.
					Assert.NotNull(Shown<StatusPickerDialog>());
					Run("call StatusPickerDialog(Clone) UserInterface.Dialogs.StatusPickerDialog.OnClick_Close");
				}));
				LeaveOptions();
				Assert.Equal(majorGrid, (float)ServerPrefs()["majorGrid"], 3);
			}
		}

		[Fact]
		public void J64_TheLabelsPanelSavesATaglineAndTheSize()
		{
			using (AtMainKeepingPrefs())
			{
				OpenPanel("Labels");
				Run("set " + Options + "/Labels/Tagline2 Status");
				Run("set " + Options + "/Labels/Size Large");
				Assert.True(Player.RunUntilIdle());
				// Both values are on the server before leaving, so this panel saves on each
				// change.
				Assert.Equal((int)AircraftView.LabelData.Status, (int)ServerPrefs()["labelTagline2"]);
				Assert.Equal((int)AircraftView.LabelSize.Large, (int)ServerPrefs()["labelTagSize"]);
				LeaveOptions();
			}
		}

		[Fact]
		public void J65_TheSystemPanelSavesTheSoundLevel()
		{
			using (AtMainKeepingPrefs())
			{
				OpenPanel("System");
				Run("set " + Options + "/System/Sound 0.25");
				LeaveOptions();
				// Leaving saves the sound level, and the same value is applied to AudioManager.
				Assert.Equal(0.25f, (float)ServerPrefs()["soundLevel"]);
				Assert.Equal(0.25f, AudioManager.volume);
			}
		}
	}
}
