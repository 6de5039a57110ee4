using Data;
using Data.BetaCentral;
using Data.Json;
using Data.User;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps an entity's snapshots in step across m_Snapshots (sorted by date, one entry per date),
/// m_SnapshotTable (keyed by exact date) and m_ChangedSnapshots.
/// </summary>
public static class SnapshotsUtility
{
    /// <summary>
    /// Retrieves the date in snapshot.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="facilityID">The facility identifier.</param>
    /// <returns></returns>
    public static UserEntitySnapshot GetDateInSnapshot(UserEntity entity, uint facilityID) {
        // Returns the first DateIn snapshot in list order. When none exists, the result is a new
        // snapshot dated today at Vector3.zero that is not added to the entity; SetDateIn tells it
        // apart by checking m_Snapshots for it.
        UserEntitySnapshot snapshot = entity.m_Snapshots.FirstOrDefault(x => x.actionType == (int)ActionType.DateIn);

        //Ghost snapshot created, to stop Date In from being pushed from existing
        if (snapshot == null) {
            snapshot = new UserEntitySnapshot(DateTime.Today, facilityID, Vector3.zero, 0, DateTime.Today, null, new TimeSpan(0, 0, 0), (int)ActionType.DateIn);

        }

        return snapshot;
    }

    /// <summary>
    /// Retrieves the date out snapshot.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="facilityID">The facility identifier.</param>
    /// <returns></returns>
    public static UserEntitySnapshot GetDateOutSnapshot(UserEntity entity, uint facilityID) {
        UserEntitySnapshot snapshot = entity.m_Snapshots.FirstOrDefault(x => x.actionType == (int)ActionType.DateOut);

        //Ghost snapshot created, to stop Date Out from being pushed from existing
        if (snapshot == null) {
            // The DateOut ghost has no time in and a time out of DateTime.MaxValue. Like the
            // DateIn ghost, it is never stored.
            snapshot = new UserEntitySnapshot(DateTime.Today, facilityID, Vector3.zero, 0, null, DateTime.MaxValue, new TimeSpan(0, 0, 0), (int)ActionType.DateOut);

        }
        return snapshot;
    }

    /// <summary>
    /// Retrieves the snapshot.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="facilityID">The facility identifier.</param>
    /// <param name="date">The date.</param>
    /// <returns></returns>
    public static UserEntitySnapshot GetSnapshot(UserEntity entity, uint facilityID, DateTime date) {
        // The table answers exact dates only. Otherwise the backwards scan relies on m_Snapshots
        // being sorted ascending, so the first hit is the latest snapshot at or before date. With
        // snapshots on the 1st, 5th and 9th, asking for the 7th returns the 5th; asking for a day
        // before the 1st falls back to the DateIn snapshot, possibly a ghost.
        UserEntitySnapshot snapshot;

        //Fast shortcut:
        if (entity.m_SnapshotTable.TryGetValue(date, out snapshot)) return snapshot;

        for (int i = entity.m_Snapshots.Count - 1; i >= 0; i--) {
            if (entity.m_Snapshots[i].date <= date) {
                return entity.m_Snapshots[i];
            }
        }

        //If we didn't find it, "start out away."
        return GetDateInSnapshot(entity, facilityID);
    }

    /// <summary>
    /// Sets the snapshot.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="date">The date.</param>
    /// <param name="facilityID">The facility identifier.</param>
    /// <param name="position">The position.</param>
    /// <param name="rotation">The rotation.</param>
    /// <param name="timeIn">The time in.</param>
    /// <param name="timeOut">The time out.</param>
    /// <param name="atTime">At time.</param>
    /// <param name="actionType">Type of the action.</param>
    public static void SetSnapshot(UserEntity entity, DateTime date, uint facilityID, Vector3 position, float rotation, DateTime? timeIn, DateTime? timeOut, TimeSpan atTime, int actionType) {

        if (timeIn != null) {
            // Drops seconds and smaller parts, so 14:37:52.5 becomes 14:37:00.
            timeIn = timeIn.Value.Date + new TimeSpan(timeIn.Value.TimeOfDay.Hours, timeIn.Value.TimeOfDay.Minutes, 0);
        }
        if (timeOut != null) {
            timeOut = timeOut.Value.Date + new TimeSpan(timeOut.Value.TimeOfDay.Hours, timeOut.Value.TimeOfDay.Minutes, 0);
        }

        //Force snapshot updates to have correct action times/types/etc. (rather than copying over what used to be there):
        if (actionType == (int)ActionType.DateIn) {
            // This runs after the rounding, so a DateIn takes date as passed, seconds included, as
            // its time in, and never has a time out.
            timeOut = null;
            timeIn = date;
        }

        //Force snapshot updates to have correct action times/types/etc. (rather than copying over what used to be there):
        if (actionType == (int)ActionType.DateOut) {
            timeIn = null;
            timeOut = date;
        }

        UserEntitySnapshot newSnapshot = new UserEntitySnapshot(date, facilityID, position, rotation, timeIn, timeOut, atTime, actionType);

        // An event record is appended on every call, including one that replaces a snapshot for
        // the same date.
        entity.m_EventRecords.AddRange(entity.CreateSnapshotEventRecord(newSnapshot));

        // One snapshot per date: the table entry is overwritten, and any list entry with the same
        // date is removed before adding. The re-sort keeps the ascending order GetSnapshot depends
        // on; with dates unique, an unstable sort cannot swap equal entries.
        entity.m_SnapshotTable[date] = newSnapshot;
        entity.m_Snapshots.RemoveAll(s => s.date == newSnapshot.date);
        entity.m_Snapshots.Add(newSnapshot);
        entity.m_Snapshots.Sort((s1, s2) => s1.date.CompareTo(s2.date));

        // m_ChangedSnapshots likewise holds only the latest snapshot per date.
        entity.m_ChangedSnapshots.RemoveAll(s => s.date == date);
        entity.m_ChangedSnapshots.Add(newSnapshot);
    }

    /// <summary>
    /// Sets the date in.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="newDateIn">The new date in.</param>
    /// <param name="facilityID">The facility identifier.</param>
    public static void SetDateIn(UserEntity entity, DateTime newDateIn, uint facilityID) {
        
        // May be a ghost that is not in m_Snapshots.
        UserEntitySnapshot oldDateIn = SnapshotsUtility.GetDateInSnapshot(entity, facilityID);
        Debug.Log(string.Format("Old date in snapshot: {0}", oldDateIn.date));



        //Check for ghost snapshot and remove any other Snapshots if found:
        if (!entity.m_Snapshots.Contains(oldDateIn)) {
            // facilityID must match one of the current user's facilities; otherwise facility is
            // null and GetBounds throws.
            var facility = UserProfile.currentUser.userFacilities.FirstOrDefault(x => x.id == facilityID);
            SnapshotsUtility.SetSnapshot(entity, DateTime.Today, facilityID, facility.GetBounds().center,
                                                0, DateTime.Today, null, TimeSpan.Zero, (int)ActionType.DateIn);
            // Re-read so oldDateIn is the stored snapshot rather than the ghost. Every snapshot
            // dated before it is then dropped.
            oldDateIn = SnapshotsUtility.GetDateInSnapshot(entity, facilityID);
            Debug.Log("ODIS error loop: " + oldDateIn.ToString());

            // The decrement revisits slot i, which the next entry fills once the current one
            // leaves m_Snapshots. The loops below use the same pattern.
            for (int i = 0; i < entity.m_Snapshots.Count; i++) {
                if (entity.m_Snapshots[i].date < oldDateIn.date) {
                    entity.RemoveSnapshot(entity.m_Snapshots[i]); //Finally removes technical debt.
                    i--;
                }
            }
        }

        //We need to do this, or else the entity will try to jump there automagically..
        TimeSpan atTime = new TimeSpan(newDateIn.Hour, newDateIn.Minute, 0);
        // Copied before the old DateIn is removed, so its position, rotation and date stay
        // available.
        UserEntitySnapshot prevSnapshot = new UserEntitySnapshot(oldDateIn);
        //We need to do this because it doesn't overwrite the previous one..
        entity.RemoveSnapshot(oldDateIn);
        // SetSnapshot replaces only a snapshot with the same date, so without the removal above a
        // DateIn at the old date would remain beside the new one.
        SnapshotsUtility.SetSnapshot(entity, newDateIn, facilityID, prevSnapshot.Position, prevSnapshot.Rotation, newDateIn, null, atTime, (int)ActionType.DateIn);

        Debug.Log(string.Format("Old date in: {0} NewDateIn: {1}", oldDateIn.date, newDateIn.ToString()));

        // Moving later drops every non-DateIn snapshot before the new date. For example, with the
        // old DateIn on the 1st, events on the 3rd and 6th, and a new DateIn on the 5th, only the
        // 6th is kept. Moving earlier or to the same date drops only the other DateIn snapshots.
        if (newDateIn > prevSnapshot.date) {
            //This thing plus all other stuff afterwards needs to be removed..
            for (int i = 0; i < entity.m_Snapshots.Count; i++) {
                if(entity.m_Snapshots[i].actionType != (int)ActionType.DateIn && entity.m_Snapshots[i].date < newDateIn) {
                    entity.RemoveSnapshot(entity.m_Snapshots[i]);
                    i--;
                }
            }
        }
        else {
            //Remove snapshots with date in not equal to one we just created
            for (int i = 0; i < entity.m_Snapshots.Count; i++) {
                if (entity.m_Snapshots[i].actionType == (int)ActionType.DateIn && entity.m_Snapshots[i].date != newDateIn) {
                    entity.RemoveSnapshot(entity.m_Snapshots[i]);
                    i--;
                }
            }
        }

        Debug.Log("Setting new date in to: " + newDateIn.ToString());
    }
}
