// Stand-in of the Unity engine: UnityEngine.Input headless: no touch; the keys, mouse buttons and mouse
// position are those the host's commands press (key, drag, rclick; a click or a slider's set releases the
// left button in the next frame). A key or button goes down or up for one frame, as in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        C = 99,
        D = 100,
        I = 105,
        S = 115,
        V = 118,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        LeftAlt = 308,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
    }

    public class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        internal static readonly bool[] s_Button = new bool[3], s_ButtonDown = new bool[3], s_ButtonUp = new bool[3];
        internal static Vector3 s_MousePosition;

        /// <summary>After each frame: what went down or up in it is no longer new.</summary>
        internal static void EndFrame()
        {
            s_Down.Clear();
            System.Array.Clear(s_ButtonDown, 0, 3);
            System.Array.Clear(s_ButtonUp, 0, 3);
        }

        public static Vector3 mousePosition => s_MousePosition;

        /// <summary>
        /// Always zero in this stub; Unity reports the scroll wheel's movement this frame.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static int touchCount => 0;

        public static Touch[] touches => new Touch[0];

        public static Touch GetTouch(int index) => touches[index];

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetMouseButton(int button) => s_Button[button];

        public static bool GetMouseButtonDown(int button) => s_ButtonDown[button];

        public static bool GetMouseButtonUp(int button) => s_ButtonUp[button];
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public class Cursor
    {
        /// <summary>
        /// Does nothing here; Unity replaces the mouse cursor with the texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
