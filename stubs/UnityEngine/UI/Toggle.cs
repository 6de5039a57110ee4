// Stand-in of the Unity engine: UnityEngine.UI.Toggle, an on/off widget, optionally one of a ToggleGroup.
// Setting isOn fires onValueChanged when the value changes; a click flips it when active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
            if (setMemberValue)
                m_Group = newGroup;
            if (newGroup != null && IsActive())
                newGroup.RegisterToggle(this);
            if (newGroup != null && isOn && IsActive())
                newGroup.NotifyToggleOn(this);
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        // In an active group that does not allow switching off, the last toggle on stays on.
        private void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            // Unity also fades the checkmark graphic here (PlayEffect); this stub has no graphic
            // and changes only the value, the group and the callback.
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }

        /// <summary>
        /// Unity's Toggle also flips on submit through ISubmitHandler, but this stub reacts only to
        /// a left click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            InternalToggle();
        }
    }
}
