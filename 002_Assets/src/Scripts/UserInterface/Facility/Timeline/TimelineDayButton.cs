/*
 * Sets up one day entry in a timeline: Initialize joins its toggle to the shared toggle group and
 * shows the day number as text.
 */
using UnityEngine;

namespace UserInterface.Facility.Timeline {
    public sealed class TimelineDayButton : MonoBehaviour {
        [SerializeField] private UnityEngine.UI.Toggle m_Toggle;
        [SerializeField] private UnityEngine.UI.Text m_txtDay;

        public void Initialize( UnityEngine.UI.ToggleGroup toggleGroup, int day ) {
            m_Toggle.group = toggleGroup;
            m_txtDay.text = day.ToString();
        }
    }
}
