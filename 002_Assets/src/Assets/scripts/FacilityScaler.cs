using UnityEngine;
using TMPro;

public class FacilityScaler : MonoBehaviour
{
    private Vector2 _originalOffsetMin;
    private Vector2 _originalOffsetMax;
    private Vector3 _originalScale;

    [SerializeField]
    private RectTransform _rendererRectTransform;

    void Start()
    {
        _originalOffsetMin = _rendererRectTransform.offsetMin;
        _originalOffsetMax = _rendererRectTransform.offsetMax;
        _originalScale = _rendererRectTransform.localScale;
    }

    void Update()
    {

    }

    public void CollapseLeftPanel()
    {
        _rendererRectTransform.offsetMin = new Vector2( 0, _rendererRectTransform.offsetMin.y );
        Vector3 sca = new Vector3( 0.5f, 0.5f, 0f );
        _rendererRectTransform.localScale += sca;
    }

    public void CollapseRightPanel()
    {
        _rendererRectTransform.offsetMax = new Vector2( 0, _rendererRectTransform.offsetMax.y );
        Vector3 sca = new Vector3( 0.5f, 0.5f, 0f );
        _rendererRectTransform.localScale += sca;
    }

    public void ExpandLeftPanel()
    {
        _rendererRectTransform.offsetMin = _originalOffsetMin;
        Vector3 sca = new Vector3( -0.5f, -0.5f, 0f );
        _rendererRectTransform.localScale += sca;
    }

    public void ExpandRightPanel()
    {
        _rendererRectTransform.offsetMax = _originalOffsetMax;
        Vector3 sca = new Vector3( -0.5f, -0.5f, 0f );
        _rendererRectTransform.localScale += sca;
    }

    public void ResetRenderer()
    {
        _rendererRectTransform.offsetMin = _originalOffsetMin;
        _rendererRectTransform.offsetMax = _originalOffsetMax;
        _rendererRectTransform.localScale = _originalScale;
    }
}
