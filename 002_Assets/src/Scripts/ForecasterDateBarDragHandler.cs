/*
 * Turns horizontal drags on the date bar into one-day steps of the forecaster, closing the actions
 * menu first. A coroutine then ignores drags for _dragDelay seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class ForecasterDateBarDragHandler : MonoBehaviour, IDragHandler
{
    [SerializeField] private ForecasterController _forecasterController;
    [SerializeField] private ForecasterFacilityActionsMenu _forecasterFacilityActionsMenu;
    [SerializeField] private float _dragDelay = 0.1f;

    private float _previousDragX;
    private bool _canDrag = true;

    public void OnDrag(PointerEventData eventData)
    {
        if (!_canDrag)
        {
            return;
        }
        _forecasterFacilityActionsMenu.CloseMenu();
        _forecasterFacilityActionsMenu.gameObject.SetActive(false);

        // Moving right of the last x steps a day back. _previousDragX starts at 0, so a first drag
        // at positive x does that.
        if (eventData.position.x > _previousDragX)
        {
            _forecasterController.OnClickDateLeft();
            _previousDragX = eventData.position.x;
        }
        else
        {
            _forecasterController.OnClickDateRight();
            _previousDragX = eventData.position.x;
        }

        StartCoroutine(Drag());
    }

    private IEnumerator Drag()
    {
        _canDrag = false;
        while (!_canDrag)
        {
            yield return new WaitForSeconds(_dragDelay);
            _canDrag = true;
        }
    }
}
