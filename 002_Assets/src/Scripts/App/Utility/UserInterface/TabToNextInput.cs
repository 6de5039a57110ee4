/*
 * When Tab is pressed while this object is the selected UI element, moves focus to nextField and
 * simulates a click on it so it is ready for typing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class TabToNextInput : MonoBehaviour
{
    public TMP_InputField nextField; 

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && nextField != null && EventSystem.current.currentSelectedGameObject == gameObject)
        {
            EventSystem.current.SetSelectedGameObject(nextField.gameObject); 
            nextField.OnPointerClick(new PointerEventData(EventSystem.current));  
        }
    }
}
