/*
 * Holds the signed-in user's identity, permission masks and server-fetched data (preferences,
 * facilities, obstacles, aircraft, reports, log records), reached through the static currentUser
 * instance. The fetch methods store their callbacks in shared fields and flush the request queue.
 * They then send a web request in a coroutine and apply the response. For a full profile fetch,
 * only the lists selected by the DataType mask are replaced, then the daily report jobs are
 * rebuilt and the completion callback runs. Logging out releases the timeout and report jobs,
 * clears the data and swaps in a fresh instance. Saved login credentials live in PlayerPrefs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Data.Config;
using Data.Json;
using Data.Reports;
using UserInterface.Dialogs;
using Utility;

namespace Data.User
{
	public class UserProfile
	{
		/// <summary>
		/// LogOut replaces the instance behind this property, so a reference taken earlier keeps
		/// pointing at the cleared old object.
		/// </summary>
		public static UserProfile currentUser { get { return m_CurrentUser; } }
		/// <summary>
		/// Each named value is a single bit, so values combine. The mask is cast to uint and sent
		/// to the server, and the same mask decides which lists OnGetUserDataResponse overwrites.
		/// </summary>
		[Flags]
		public enum DataType
		{
			None = 0,
			Preferences = 1 << 0,
			Facilities = 1 << 1,
			Obstacles = 1 << 2,
			Aircraft = 1 << 3,
			ScheduledReports = 1 << 4,
			ReportLogs = 1 << 5,
			AircraftTypeFavorites = 1 << 6,
			/// <summary>
			/// Essential is bits 0 to 4, so 31, and is the default for the fetch methods. All adds
			/// ReportLogs and AircraftTypeFavorites, giving 127.
			/// </summary>
			Essential = Preferences | Facilities | Obstacles | Aircraft | ScheduledReports,
			All = Preferences | Facilities | Obstacles | Aircraft | ScheduledReports | ReportLogs | AircraftTypeFavorites,
		}

		/// <summary>
		/// Created at type load, so currentUser is never null, though its lists stay null until a
		/// fetch fills them.
		/// </summary>
		private static UserProfile m_CurrentUser = new UserProfile();
		/// <summary>
		/// Non-null while a GetProfile, GetFacilityFolders or saveFolder run is pending, and reset
		/// to null when its response is handled successfully.
		/// </summary>
		private MonoBehaviour m_CoroutineOwner;
		/// <summary>
		/// Read by the response coroutines after their waits, so only one such fetch is tracked at
		/// a time; a second call replaces these callbacks.
		/// </summary>
		private Action m_OnFetchDataCompleteCB;
		private Action m_OnFetchDataFailedCB;
		private DataType m_DataToFetch;
		private CronJob m_SessionTimeOutJob;
		/// <summary>
		/// Starts as an empty array so ReleaseReportCronJobs can loop safely before the first
		/// refresh.
		/// </summary>
		private CronJob[] m_ScheduledReportJobs = new CronJob[0];

		// Profile Data
		public bool isLoggedIn { get { return userID != 0; } }
		public bool isDeveloper { get { return this.userID == 75; } }
		public bool isSupervisor = false;
		public bool supervisorHasQuit = false;
		public uint userID { get; private set; }
		public uint orgID { get; private set; }
		public string sessionToken { get; private set; }
		public uint aliasID { get; private set; }
		public string aliasName { get; private set; }
		public string owner { get; private set; }
		/// <summary>
		/// Bitmask tested by HasPermission against UserPermission values.
		/// </summary>
		private uint stufe { get; set; }
		private uint tabAccess { get; set; }		// Which tabs are allowed to be seen/clicked by the user
		private uint writeAccess { get; set; }		// Which tabs allow user to add/save/edit records

		public UserPrefs userPrefs { get; private set; }

		public List<UserFacility> userFacilities { get; private set; }
		public List<UserObstacle> userObstacles { get; private set; }
		public List<UserAircraft> userAircraft { get; private set; }
		public List<UserReport> userReports { get; private set; }

		public List<TowLogRecord> towRecords { get; private set; }
		public List<AircraftEventRecord> aircraftEventRecords { get; private set; }

		public List<int> aircraftTypeFavorites { get; private set; }		// Returns a list of aircraft Types that are favorite
		public List<UserMessage> userMessages { get; set; }

		// Facility backgrounds are stored in a Dictionary
		// for fast lookup because we use that for rendering the list
		public Dictionary<uint, UserFacilityBackground> facilityBackgrounds { get; private set; }

		public string reportBasePath { get; private set; }

		/// <summary>
		/// Both the build's allowed flags and the user's stufe mask must contain every bit of the
		/// permission. For example, with stufe 0b0110, a permission of 0b0100 passes and a
		/// permission of 0b1001 fails.
		/// </summary>
		public bool HasPermission(UserPermission permission)
		{
			if (!BuildConfig.current.userAccess.HasFlag(permission))
			{
				return false;
			}

			return (stufe & (uint)permission) == (uint)permission;
		}

		/// <summary>
		/// Same two-step check as HasPermission, using the build's tabAccess flags and the user's
		/// tabAccess mask.
		/// </summary>
		public bool HasTabAccess(TabPermission permission)
		{
			if (!BuildConfig.current.tabAccess.HasFlag(permission))
			{
				return false;
			}

			return (tabAccess & (uint)permission) == (uint)permission;
		}

		/// <summary>
		/// Unlike the other two checks, there is no BuildConfig gate here; only the user's
		/// writeAccess mask is tested.
		/// </summary>
		public bool HasWriteAccess(WritePermission permission)
		{
			return (writeAccess & (uint)permission) == (uint)permission;
		}

		/// <summary>
		/// Sets the session identity and masks, then loads this user's report folder. It does not
		/// fetch any profile data.
		/// </summary>
		public void Initialize(uint userID, uint orgID, string sessionToken, string owner, uint stufe, uint tabAccess, uint writeAccess)
		{
			this.userID = userID;
			this.orgID = orgID;
			this.sessionToken = sessionToken;
			this.owner = owner;
			this.stufe = stufe;
			this.tabAccess = tabAccess;
			this.writeAccess = writeAccess;

			// Default report path is your documents folder
			string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			defaultPath += System.IO.Path.DirectorySeparatorChar + "Teldelix Reports";

			reportBasePath = defaultPath;
			// The key is per user, for example "User[42].ReportBasePath" for userID 42, and the
			// default is used when nothing is stored.
			reportBasePath = PlayerPrefs.GetString("User[" + userID + "].ReportBasePath", defaultPath);
		}

		public void SetAlias(UserAlias alias)
		{
			this.aliasID = alias.id;
			this.aliasName = alias.name;
		}

		public void SetOrgID(uint ID)
		{
			this.orgID = ID;
		}

		/// <summary>
		/// Local cron jobs are released right away, before the server answers, so the timeout and
		/// report jobs cannot fire while logout is in flight. The coroutine runs on
		/// CoroutineBehaviour rather than on a caller-supplied owner.
		/// </summary>
		public void RequestLogOut(Action onLogOutCompleteCB = null)
		{
			// Send any pending analytics requests.
			Systems.Analytics.TeldelixAnalytics.SendPendingRequests();
			TeldelixWebRequest<JsonResponse> request = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "logout.php", new JsonRequest());

			CoroutineBehaviour.CreateAndStartCoroutine(OnGetLogOutResponse(request, onLogOutCompleteCB));

			ReleaseSessionTimeOutCronJob();
			ReleaseReportCronJobs();
		}

		/// <summary>
		/// Clears this instance in place, with empty lists instead of nulls, then replaces the
		/// static instance.
		/// </summary>
		public void LogOut()
		{
			userID = 0;
			sessionToken = null;
			owner = "";
			reportBasePath = "";

			userPrefs = null;
			userFacilities = new List<UserFacility>();
			userObstacles = new List<UserObstacle>();
			userAircraft = new List<UserAircraft>();
			userReports = new List<UserReport>();

			towRecords = new List<TowLogRecord>();
			aircraftEventRecords = new List<AircraftEventRecord>();

			facilityBackgrounds = new Dictionary<uint, UserFacilityBackground>();

			ReleaseSessionTimeOutCronJob();
			ReleaseReportCronJobs();

			// The new instance has userID 0, so isLoggedIn is false, and its lists are null until
			// a fetch fills them.
			m_CurrentUser = new UserProfile();
		}

		private System.Collections.IEnumerator OnGetLogOutResponse(TeldelixWebRequest<JsonResponse> request, Action onLogOutCompleteCB)
		{
			// Waits until queued requests have been sent before issuing the logout request.
			RequestQueue.Flush();
			yield return new WaitUntil(() => { return RequestQueue.IsEmpty(); });

			yield return request.SendWebRequest();

			// Every outcome is only logged; LogOut runs regardless, so the local session ends even
			// when the server cannot be reached.
			if (request.isNetworkError || request.isHttpError)
			{
				Debug.LogWarning("LogOut: Network/HTTP error");
			}
			else if (request.response == null)
			{
				Debug.LogWarning("LogOut: Empty response");
			}
			else
			{
				Debug.Log("LogOut: " + request.downloadHandler.text);
			}

			LogOut();

			if (onLogOutCompleteCB != null)
			{
				onLogOutCompleteCB.Invoke();
			}
		}

		/// <summary>
		/// Without a failure callback, the request shows the waiting indicator and lets the user
		/// retry.
		/// </summary>
		public void GetProfile(MonoBehaviour coroutineOwner, Action onFetchDataCompleteCB, DataType dataToFetch = DataType.Essential)	// Most times this is called without onFetchDataFailed, so we'll call it when it's not null
		{
			GetProfile(coroutineOwner, onFetchDataCompleteCB, null, dataToFetch);
		}

		public void GetProfile(MonoBehaviour coroutineOwner, Action onFetchDataCompleteCB, Action onFetchDataFailedCB, DataType dataToFetch = DataType.Essential)
		{
			// This only logs; the call still proceeds and overwrites the pending callbacks and
			// owner.
			if (m_CoroutineOwner != null)
			{
				CrashReporter.LogError("GetProfile already in progress!");
			}

			m_CoroutineOwner = coroutineOwner;
			m_OnFetchDataCompleteCB = onFetchDataCompleteCB;
			m_OnFetchDataFailedCB = onFetchDataFailedCB;
			m_DataToFetch = dataToFetch;

			TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "getUserData.php", new GetUserDataRequest((uint)dataToFetch));
			// When the caller supplies a failure handler, the request runs quietly, with no
			// indicator and no user retry.
			request.showWaitingIndicator = m_OnFetchDataFailedCB == null;
			request.canUserRetry = m_OnFetchDataFailedCB == null;

			m_CoroutineOwner.StartCoroutine(OnGetUserDataResponse(request));
		}

		/// <summary>
		/// Hits the same getUserData endpoint with the mask but parses a
		/// FacilityFolderDataResponse. It is handled by OnSaveFolderDataResponse, which stores
		/// nothing and only calls back.
		/// </summary>
		public void GetFacilityFolders(MonoBehaviour coroutineOwner, Action onFetchDataCompleteCB, Action onFetchDataFailedCB, DataType dataToFetch = DataType.Essential)
		{
			if (m_CoroutineOwner != null)
			{
				CrashReporter.LogError("GetProfile already in progress!");
			}

			m_CoroutineOwner = coroutineOwner;
			m_OnFetchDataCompleteCB = onFetchDataCompleteCB;
			m_OnFetchDataFailedCB = onFetchDataFailedCB;
			m_DataToFetch = dataToFetch;

			TeldelixWebRequest<FacilityFolderDataResponse> request = new TeldelixWebRequest<FacilityFolderDataResponse>(WebConfig.webHostAPI + "getUserData.php", new GetUserDataRequest((uint)dataToFetch));
			request.showWaitingIndicator = m_OnFetchDataFailedCB == null;
			request.canUserRetry = m_OnFetchDataFailedCB == null;

			m_CoroutineOwner.StartCoroutine(OnSaveFolderDataResponse(request));
		}

		/// <summary>
		/// Posts orgID and folderName to saveFolder.php. m_DataToFetch is left as it was.
		/// </summary>
		public void saveFolder(MonoBehaviour coroutineOwner, Action onFetchDataCompleteCB, Action onFetchDataFailedCB, uint orgID, string folderName)
		{
			if (m_CoroutineOwner != null)
			{
				CrashReporter.LogError("GetProfile already in progress!");
			}

			m_CoroutineOwner = coroutineOwner;
			m_OnFetchDataCompleteCB = onFetchDataCompleteCB;
			m_OnFetchDataFailedCB = onFetchDataFailedCB;

			Debug.Log(orgID);
			Debug.Log(folderName);
			TeldelixWebRequest<FacilityFolderDataResponse> request = new TeldelixWebRequest<FacilityFolderDataResponse>(WebConfig.webHostAPI + "saveFolder.php", new SaveFolderDataRequest(orgID, folderName));
			request.showWaitingIndicator = m_OnFetchDataFailedCB == null;
			request.canUserRetry = m_OnFetchDataFailedCB == null;

			Debug.Log("saving Folder");
			m_CoroutineOwner.StartCoroutine(OnSaveFolderDataResponse(request));
		}

		/// <summary>
		/// Applies a full profile fetch. After each wait it stops silently, without any callback,
		/// if the user was logged in at the start and has since been logged out.
		/// </summary>
		private System.Collections.IEnumerator OnGetUserDataResponse(TeldelixWebRequest<UserDataResponse> request)
		{
			// Snapshot taken before waiting. If the user was not logged in at the start, the abort
			// checks below never trigger.
			var wasLoggedIn = isLoggedIn;
			RequestQueue.Flush();
			yield return new WaitUntil(() => { return RequestQueue.IsEmpty(); });

			if (wasLoggedIn && !isLoggedIn)
			{
				yield break;
			}

			yield return request.SendWebRequest();

			if (wasLoggedIn && !isLoggedIn)
			{
				yield break;
			}

			// On a transport error, the caller's failure callback is used if one was given;
			// otherwise control passes to request.LogOut.
			if (request.isError)
			{
				if (m_OnFetchDataFailedCB != null)
				{
					m_OnFetchDataFailedCB();
				}
				else
				{
					request.LogOut();
				}

				yield break;
			}

			UserDataResponse response = request.response;
			// An err_numb of 1 is treated as success; any other value goes to the failure path.
			if (response.error.err_numb == 1)
			{
				// Only the flagged sections are replaced, and the others keep their old contents.
				// For example, a mask of 6 (Facilities and Obstacles) leaves userAircraft
				// untouched.
				if ((m_DataToFetch & DataType.Preferences) != 0)
				{
					userPrefs = response.userPrefs;
					AudioManager.volume = userPrefs.soundLevel;
					// The inactivity timer is restarted using the freshly loaded preferences.
					ResetSessionTimeOut();
				}

				if ((m_DataToFetch & DataType.Facilities) != 0)
				{
					userFacilities = new List<UserFacility>(response.facilities);
					// Sorted with the same comparer that AddFacility uses, which its BinarySearch
					// requires.
					userFacilities.Sort(new UserFacility.Comparer());

					// Rebuilt from scratch; if two entries share a facilityID, the later one wins.
					facilityBackgrounds = new Dictionary<uint, UserFacilityBackground>();
					foreach (var meta in response.facilityBackgroundMeta)
					{
						facilityBackgrounds[meta.facilityID] = meta;
					}
				}

				if ((m_DataToFetch & DataType.Obstacles) != 0)
				{
					userObstacles = new List<UserObstacle>(response.obstacles);
					userObstacles.Sort(new UserObstacle.Comparer());
				}

				if ((m_DataToFetch & DataType.Aircraft) != 0)
				{
					userAircraft = new List<UserAircraft>(response.aircraft);
					userAircraft.Sort(new UserAircraft.Comparer());
				}

				if ((m_DataToFetch & DataType.ScheduledReports) != 0)
				{
					userReports = new List<UserReport>(response.reports);
				}

				if ((m_DataToFetch & DataType.ReportLogs) != 0)
				{
					towRecords = new List<TowLogRecord>(response.towRecords);
					aircraftEventRecords = new List<AircraftEventRecord>(response.aircraftEventRecords);
				}

				if ((m_DataToFetch & DataType.AircraftTypeFavorites) != 0)
				{
					aircraftTypeFavorites = new List<int>(response.aircraftTypeFavorites);
				}
			}
			else
			{
				if (m_OnFetchDataFailedCB != null)
				{
					m_OnFetchDataFailedCB();
				}
				else
				{
					request.ShowError();
				}

				yield break;
			}

			// Rebuilds the report jobs from whatever userReports currently holds, whether or not
			// ScheduledReports was requested.
			RefreshReportCronJobs();

			// Cleared before the callback, so the callback can start another fetch without hitting
			// the in-progress log.
			m_CoroutineOwner = null;
			m_OnFetchDataCompleteCB();
		}

		/// <summary>
		/// Uses the same logout and error guards as OnGetUserDataResponse; the response's folderID
		/// is only logged.
		/// </summary>
		private System.Collections.IEnumerator OnSaveFolderDataResponse(TeldelixWebRequest<FacilityFolderDataResponse> request)
		{
			var wasLoggedIn = isLoggedIn;
			RequestQueue.Flush();
			yield return new WaitUntil(() => { return RequestQueue.IsEmpty(); });

			if (wasLoggedIn && !isLoggedIn)
			{
				yield break;
			}

			yield return request.SendWebRequest();

			if (wasLoggedIn && !isLoggedIn)
			{
				yield break;
			}

			if (request.isError)
			{
				if (m_OnFetchDataFailedCB != null)
				{
					m_OnFetchDataFailedCB();
				}
				else
				{
					request.LogOut();
				}

				yield break;
			}

			FacilityFolderDataResponse response = request.response;

			Debug.Log(request.response.folderID);
			Debug.Log("Saving Folder to Server...");
			m_CoroutineOwner = null;
			if (m_OnFetchDataCompleteCB != null)
			{
				m_OnFetchDataCompleteCB();
			}
		}

		// Target a single facility for updating..used with Facility Destroy or Manual Status
		public void GetUserFacility(uint userFacilityID, MonoBehaviour coroutineOwner, Action onFetchDataCompleteCB, Action onFetchDataFailedCB)
		{
			if (onFetchDataCompleteCB == null)
			{
				throw new ArgumentNullException("onFetchDataCompleteCB");
			}

			if (onFetchDataFailedCB == null)
			{
				throw new ArgumentNullException("onFetchDataFailedCB");
			}

			coroutineOwner.StartCoroutine(OnGetUserFacilityResponse(userFacilityID, onFetchDataCompleteCB, onFetchDataFailedCB));
		}

		private System.Collections.IEnumerator OnGetUserFacilityResponse(uint userFacilityID, Action onFetchDataCompleteCB, Action onFetchDataFailedCB)
		{
			GetFacilityRequest getFacilityRequest = new GetFacilityRequest(userFacilityID);
			TeldelixWebRequest<UserDataResponse> request = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "getFacility.php", getFacilityRequest);

			RequestQueue.Flush();
			yield return new WaitUntil(() => { return RequestQueue.IsEmpty(); });

			yield return request.SendWebRequest();
			if (request.isError)
			{
				onFetchDataFailedCB();
				yield break;
			}

			UserDataResponse response = request.response;
			if (response.error.err_numb == 1)
			{
				// Only the first returned facility is used, and it must already exist in
				// userFacilities; otherwise this counts as a failure.
				var userFacility = GetUserFacilityByID(response.facilities[0].id);
				if (userFacility == null)
				{
					Debug.LogError("userFacility is null!");
					Debug.LogError(request.downloadHandler.text);

					onFetchDataFailedCB();
					yield break;
				}
				else
				{
					userFacility.CopyFrom(response.facilities[0]);

					// Update the background we have for the facility. Or remove it if we no longer got one from the server.
					facilityBackgrounds.Remove(userFacility.id);
					var meta = response.facilityBackgroundMeta.FirstOrDefault(background => background.facilityID == userFacility.id);
					if (meta != null)
					{
						facilityBackgrounds[userFacility.id] = meta;
					}

					// Returned obstacles are merged: existing ones are updated and new ones are
					// inserted in sorted order. Obstacles absent from the response are kept.
					for (int o = 0; o < response.obstacles.Length; ++o)
					{
						UserObstacle obstacle = GetUserObstacleByID(response.obstacles[o].id);
						if (obstacle != null)
						{
							// Update existing obstacle
							obstacle.CopyFrom(response.obstacles[o], true);
						}
						else
						{
							// Add new obstacle
							AddObstacle(response.obstacles[o]);
						}
					}

					// Aircraft are merged the same way as obstacles.
					for (int a = 0; a < response.aircraft.Length; ++a)
					{
						UserAircraft aircraft = GetUserAircraftByID(response.aircraft[a].id);
						if (aircraft != null)
						{
							// Update existing aircraft
							aircraft.CopyFrom(response.aircraft[a]);
						}
						else
						{
							// Add new aircraft
							AddAircraft(response.aircraft[a]);
						}
					}
				}
			}
			else if (response.error.err_numb == 2)
			{
				InfoDialog.Create(AppConstants.errorPrefix + "Facility not found.", "OK", null);
			}
			else
			{
				request.ShowError();
			}

			onFetchDataCompleteCB();
		}

		/// <summary>
		/// Allocates one slot per report. A report whose scheduledTime fails to parse leaves a null
		/// slot, which ReleaseReportCronJobs skips.
		/// </summary>
		private void RefreshReportCronJobs()
		{
			ReleaseReportCronJobs();

			m_ScheduledReportJobs = new CronJob[userReports.Count];

			for (int i = 0; i < m_ScheduledReportJobs.Length; ++i)
			{
				// Declared inside the loop body, so each job's delegate captures its own report.
				var report = userReports[i];

				DateTime time;
				// HHmm requires exactly four digits, so "0930" parses to 09:30 while "930" and
				// "2460" are rejected.
				if (!DateTime.TryParseExact(report.scheduledTime, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				{
					Debug.LogWarning("Received report (" + report.id + ") with invalid scheduledTime!");
					continue;
				}

				m_ScheduledReportJobs[i] = CronJob.Create(
					CronJob.Interval.Day,
					time,
					delegate
					{
						Reports.ReportGenerator.GenerateReport(CoroutineBehaviour.instance, report);
					},
					true
				);

				m_ScheduledReportJobs[i].name = nameof(CronJob) + "_Report";
			}
		}

		/// <summary>
		/// Releases each job and nulls its slot; the array itself is only replaced by
		/// RefreshReportCronJobs.
		/// </summary>
		private void ReleaseReportCronJobs()
		{
			for (int i = 0; i < m_ScheduledReportJobs.Length; ++i)
			{
				if (m_ScheduledReportJobs[i] != null)
				{
					m_ScheduledReportJobs[i].Release();
					m_ScheduledReportJobs[i] = null;
				}
			}
		}

		/// <summary>
		/// Linear search; returns null when no facility has the ID.
		/// </summary>
		public UserFacility GetUserFacilityByID(uint userFacilityID)
		{
			return userFacilities.Find(facility => facility.id == userFacilityID);
		}

		public UserObstacle GetUserObstacleByID(uint userObstacleID)
		{
			return userObstacles.Find(obstacle => obstacle.id == userObstacleID);
		}

		public UserAircraft GetUserAircraftByID(uint userAircraftID)
		{
			return userAircraft.Find(aircraft => aircraft.id == userAircraftID);
		}

		/// <summary>
		/// Finds items whose facility ID at snapshotDate matches; the two methods below do the same
		/// for obstacles and aircraft.
		/// </summary>
		public UserFacility[] GetFacilitiesInFacility(DateTime snapshotDate, uint userFacilityID)
		{
			return userFacilities.FindAll(facility => facility.GetFacilityID(snapshotDate) == userFacilityID).ToArray();
		}

		public UserObstacle[] GetObstaclesInFacility(DateTime snapshotDate, uint userFacilityID)
		{
			return userObstacles.FindAll(obstacle => obstacle.GetFacilityID(snapshotDate) == userFacilityID).ToArray();
		}

		public UserAircraft[] GetAircraftInFacility(DateTime snapshotDate, uint userFacilityID)
		{
			return userAircraft.FindAll(aircraft => aircraft.GetFacilityID(snapshotDate) == userFacilityID).ToArray();
		}

		/// <summary>
		/// Matches an item if the ID appears in any of its facility IDs, regardless of date.
		/// </summary>
		public UserFacility[] GetFacilitiesInFacilityOnAnyDate(uint userFacilityID)
		{
			return userFacilities.FindAll(facility => facility.GetFacilityIDs().Contains(userFacilityID)).ToArray();
		}

		public UserObstacle[] GetObstaclesInFacilityOnAnyDate(uint userFacilityID)
		{
			return userObstacles.FindAll(obstacle => obstacle.GetFacilityIDs().Contains(userFacilityID)).ToArray();
		}

		public UserAircraft[] GetAircraftInFacilityOnAnyDate(uint userFacilityID)
		{
			return userAircraft.FindAll(aircraft => aircraft.GetFacilityIDs().Contains(userFacilityID)).ToArray();
		}

		public UserAircraft[] GetAircraftForStatus(int status)
		{
			return userAircraft.FindAll(aircraft => aircraft.status == status).ToArray();
		}

		/// <summary>
		/// The list must already be sorted by UserFacility.Comparer. For example, inserting B into
		/// [A, C] makes BinarySearch return ~1 (-2), which flips back to index 1. If a match is
		/// found, the error is logged but the item is still inserted at that index.
		/// </summary>
		public void AddFacility(UserFacility userFacility)
		{
			int searchIndex = userFacilities.BinarySearch(userFacility, new UserFacility.Comparer());

			if (searchIndex < 0)
			{
				searchIndex = ~searchIndex;
			}
			else
			{
				CrashReporter.LogError("AddFacility: Facility already exists!");
			}

			Debug.Log("add user facility: " + userFacility.nameA + " " + userFacility.nameB);
			userFacilities.Insert(searchIndex, userFacility);
		}

		/// <summary>
		/// Same sorted insert as AddFacility, for obstacles.
		/// </summary>
		public void AddObstacle(UserObstacle userObstacle)
		{
			int searchIndex = userObstacles.BinarySearch(userObstacle, new UserObstacle.Comparer());

			Debug.Log(string.Format("Index: {0}", searchIndex));
			if (searchIndex < 0)
			{
				searchIndex = ~searchIndex;
			}
			else
			{
				CrashReporter.LogError("AddObstacle: Obstacle already exists!");
			}

			userObstacles.Insert(searchIndex, userObstacle);
		}

		/// <summary>
		/// Same sorted insert as AddFacility, for aircraft.
		/// </summary>
		public void AddAircraft(UserAircraft plane)
		{
			int searchIndex = userAircraft.BinarySearch(plane, new UserAircraft.Comparer());

			if (searchIndex < 0)
			{
				searchIndex = ~searchIndex;
			}
			else
			{
				CrashReporter.LogError("AddAircraft: Aircraft already exists!");
			}

			userAircraft.Insert(searchIndex, plane);
		}

		/// <summary>
		/// Appends without sorting, then rebuilds all report jobs.
		/// </summary>
		public void AddReport(UserReport report)
		{
			userReports.Add(report);
			RefreshReportCronJobs();
		}

		/// <summary>
		/// Works on currentUser's list and replaces every report with a matching id.
		/// </summary>
		public void UpdateReport(UserReport report)
		{
			for (int i = 0; i < currentUser.userReports.Count; i++)
			{
				if (currentUser.userReports[i].id == report.id)
				{
					currentUser.userReports[i] = report;
				}
			}

			RefreshReportCronJobs();
		}

		/// <summary>
		/// Removes only the first report with a matching id.
		/// </summary>
		public void RemoveReport(UserReport report)
		{
			for (int i = 0; i < currentUser.userReports.Count; i++)
			{
				if (currentUser.userReports[i].id == report.id)
				{
					currentUser.userReports.RemoveAt(i);
					break;
				}
			}

			RefreshReportCronJobs();
		}

		/// <summary>
		/// Stored under the same per-user key that Initialize reads.
		/// </summary>
		public void SetReportBasePath(string filePath)
		{
			reportBasePath = filePath;
			PlayerPrefs.SetString("User[" + userID + "].ReportBasePath", reportBasePath);
		}

		/// <summary>
		/// Auto logs out the user after a certain amount of time of inactivity
		/// </summary>
		public void ResetSessionTimeOut()
		{
			// The old job is always released first, so repeated calls push the deadline out.
			// Missing preferences or a timeout of 0 minutes leave no job; for example, a timeout
			// of 15 schedules one run 15 minutes from now.
			ReleaseSessionTimeOutCronJob();

			if (userPrefs == null)
			{
				return;
			}

			if (userPrefs.sessionTimeOutInMinutes == 0)
			{
				return;
			}

			m_SessionTimeOutJob = CronJob.Create(
				CronJob.Interval.Once,
				DateTime.Now.AddMinutes(userPrefs.sessionTimeOutInMinutes),
				delegate
				{
					// Runs in order: server logout and local LogOut, then the dialog, then on OK
					// another LogOut, deletion of saved credentials and a load of the Login scene.
					RequestLogOut(delegate
					{
						InfoDialog.Create(AppConstants.errorPrefix + "Session timed out.", "OK", delegate
						{
							LogOut();
							DeleteSavedLoginCredentials();
							SceneManager.LoadScene("Login");
						});
					});
				},
				true
			);

			m_SessionTimeOutJob.name = nameof(CronJob) + "_SessionTimeOut";
		}

		private void ReleaseSessionTimeOutCronJob()
		{
			if (m_SessionTimeOutJob != null)
			{
				m_SessionTimeOutJob.Release();
				m_SessionTimeOutJob = null;
			}
		}

		/// <summary>
		/// Writes the user ID, session token and server mode, then PlayerPrefs.Save persists them.
		/// </summary>
		public void SaveLoginCredentials()
		{
			PlayerPrefs.SetString("LoginCredentials_UserID", userID.ToString());
			PlayerPrefs.SetString("LoginCredentials_SessionToken", sessionToken);
			PlayerPrefs.SetString("LoginCredentials_ServerMode", WebConfig.isDevMode ? "Development" : "Production");
			PlayerPrefs.Save();
		}

		public static void DeleteSavedLoginCredentials()
		{
			PlayerPrefs.DeleteKey("LoginCredentials_UserID");
			PlayerPrefs.DeleteKey("LoginCredentials_SessionToken");
			PlayerPrefs.DeleteKey("LoginCredentials_ServerMode");
		}

		/// <summary>
		/// The out values are always set, even when false is returned. A missing mode defaults to
		/// Production, so isDevMode is false. True is returned only when the user ID parses as a
		/// uint and the token is non-empty; a stored "0" parses and passes.
		/// </summary>
		public static bool GetSavedLoginCredentials(out uint userID, out string sessionToken, out bool isDevMode)
		{
			string userIDStr = PlayerPrefs.GetString("LoginCredentials_UserID", "");
			sessionToken = PlayerPrefs.GetString("LoginCredentials_SessionToken", "");
			string serverMode = PlayerPrefs.GetString("LoginCredentials_ServerMode", "Production");
			isDevMode = (serverMode == "Development");

			if (!uint.TryParse(userIDStr, out userID))
			{
				return false;
			}

			if (string.IsNullOrEmpty(sessionToken))
			{
				return false;
			}

			return true;
		}
	}
}
