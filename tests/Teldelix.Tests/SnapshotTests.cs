/*
 * Unit tests on UserAircraft snapshots that need no app, only a user created in memory and logged
 * in for the scope of a using block. One test places an aircraft at 14:37 on a fixed day and
 * checks when the placement starts to count, with and without the Hangar4caster permission. The
 * other checks that only real changes are queued in m_ChangedSnapshots, that OnBeforeSerialize
 * moves them into snapshots, and that undoing a later snapshot queues a delete. Sharing the
 * CurrentUser collection keeps these tests from running in parallel with the others in it.
 */
using System;
using Data.Json;
using Data.User;
using UnityEngine;
using Xunit;

namespace Teldelix.Tests
{
    // Where an entity is on a date comes from its snapshots: without the forecaster (Hangar4caster) a placement
    // counts from the start of its day, with it from the start of its hour; a request carries only the changes.
    [Collection(nameof(CurrentUser))]
    public class SnapshotTests
    {
        private static readonly DateTime Day = new DateTime(2024, 5, 14);
        private const uint Facility = 7;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PlacementCountsFromItsDayOrHour(bool hasForecaster)
        {
            using (CurrentUser.LogIn(CurrentUser.Create(hasForecaster ? UserPermission.Hangar4caster : UserPermission.None)))
            {
                var aircraft = new UserAircraft(1);
                DateTime placedAt = Day.AddHours(14).AddMinutes(37);
                aircraft.SetSnapshot(placedAt, Facility, new Vector3(10f, 20f, 0f));

                // Placed at 14:37, the placement counts from 14:00 with the forecaster and from
                // 00:00 of that day without it. One minute before that, the aircraft has facility
                // 0.
                DateTime from = hasForecaster ? placedAt.Date.AddHours(placedAt.Hour) : placedAt.Date;
                Assert.Equal(0u, aircraft.GetFacilityID(from.AddMinutes(-1)));
                Assert.Equal(Facility, aircraft.GetFacilityID(from));
                // A placement holds on later dates until another snapshot changes it.
                Assert.Equal(Facility, aircraft.GetFacilityID(placedAt.AddDays(3)));
                Assert.Equal(new Vector3(10f, 20f, 0f), aircraft.GetPosition(placedAt));
            }
        }

        [Fact]
        public void ARequestCarriesOnlyTheChangedSnapshots()
        {
            using (CurrentUser.LogIn(CurrentUser.Create(UserPermission.None)))
            {
                var aircraft = new UserAircraft(1);
                aircraft.SetSnapshot(Day, Facility, Vector3.zero);
                // The same facility and position again on the same date queues nothing new.
                aircraft.SetSnapshot(Day, Facility, Vector3.zero);     // no change
                Assert.Single(aircraft.m_ChangedSnapshots);

                // Serializing moves the queued change into snapshots and empties the queue.
                aircraft.OnBeforeSerialize();
                Assert.Single(aircraft.snapshots);
                Assert.Equal(Facility, aircraft.snapshots[0].FacilityID);
                Assert.Empty(aircraft.m_ChangedSnapshots);

                // Out of the facility two days later, then that undone
                aircraft.SetFacilityID(Day.AddDays(2), 0);
                Assert.Equal(Facility, aircraft.GetFacilityID(Day.AddDays(1)));
                Assert.Equal(0u, aircraft.GetFacilityID(Day.AddDays(2)));
                Assert.Single(aircraft.m_ChangedSnapshots);

                // Removing the snapshot restores the facility, and the queue still holds one
                // entry, now marked delete in its JSON.
                aircraft.RemoveSnapshot(aircraft.GetSnapshot(Day.AddDays(2)));
                Assert.Equal(Facility, aircraft.GetFacilityID(Day.AddDays(2)));
                Assert.Single(aircraft.m_ChangedSnapshots);
                Assert.Contains("\"delete\":true", JsonUtility.ToJson(aircraft.m_ChangedSnapshots[0]));
            }
        }
    }
}
