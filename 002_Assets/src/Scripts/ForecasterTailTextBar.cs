/*
 * Paints a tail-number bar with a background colour and picks black or white text for contrast.
 */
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
        float luminance = 0.299f * backgroundColor.r + 0.587f * backgroundColor.g + 0.114f * backgroundColor.b;

        // Example: yellow (1,1,0) scores 0.886 and gets black text; pure blue (0,0,1) scores 0.114
        // and gets white.
        if (luminance > 0.5f)
            return Color.black;

        return Color.white;
    }
}
