/*
 * Fires m_OnHold once when a pointer pressed on this object stays down for over one second while
 * the mouse stays within 10 pixels of where the press began. The pointer callbacks arm and reset
 * the timer, and Update advances it each frame.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UserInterface.Events {
    public class ButtonHoldEvent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
        [SerializeField] private UnityEvent m_OnHold;
        
        private bool m_IsDown;
        private Vector3 m_StartPosition;
        private float m_TimeElapsed;
        
        public void OnPointerDown(PointerEventData evData) {
            m_IsDown = true;
            m_TimeElapsed = 0;
            m_StartPosition = Input.mousePosition;
        }

        public void OnPointerUp(PointerEventData evData) {
            m_IsDown = false;
            m_TimeElapsed = 0;
        }

        private void Update() {
            if( m_IsDown == false ) return;
            
            // Moving more than 10 pixels cancels the hold until the next press, so a drag never
            // counts as a hold.
            if( Vector3.Distance( Input.mousePosition, m_StartPosition ) > 10 ) {
                m_IsDown = false;
                return;
            }
                
            m_TimeElapsed += Time.deltaTime;

            if( m_TimeElapsed > 1 ) {
                m_OnHold.Invoke();
                // Disarming here makes one press fire the event only once.
                m_IsDown = false;
            }
        }
    }
}
