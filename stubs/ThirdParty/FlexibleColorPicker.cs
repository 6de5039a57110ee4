// Stand-in for the "Flexible Color Picker" asset: the colour picker widget, holding its colour; the
// host's `set <path> #RRGGBB` picks a colour as a user's pick in the widget does.
using UnityEngine;

public class FlexibleColorPicker : MonoBehaviour, UnityStandIn.ISettable
{
    public Color startingColor;

    public Color color { get; set; }

    string UnityStandIn.ISettable.Set(string value)
    {
        if (!ColorUtility.TryParseHtmlString(value, out Color picked))
            throw new System.ArgumentException("\"" + value + "\" is no colour (#RRGGBB)");
        color = picked;
        return "color=#" + ColorUtility.ToHtmlStringRGBA(color);
    }
}
