/*
 * A toggle that works normally with desktop controls. On mobile it ignores single taps: a double
 * tap or double click turns it on through the base handler, or turns it off directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleEx : Toggle
{
   public override void OnPointerClick(PointerEventData eventData)
    {
        if (AppConstants.useMobileControls == false)
        {
            base.OnPointerClick(eventData);
        }
        else
        {
            if (eventData.clickCount == 2 || (Input.touchCount == 1 && Input.GetTouch(0).tapCount == 2))
            {
                if (isOn)
                {
                    isOn = false;
                }
                else
                {
                    // On
                    base.OnPointerClick(eventData);
                }
            }
        }
    }
}
