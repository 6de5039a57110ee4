/*
 * Shapes its RectTransform into a line every frame. Width comes from length and height from
 * thickness, and it is anchored at startPoint. When goRight is false it is rotated 180 degrees
 * about Z. In the editor, Reset fills in the rect and the image colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILineDrawer : MonoBehaviour
{
    public RectTransform lineRect;
    public Vector2 startPoint = Vector2.zero;
    public float length = 100f;
    public float thickness = 3f;
    public Color lineColor = Color.white;
    public bool goRight = true;

    void Reset()
    {
        lineRect = this.GetComponent<RectTransform>();
        this.GetComponent<Image>().color = lineColor;
    }

    void Update()
    {
        UpdateLine();
    }

    void UpdateLine()
    {
        if (lineRect == null)
            return;

        this.GetComponent<Image>().color = lineColor;
        lineRect.sizeDelta = new Vector2(length, thickness);

        float directionAngle = goRight ? 0.0f : 180.0f;
        lineRect.localEulerAngles = new Vector3(0f, 0f, directionAngle);

        lineRect.anchoredPosition = startPoint;
    }
}
