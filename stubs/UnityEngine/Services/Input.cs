// Stand-in of the Unity engine: UnityEngine.Input with no keyboard, mouse or touch headless
// (no key held, no button pressed, no touch, the mouse at the screen's origin).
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
        public static Vector3 mousePosition => Vector3.zero;

        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static int touchCount => 0;

        public static Touch[] touches => new Touch[0];

        public static Touch GetTouch(int index) => touches[index];

        public static bool GetKey(KeyCode key) => false;

        public static bool GetKeyDown(KeyCode key) => false;

        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetMouseButtonUp(int button) => false;
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
