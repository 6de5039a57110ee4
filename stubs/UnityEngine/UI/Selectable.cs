// Stand-in of the Unity engine: UnityEngine.UI.Selectable, the base of the widgets a user works.
// A widget is interactable when its own flag is on and no enabled CanvasGroup above it says no.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IPointerDownHandler, IPointerUpHandler
    {
        // The active selectables, for navigation.
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;

        /// <summary>Turning it off deselects the widget if it is the selected one.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable && ParentGroupAllowsInteraction();
        }

        private bool ParentGroupAllowsInteraction()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                        return false;
                }
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            base.OnDisable();
        }

        /// <summary>Makes this the EventSystem's selected object.</summary>
        public virtual void Select()
        {
            if (EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>Automatic navigation to the right: the interactable selectable that Unity's scoring picks, or null.</summary>
        public Selectable FindSelectableOnRight()
        {
            Vector3 dir = transform.rotation * new Vector3(1f, 0f, 0f);
            RectTransform rt = transform as RectTransform;
            Vector3 pos = transform.TransformPoint(rt != null ? new Vector3(rt.rect.xMax, rt.rect.center.y) : Vector3.zero);
            float maxScore = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable sel in s_Selectables)
            {
                if (sel == this || !sel.IsInteractable())
                    continue;
                RectTransform selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
                float dot = dir.x * myVector.x + dir.y * myVector.y + dir.z * myVector.z;
                if (dot <= 0)
                    continue;
                float score = dot / (myVector.x * myVector.x + myVector.y * myVector.y + myVector.z * myVector.z);
                if (score > maxScore)
                {
                    maxScore = score;
                    bestPick = sel;
                }
            }
            return bestPick;
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        // The press takes the pointer, so it goes to no handler above the widget
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
