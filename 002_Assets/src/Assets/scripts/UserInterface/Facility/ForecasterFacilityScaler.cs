using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ForecasterFacilityScaler : MonoBehaviour
{
    private Vector2 _originalOffsetMin = new Vector2();
    private Vector2 _originalOffsetMax = new Vector2();
    private Vector2 _originalScale = new Vector2();
    
    private bool _leftCollapsed = false;
    private bool _rightCollapsed = false;

    [SerializeField] private RectTransform _rendererRectTransform = null;

    [SerializeField] private ForecasterController _forecasterController = null;
    [SerializeField] private ForecasterFacilityActionsMenu _actionsMenu = null;
    [SerializeField] private CurrentToggleState _currentToggleState;

    void Start()
    {
        _originalOffsetMin = _rendererRectTransform.offsetMin;
        _originalOffsetMax = _rendererRectTransform.offsetMax;
        _originalScale = _rendererRectTransform.localScale;
    }

    public void CollapseLeftPanel()
    {
        _rendererRectTransform.offsetMin = new Vector2(0, _rendererRectTransform.offsetMin.y);
        Vector3 scale = new Vector3(0.5f, 0.5f, 0);
        _rendererRectTransform.localScale += scale;
        
        // Small delay when window is active, so we can initialize the WebGLFacilityDisplay after the UI updates
        // This happens when you select a facility, open the action menu, and then select a different facility
        if (_forecasterController.isActiveAndEnabled)
            StartCoroutine(WaitForUIUpdate(0.03f));
    }
    
    public void CollapseRightPanel()
    {
        _rendererRectTransform.offsetMax = new Vector2(0, _rendererRectTransform.offsetMax.y);
        Vector3 scale = new Vector3(0.5f, 0.5f, 0);
        _rendererRectTransform.localScale += scale;
        
        // Small delay when window is active, so we can initialize the WebGLFacilityDisplay after the UI updates
        // This happens when you select a facility, open the action menu, and then select a different facility
        if (_forecasterController.isActiveAndEnabled)
            StartCoroutine(WaitForUIUpdate(0.05f));
    }
    
    public void ExpandLeftPanel()
    {
        _rendererRectTransform.offsetMin = _originalOffsetMin;
        Vector3 scale = new Vector3(-0.5f, -0.5f, 0);
        _rendererRectTransform.localScale += scale;
        
        // Small delay when window is active, so we can initialize the WebGLFacilityDisplay after the UI updates
        // This happens when you select a facility, open the action menu, and then select a different facility
        if (_forecasterController.isActiveAndEnabled)
            StartCoroutine(WaitForUIUpdate(0.03f));
    }
    
    public void ExpandRightPanel()
    {
        _rendererRectTransform.offsetMax = _originalOffsetMax;
        Vector3 scale = new Vector3(-0.5f, -0.5f, 0);
        _rendererRectTransform.localScale += scale;
        
        // Small delay when window is active, so we can initialize the WebGLFacilityDisplay after the UI updates
        // This happens when you select a facility, open the action menu, and then select a different facility
        if (_forecasterController.isActiveAndEnabled)
            StartCoroutine(WaitForUIUpdate(0.05f));
    }

    IEnumerator WaitForUIUpdate(float timeInSeconds)
    {
        yield return new WaitForSecondsRealtime(timeInSeconds);
        _forecasterController.Initialize();
        _forecasterController._facilityController.SelectedEntityView = null;
        _currentToggleState.ForecasterActionsMenuIsOpen = false;
    }

}
