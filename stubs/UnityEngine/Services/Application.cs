// Stand-in of the Unity engine: UnityEngine.Application, a Linux player (not the editor, not mobile),
// or the platform a test sets in UnityStandIn.Player.platform.
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised by each Debug.Log*, with the log type.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Asked by Quit(); a handler returning false keeps the player running.</summary>
        public static event Func<bool> wantsToQuit;

        internal static bool s_QuitRequested;

        public static RuntimePlatform platform => Player.platform;

        public static bool isEditor => false;

        public static bool isMobilePlatform => platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android;

        /// <summary>The app's version (Unity's bundle version); the stand-in says "1.0.0".</summary>
        public static string version => "1.0.0";

        /// <summary>The user's data folder: $TELDELIX_DATA_DIR when set, else ~/.config/unity3d/Teldelix.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TELDELIX_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Teldelix");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Ends the player unless a wantsToQuit handler says no; PlayerPrefs are written then (and
        /// again at the end of that frame, should it run).</summary>
        public static void Quit()
        {
            // A handler that throws ends Quit with that exception here; Unity logs it and asks the
            // next handler.
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    if (!handler())
                        return;
            s_QuitRequested = true;
            PlayerPrefs.Save();
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
