// Helper of the Unity engine stand-in (not Unity API): the player loop. Loads the first scene, then
// runs frames on demand: Start for new scripts, Update, coroutines, LateUpdate, end of frame
// (WaitForEndOfFrame, deferred destroys, scene loads). Time advances with real time.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace UnityStandIn
{
    public static class Player
    {
        /// <summary>The shortest frame, in seconds (about 100 frames a second at most).</summary>
        const double k_MinFrameSeconds = 0.01;
        /// <summary>Unity's Time.maximumDeltaTime.</summary>
        const float k_MaxDeltaTime = 1f / 3f;
        /// <summary>Frames in a row without work before the player counts as idle.</summary>
        const int k_IdleFrames = 3;

        static readonly Stopwatch s_Clock = new Stopwatch();

        /// <summary>True once Application.Quit() was accepted; PlayerPrefs are saved then.</summary>
        public static bool hasQuit => Application.s_QuitRequested;

        /// <summary>What Application.platform says (a test may play a mobile player); set it before Start.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>Starts the player: ends what an earlier start left (every object, also those kept by
        /// DontDestroyOnLoad, and a quit), then loads the scene (Scenes/&lt;name&gt;.json) at once: its
        /// scripts get Awake and OnEnable; Start and Update come with the first frame.</summary>
        public static void Start(string scene)
        {
            foreach (Transform root in World.s_Roots.ToArray())
                World.DestroyNow(root.gameObject);
            World.s_SceneToLoad = null;
            Application.s_QuitRequested = false;
            Views.LoadScene(scene);
            s_Clock.Restart();
        }

        /// <summary>Runs one frame.</summary>
        public static void RunFrame()
        {
            double elapsed = s_Clock.Elapsed.TotalSeconds;
            if (elapsed < k_MinFrameSeconds)
                Thread.Sleep(TimeSpan.FromSeconds(k_MinFrameSeconds - elapsed));
            Time.s_DeltaTime = Math.Min((float)s_Clock.Elapsed.TotalSeconds, k_MaxDeltaTime);
            Time.s_Time += Time.s_DeltaTime;
            s_Clock.Restart();
            World.RunFrame();
            Input.EndFrame();
            if (Application.s_QuitRequested)
                PlayerPrefs.Save();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !hasQuit; i++)
                RunFrame();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame) or the timeout; true if it holds.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 30f)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (hasQuit || watch.Elapsed.TotalSeconds > timeoutSeconds)
                    return false;
                RunFrame();
            }
            return true;
        }

        /// <summary>Runs frames until, for a few frames in a row, no web request is in flight, no coroutine
        /// waits on time or on an operation, and no destroy or scene load is pending; false on timeout.</summary>
        public static bool RunUntilIdle(float timeoutSeconds = 30f)
        {
            int quiet = 0;
            return RunUntil(() =>
            {
                quiet = IsBusy ? 0 : quiet + 1;
                return quiet > k_IdleFrames;
            }, timeoutSeconds);
        }

        static bool IsBusy => UnityWebRequest.AnyInFlight() || World.s_SceneToLoad != null || World.HasPendingWork();
    }
}
