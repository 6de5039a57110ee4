// Stand-in of the Unity engine: UnityEngine.EventSystems.PointerEventData, the data of a pointer event.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        public int clickCount { get; set; }

        public Vector2 position { get; set; }

        public GameObject pointerDrag { get; set; }
    }
}
