/*
 * Shrinks or widens a renderer's RectTransform as side panels collapse and expand. Start captures
 * the starting offsets and scale so later calls can restore them. Each collapse zeroes one
 * horizontal offset and adds 0.5 to the x and y scale; each expand restores that offset and takes
 * 0.5 back off.
 */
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
        // Scale changes add up: from 1, collapsing both panels gives 2, and expanding one brings
        // it back to 1.5, so collapse and expand calls must stay paired.
        _rendererRectTransform.offsetMin = new Vector2( 0, _rendererRectTransform.offsetMin.y );
        _rendererRectTransform.localScale += new Vector3( 0.5f, 0.5f, 0f );
    }

    public void CollapseRightPanel()
    {
        _rendererRectTransform.offsetMax = new Vector2( 0, _rendererRectTransform.offsetMax.y );
        _rendererRectTransform.localScale += new Vector3( 0.5f, 0.5f, 0f );
    }

    public void ExpandLeftPanel()
    {
        _rendererRectTransform.offsetMin = _originalOffsetMin;
        _rendererRectTransform.localScale += new Vector3( -0.5f, -0.5f, 0f );
    }

    public void ExpandRightPanel()
    {
        _rendererRectTransform.offsetMax = _originalOffsetMax;
        _rendererRectTransform.localScale += new Vector3( -0.5f, -0.5f, 0f );
    }

    /// <summary>
    /// Restores the captured state outright, undoing any number of unpaired collapse or expand
    /// calls.
    /// </summary>
    public void ResetRenderer()
    {
        _rendererRectTransform.offsetMin = _originalOffsetMin;
        _rendererRectTransform.offsetMax = _originalOffsetMax;
        _rendererRectTransform.localScale = _originalScale;
    }
}
