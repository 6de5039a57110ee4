/*
 * Holds one dated record of where an entity sits: the day as a "yyyy-MM-dd" string, a time of day
 * in attime, the containing facility ID, position, rotation, optional in and out times and an
 * action code. The date, TimeIn and TimeOut values are rebuilt from these strings on every read,
 * so the strings are the state that gets stored and compared. The full constructor formats its
 * arguments into them, while the shorter constructors set only the day, the time or delete flag,
 * leaving the rest at defaults.
 */
using UnityEngine;

namespace Data.Json
{
	[System.Serializable]
	public sealed class UserEntitySnapshot
	{
		#region Fields / Properties

		// Names for UserEntity's snapshot action codes
		public static class Type { public const int DateInAircraft = UserEntity.EnterFacilityActionType, DateOutAircraft = UserEntity.ExitFacilityActionType; }
		public static class SnapshotDescription { public const int DateOut = UserEntity.ExitFacilityActionType; }
		/// <summary>
		/// The enum values reuse UserEntity's action constants, so casting one to int gives the
		/// same code that is stored in actionType.
		/// </summary>
		public enum ActionType { departureStart = UserEntity.EnterFacilityActionType, departureEnd = UserEntity.ExitFacilityActionType }
		public enum SnapshotType { Aircraft = UserEntity.EnterFacilityActionType }

		/// <summary>
		/// Written as "yyyy-MM-dd" by every constructor except the copy one, and read back through
		/// GetDateTime together with attime.
		/// </summary>
		[SerializeField] private string snapshotDate = null;
		[SerializeField] public string attime;
		public int actionType;
		/// <summary>
		/// Only the full and copy constructors set this, and it keeps the whole span added to the
		/// day.
		/// </summary>
		public System.DateTime ConsolidatedDateTime;

		public System.DateTime date
		{
			get
			{
				// An empty or unparsable day string gives DateTime.MinValue. The time from attime
				// is added, so two snapshots on one day at different times give different dates.
				return GetDateTime(snapshotDate);
			}
		}
		[SerializeField] private bool delete = false;
		[SerializeField] private uint facilityID = 0;
		public uint FacilityID { get { return facilityID; } }
		[SerializeField] private Vector3 position = Vector3.zero;
		public Vector3 Position { get { return position; } }
		[SerializeField] private float rotation = 0f;
		public float Rotation { get { return rotation; } }
		[SerializeField] private string timeIn = null;
		/// <summary>
		/// Seconds are dropped and only the time of day is kept, so a stored "14:35:20" reads as
		/// the snapshot's day at 14:35:00. A missing value stays null.
		/// </summary>
		public System.DateTime? TimeIn { get { return CombineDateAndTime(date, GetNullableDateTime(timeIn)); } }
		[SerializeField] private string timeOut = null;
		public System.DateTime? TimeOut { get { return CombineDateAndTime(date, GetNullableDateTime(timeOut)); } }		

		#endregion

		#region Constructor

		public UserEntitySnapshot(System.DateTime date, uint facilityID, Vector3 position, float rotation, System.DateTime? timeIn, System.DateTime? timeOut, System.TimeSpan atTime, int action)
		{
			this.snapshotDate = date.ToString("yyyy-MM-dd");
			this.facilityID = facilityID;
			this.position = position;
			this.rotation = rotation;
			this.timeIn = (timeIn != null) ? ((System.DateTime)timeIn).ToString("HH:mm:ss") : null;
			this.timeOut = (timeOut != null) ? ((System.DateTime)timeOut).ToString("HH:mm:ss") : null;
			// new DateTime(ticks) keeps only the time-of-day part in this format, so a 25-hour
			// span is written as "01:00:00", while ConsolidatedDateTime below adds the full span.
			this.attime = new System.DateTime(atTime.Ticks).ToString("HH:mm:ss");
			this.actionType = action;
            ConsolidatedDateTime = date.Date + atTime;
		}

		public UserEntitySnapshot(System.DateTime date, string attime, bool delete)
		{
			this.snapshotDate = date.ToString("yyyy-MM-dd");
			this.attime = attime;
			this.delete = delete;
		}

		public UserEntitySnapshot(System.DateTime date, bool delete)
		{
			this.snapshotDate = date.ToString("yyyy-MM-dd");
			this.delete = delete;
		}

		public UserEntitySnapshot(UserEntitySnapshot clone)
		{
			this.snapshotDate = clone.snapshotDate;
			this.facilityID = clone.facilityID;
			this.position = clone.position;
			this.rotation = clone.rotation;
			this.timeIn = clone.timeIn;
			this.timeOut = clone.timeOut;
			this.attime = clone.attime;
			this.actionType = clone.actionType;
			this.delete = clone.delete;
			this.ConsolidatedDateTime = clone.ConsolidatedDateTime;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Null and empty time strings count as equal, and delete and ConsolidatedDateTime are not
		/// compared. Passing false skips only the day check; attime is still compared, so the times
		/// of day must match.
		/// </summary>
		public bool DataEquals(UserEntitySnapshot other, bool includeSnapshotDate = true)
		{
			if (includeSnapshotDate && date != other.date)
			{
				return false;
			}			
			if (facilityID != other.facilityID)
			{
				return false;
			}
			if (position != other.position)
			{
				return false;
			}
			if (rotation != other.rotation)
			{
				return false;
			}
			if ((timeIn ?? "") != (other.timeIn ?? ""))
			{
				return false;
			}
			if ((timeOut ?? "") != (other.timeOut ?? ""))
			{
				return false;
			}
			if ((attime ?? "") != (other.attime ?? ""))
			{
				return false;
			}
			if (actionType != other.actionType)
			{
				return false;
			}
			return true;
		}

		public System.DateTime GetDateTime(string dateTime)
		{
			if (string.IsNullOrEmpty(dateTime))
			{
				return System.DateTime.MinValue;
			}
			System.DateTime date;
			if (!System.DateTime.TryParse(dateTime, out date))
			{
				return System.DateTime.MinValue;
			}
			System.TimeSpan time;
			// attime is read from this instance whatever string is passed in, and a missing or bad
			// time falls back to midnight of the parsed day.
			if (!System.TimeSpan.TryParse(attime, out time))
			{
				time = System.TimeSpan.Zero;
			}
			return date + time;
		}

		private System.DateTime? GetNullableDateTime(string dateTime)
		{
			if (string.IsNullOrEmpty(dateTime))
			{
				return null;
			}
			System.DateTime date;
			if (!System.DateTime.TryParse(dateTime, out date))
			{
				return null;
			}
			return new System.DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
		}

		private System.DateTime? CombineDateAndTime(System.DateTime date, System.DateTime? time)
		{
			if (time == null)
			{
				return null;
			}
			System.DateTime dateOnly = date.Date;
			return dateOnly.Add(((System.DateTime)time).TimeOfDay);
		}

        public override string ToString()
        {
            return string.Format("SNAPSHOT:  DATE:{0}, FAC:{1}, POS:{2}, ROT:{3} DELETE: {4} TIMEIN:{5}, TIMEOUT:{6}, SNAPSHOTTIME:{7}, ACTIONTYPE: {8}",
                date, facilityID, position, rotation, delete, timeIn, timeOut, attime, actionType);
        }
        #endregion
    }
}
