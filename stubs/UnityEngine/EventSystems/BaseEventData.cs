// Stand-in of the Unity engine: UnityEngine.EventSystems.BaseEventData, the data of a UI event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        // The event system the event belongs to; nothing reads it back here.
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
