/*
 * Initialize sends a single request for the app data. A coroutine on the given owner then replaces
 * the constants, every list and the permission lists with the response's contents, but only when
 * the request succeeds and the server reports success. The id lookups search these lists, while
 * the facility shapes come from a fixed table that does not depend on the server.
 * GetPlaneImageRequests and DownloadPlaneImages fetch aircraft images under each model's file
 * path. GetAircraftTexture later reads the bytes under that same path from the asset cache and
 * keeps one decoded texture per model id until Initialize succeeds again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Json;
using Data.Json.App;
using Systems.Networking;
using UnityEngine;
using Utility;

namespace Data
{
	// The app's catalogue, the same for every user: filled from getAppData.php (AppDataResponse) by Initialize,
	// plus the facility shapes, which are the app's own.
	public static class AppData
	{
		/// <summary>
		/// Starts as a fresh instance rather than null, so reads made before Initialize finishes do
		/// not throw.
		/// </summary>
		public static ServerConstants constants { get; private set; } = new ServerConstants();
		/// <summary>
		/// Each list starts empty and is replaced, not cleared, by Initialize, so references taken
		/// before a reload keep the old contents.
		/// </summary>
		public static List<ObstacleType> obstacleTypes { get; private set; } = new List<ObstacleType>();
		public static List<AircraftCategory> aircraftCategories { get; private set; } = new List<AircraftCategory>();
		public static List<AircraftMake> aircraftTypes { get; private set; } = new List<AircraftMake>();
		public static List<AircraftModel> aircraftModels { get; private set; } = new List<AircraftModel>();
		public static List<HelpAsset> helpAssets { get; private set; } = new List<HelpAsset>();

		// Labels and states of the admin screens' permission toggles
		public static IReadOnlyList<AdminPermission> stufePermissions { get; private set; } = new AdminPermission[0];
		public static IReadOnlyList<AdminPermission> tabAccessPermissions { get; private set; } = new AdminPermission[0];
		public static IReadOnlyList<AdminPermission> writeAccessPermissions { get; private set; } = new AdminPermission[0];

		/// <summary>
		/// Unit direction vectors for the shape table below: a shape's segment i runs along its
		/// vector times dimension i.
		/// </summary>
		private static readonly Vector2 Up = new Vector2(0f, 1f), Right = new Vector2(1f, 0f), Down = new Vector2(0f, -1f), Left = new Vector2(-1f, 0f);

		// Segments are listed clockwise from the bottom left corner; lengths in feet.
		private static readonly FacilityShape[] m_FacilityShapes =
		{
			// Rectangle: depth and width, the other two mirror them
			new FacilityShape(FacilityShape.ShapeID.A,
				new[] { Up, Right, Down, Left },
				new[] { 150f, 200f, 150f, 200f },
				new[] { 0, 1, 2, 2, 3, 0 }, true, 0),
			// T: a wide base with a deeper middle, symmetrical
			new FacilityShape(FacilityShape.ShapeID.B,
				new[] { Up, Right, Up, Right, Down, Right, Down, Left },
				new[] { 100f, 50f, 50f, 100f, 50f, 50f, 100f, 200f },
				new[] { 0, 1, 2, 0, 2, 5, 0, 5, 6, 0, 6, 7, 2, 3, 4, 4, 5, 2 }, true, 0),
			// L: deep on the left
			new FacilityShape(FacilityShape.ShapeID.C,
				new[] { Up, Right, Down, Right, Down, Left },
				new[] { 150f, 100f, 75f, 100f, 75f, 200f },
				new[] { 0, 1, 2, 0, 2, 3, 0, 3, 5, 3, 4, 5 }, false, 0),
			// L: deep on the right
			new FacilityShape(FacilityShape.ShapeID.D,
				new[] { Up, Right, Up, Right, Down, Left },
				new[] { 75f, 100f, 75f, 100f, 150f, 200f },
				new[] { 0, 1, 2, 0, 2, 5, 2, 3, 4, 2, 4, 5 }, false, 0),
		};

		/// <summary>
		/// Textures decoded from cached image bytes, keyed by aircraft model id; emptied whenever
		/// Initialize succeeds.
		/// </summary>
		private static Dictionary<int, Texture2D> m_AircraftTextures = new Dictionary<int, Texture2D>();

		/// <summary>
		/// Returns at once; onCompleteCB runs later, and only if the data arrived without error.
		/// The JsonRequest constructor reads UserProfile.currentUser, so that user must already be
		/// set.
		/// </summary>
		public static void Initialize(MonoBehaviour owner, Action onCompleteCB)
		{
			var request = new TeldelixWebRequest<AppDataResponse>(WebConfig.webHostAPI + "getAppData.php", new JsonRequest());
			owner.StartCoroutine(OnGetAppDataResponse(request, onCompleteCB));
		}

		private static IEnumerator OnGetAppDataResponse(TeldelixWebRequest<AppDataResponse> request, Action onCompleteCB)
		{
			yield return request.SendWebRequest();

			// On a transport failure this calls the request's LogOut and stops: the data and the
			// callback are both left untouched.
			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			AppDataResponse response = request.response;
			// err_numb 1 marks success; any other value shows the error and keeps the previous
			// data in place.
			if (response.error.err_numb != 1)
			{
				request.ShowError();
				yield break;
			}

			// The models read the constants when they initialize
			constants = response.constants;
			obstacleTypes = new List<ObstacleType>(response.obstacleTypes);
			aircraftCategories = new List<AircraftCategory>(response.aircraftCategories);
			aircraftTypes = new List<AircraftMake>(response.aircraftTypes);
			// Each make is initialized before aircraftModels is built from make.models.
			foreach (AircraftMake make in aircraftTypes)
			{
				make.Initialize();
			}
			// Flattens the models of every make into one list, in make order; GetAircraftTypeByID
			// searches this list.
			aircraftModels = aircraftTypes.SelectMany(make => make.models).ToList();
			helpAssets = new List<HelpAsset>(response.helpAssets);

			// Splits the server's single permission list by type; each permission lands in the
			// list of its own type, in server order.
			stufePermissions = response.adminPermissions.Where(p => p.PermissionType == AdminPermission.Type.Stufe).ToList();
			tabAccessPermissions = response.adminPermissions.Where(p => p.PermissionType == AdminPermission.Type.TabAccess).ToList();
			writeAccessPermissions = response.adminPermissions.Where(p => p.PermissionType == AdminPermission.Type.WriteAccess).ToList();

			m_AircraftTextures.Clear();

			// Runs only once every list is in place.
			onCompleteCB?.Invoke();
		}

		/// <summary>
		/// Linear search of aircraftModels; returns null when no model has this id, including
		/// before Initialize succeeds.
		/// </summary>
		public static AircraftModel GetAircraftTypeByID(int id)
		{
			return aircraftModels.Find(model => model.id == id);
		}

		/// <summary>
		/// Returns null when no obstacle type has this id.
		/// </summary>
		public static ObstacleType GetObstacleTypeByID(int id)
		{
			return obstacleTypes.Find(obstacleType => obstacleType.id == id);
		}

		/// <summary>
		/// Each of the four ShapeIDs has exactly one entry in the table, so this returns null only
		/// for a value outside the enum.
		/// </summary>
		public static FacilityShape GetFacilityShapeByID(FacilityShape.ShapeID id)
		{
			return Array.Find(m_FacilityShapes, shape => shape.id == id);
		}

		#region Aircraft images

		// An aircraft model's image (top view) is a file on the web host, cached under its path.
		public static List<ImageDownloader.Request> GetPlaneImageRequests(UserAircraft[] aircraft)
		{
			// Aircraft without a model are skipped, and Distinct drops repeated models: for
			// example, three aircraft of two models give two requests.
			return aircraft.Select(a => a.aircraftModel).Where(model => model != null).Distinct()
				.Select(model => new ImageDownloader.Request(WebConfig.webHost + model.GetFilePath(), model.GetFilePath(), model.version, null))
				.ToList();
		}

		public static ImageDownloader DownloadPlaneImages(UserAircraft[] aircraft, Action onCompleteCB)
		{
			// Runs on the shared CoroutineBehaviour instance, not on a caller's object; the
			// callback ignores the downloader argument.
			var downloader = new ImageDownloader(GetPlaneImageRequests(aircraft).ToArray(), CoroutineBehaviour.instance, imageDownloader => onCompleteCB?.Invoke());
			downloader.DownloadImages();
			return downloader;
		}

		public static Texture2D GetAircraftTexture(AircraftModel model)
		{
			Texture2D texture;
			// On a miss, null is returned and nothing is cached when the image's bytes are not in
			// the asset cache, so a later call tries again.
			if (!m_AircraftTextures.TryGetValue(model.id, out texture))
			{
				byte[] bytes = Systems.AssetCache.GetAsset(model.GetFilePath());
				if (bytes == null)
				{
					return null;
				}

				// LoadImage resizes the texture to the decoded image, so the starting 2x2 size
				// does not matter.
				texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
				texture.LoadImage(bytes);
				m_AircraftTextures[model.id] = texture;
			}
			return texture;
		}

		public static Texture2D GetAircraftTexture(UserAircraft aircraft)
		{
			// Throws on a null aircraft; a null model throws inside the overload at model.id.
			return GetAircraftTexture(aircraft.aircraftModel);
		}

		#endregion
	}
}
