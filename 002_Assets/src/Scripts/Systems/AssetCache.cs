using System.IO;
using UnityEngine;

namespace Systems
{
	// Downloaded files kept under the app's data folder by name (a relative path such as
	// "facilities/3/Background.png"), each with the version it was downloaded at beside it.
	public static class AssetCache
	{
		private static string basePath { get { return Path.Combine(Application.persistentDataPath, "AssetCache"); } }

		/// <summary>
		/// The cached file's bytes, or null if it was never downloaded.
		/// </summary>
		public static byte[] GetAsset(string name)
		{
			string path = GetPath(name);
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		public static bool HasAsset(string name, int version)
		{
			string versionPath = GetPath(name) + ".version";
			return File.Exists(GetPath(name)) && File.Exists(versionPath) && File.ReadAllText(versionPath) == version.ToString();
		}

		public static void SetAsset(string name, int version, byte[] bytes)
		{
			string path = GetPath(name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
			File.WriteAllText(path + ".version", version.ToString());
		}

		private static string GetPath(string name)
		{
			return Path.Combine(basePath, name);
		}
	}
}
