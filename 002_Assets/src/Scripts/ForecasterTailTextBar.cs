using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForecasterTailTextBar : MonoBehaviour
{
    #region SerializeFields

    [SerializeField] private Image _background;
    [SerializeField] private TMP_Text _tailText;

    #endregion

    public void UpdateTailTextBar(string tail, Color color)
    {
        _background.color = color;
        _tailText.text = tail;
        _tailText.color = ComputeTextColor(color);
    }

    private Color ComputeTextColor(Color backgroundColor)
    {
        // Compute the percieved luminance of the color
        Color c = backgroundColor;
        float L = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;

        if (L > 0.5f)
            return Color.black;

        return Color.white;
    }
}
