/*
 * Holds the three layered Images of one row, which ColumnController recolours; Initialize replaces
 * background and foreground, clearing the circle sprite when no foreground existed.
 */
using UnityEngine;
using UnityEngine.UI;


public class ColumnImagesController : MonoBehaviour
{
    [SerializeField]
    public Image _background;

    [SerializeField]
    public Image _foreground;

    [SerializeField]
    public Image _circle;

    public void Initialize(Image background, Image foreground)
    {
        if(_foreground == null)
        {
            _circle.sprite = null;
        }

        _background = background;
        _foreground = foreground;
    }

    public void SetEntry()
    {
        _circle.enabled = true;
    }
}
