// Stand-in of the Unity engine: UnityEngine.EventSystems.EventSystem, which keeps the selected object.
// There is no raycasting: the host's commands call the widgets' handlers themselves.
// EventSystem.current is made on first use when no scene holds one.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        internal bool alreadySelecting => m_SelectionGuard;

        /// <summary>Deselects the selected object (OnDeselect) and selects the given one (OnSelect), as Unity does.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            BaseEventData eventData = new BaseEventData(this);
            if (m_CurrentSelected != null)
                foreach (IDeselectHandler handler in m_CurrentSelected.GetComponents<IDeselectHandler>())
                    Execute(handler, () => handler.OnDeselect(eventData));
            m_CurrentSelected = selected;
            if (m_CurrentSelected != null)
                foreach (ISelectHandler handler in m_CurrentSelected.GetComponents<ISelectHandler>())
                    Execute(handler, () => handler.OnSelect(eventData));
            m_SelectionGuard = false;
        }

        // As ExecuteEvents: only active and enabled components get the event; an exception is logged.
        private static void Execute(object handler, System.Action call)
        {
            if (handler is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                return;
            try
            {
                call();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (s_Current == null)
                s_Current = this;
        }

        protected override void OnDisable()
        {
            if (s_Current == this)
                s_Current = null;
            base.OnDisable();
        }
    }
}
