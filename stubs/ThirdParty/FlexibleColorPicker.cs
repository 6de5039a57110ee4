// Stand-in for the "Flexible Color Picker" asset: the colour picker widget, holding its colour.
using UnityEngine;

public class FlexibleColorPicker : MonoBehaviour
{
    public Color startingColor;

    public Color color { get; set; }
}
