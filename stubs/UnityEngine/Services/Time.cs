// Stand-in of the Unity engine: UnityEngine.Time, set by the frame loop (UnityStandIn.Player).
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static float s_DeltaTime;
        internal static float s_Time;

        /// <summary>Seconds since the previous frame (at most 1/3 s, as Unity's maximumDeltaTime).</summary>
        public static float deltaTime => s_DeltaTime;

        /// <summary>Seconds of game time at the start of this frame.</summary>
        public static float time => s_Time;

        /// <summary>
        /// Counts from when this class was initialized, not from the player's start as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
    }
}
