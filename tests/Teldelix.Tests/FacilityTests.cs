using System;
using UnityEngine;
using UnityStandIn;
using UserInterface.Facility.Timeline;
using Xunit;
using static Teldelix.Tests.AppFixture;

namespace Teldelix.Tests
{
	// C. The facility screen (jobs.md J11-J32), in the old FacilitiesTab and the new Facilities section.
	[Collection(nameof(App))]
	public class FacilityTests
	{
		private const string OldTab = "MainMenu/FacilitiesTab", OldEntities = OldTab + "/FacilityScreen/FacilityRenderer/Consolidated Entity Container";

		private readonly AppFixture m_App;

		public FacilityTests(AppFixture app)
		{
			m_App = app;
		}

		private static void OpenOldTabOnFirstFacility()
		{
			Run("call MainMenu Scenes.MainMenuController.OnClick_Tab " + OldTab);
			Assert.True(Player.RunUntilIdle());
			Run("click " + OldTab + "/m_ListBoxFacilities/m_Container/ListBoxItem(Clone)");
			Assert.True(Player.RunUntilIdle());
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
			Assert.Equal(DateTime.Now.Date.AddHours(DateTime.Now.Hour), timeline.selectedDate);
			Assert.Contains("N350KA", Run("tree \"" + OldEntities + "\""));	// seed: leaves today

			Run("click " + OldTab + "/Timeline/Years/1");
			Assert.True(Player.RunUntilIdle());
			Assert.Equal(DateTime.Now.Year + 1, timeline.selectedDate.Year);
			Assert.DoesNotContain("N350KA", Run("tree \"" + OldEntities + "\""));
		}
	}
}
