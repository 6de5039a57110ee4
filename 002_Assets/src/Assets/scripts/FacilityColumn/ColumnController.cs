/*
 * Paints a vertical stack of row slots, each holding a background, foreground and circle Image,
 * with sprites for plain bars, caps, handles, cap extenders and one-day circles. Every method
 * indexes the shared _columnImages array directly by row, so a row at or beyond its length throws
 * IndexOutOfRangeException. The usual sequence is ResetColumns to blank the rows, then one draw
 * call per row. Only ResetColumns restores image scales, so it must run before a row drawn by
 * DrawOneDayStay is reused for another shape. Foreground layers are tinted with the caller's
 * colour at half brightness.
 */
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Facility;
using TMPro;

public class ColumnController : MonoBehaviour
{
    /// <summary>
    /// One entry per row; row numbers passed to the draw methods index straight into this array.
    /// </summary>
    [SerializeField]
    public ColumnImagesController[] _columnImages;

    /// <summary>
    /// The sprites below are assigned in the Inspector and swapped onto a row's images by the draw
    /// methods.
    /// </summary>
    [SerializeField]
    private Sprite _backgroundBar;

    [SerializeField]
    private Sprite _rightHandleFG;

    [SerializeField]
    private Sprite _rightHandleBG;

    [SerializeField]
    private Sprite _rightCapBG;

    [SerializeField]
    private Sprite _rightCapFG;

    [SerializeField]
    private Sprite _rightCapCircle;

    [SerializeField]
    private Sprite _leftHandleBG;

    [SerializeField]
    private Sprite _leftHandleFG;

    [SerializeField]
    private Sprite _leftCapBG;

    [SerializeField]
    private Sprite _leftCapFG;

    [SerializeField]
    private Sprite _leftCapCircle;

    [SerializeField]
    private Sprite _capExtenderBG;

    [SerializeField]
    private Sprite _capExtenderFG;

    [SerializeField]
    private Sprite _CircleBG;

    [SerializeField]
    private Sprite _CircleFG;

    [SerializeField]
    private Sprite _CircleCenter;

    [SerializeField]
    public TMP_Text TailText;

    /// <summary>
    /// Blanks rows 0 to rowCount-1: every scale returns to one, undoing DrawOneDayStay's 0.75 and
    /// 0.5 shrink, and all three images end hidden.
    /// </summary>
    public void ResetColumns(int rowCount)
    {
        for (int i = 0; i < rowCount; i++)
        {
            _columnImages[i]._background.gameObject.SetActive(true);
            _columnImages[i]._foreground.gameObject.SetActive(true);

            _columnImages[i]._foreground.rectTransform.localScale = Vector3.one;
            _columnImages[i]._background.rectTransform.localScale = Vector3.one;
            _columnImages[i]._circle.rectTransform.localScale = Vector3.one;

            // After the activate-then-deactivate pair, background and foreground end inactive
            // whatever their previous state.
            _columnImages[i]._background.gameObject.SetActive(false);
            _columnImages[i]._foreground.gameObject.SetActive(false);
            _columnImages[i]._circle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Changes only the background to the plain bar sprite; the row object, foreground and circle
    /// keep whatever the previous call left.
    /// </summary>
    public void DrawOneBarWithHandle(int row, Color c)
    {
        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.gameObject.SetActive(true);
        _columnImages[row]._background.sprite = _backgroundBar;
        _columnImages[row]._background.color = c;
    }

    /// <summary>
    /// Activates the row object and all three layers. For example, colour (1, 0.8, 0.4, 0.5) gives
    /// a background of exactly that colour and a foreground of (0.5, 0.4, 0.2) with alpha 1,
    /// because the three-argument Color constructor sets alpha to 1. The circle's colour is not
    /// touched; only its sprite changes.
    /// </summary>
    public void SetLeftCap(int row, Color color)
    {
        _columnImages[row].gameObject.SetActive(true);

        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.gameObject.SetActive(true);
        _columnImages[row]._background.sprite = _leftCapBG;
        _columnImages[row]._background.color = color;

        _columnImages[row]._foreground.enabled = true;
        _columnImages[row]._foreground.gameObject.SetActive(true);
        _columnImages[row]._foreground.sprite = _leftCapFG;
        _columnImages[row]._foreground.color = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f);

        _columnImages[row]._circle.gameObject.SetActive(true);
        _columnImages[row]._circle.enabled = true;
        _columnImages[row]._circle.sprite = _leftCapCircle;
    }

    /// <summary>
    /// Same layering and tinting as SetLeftCap, using the right-hand sprites.
    /// </summary>
    public void SetRightCap(int row, Color color)
    {
        _columnImages[row].gameObject.SetActive(true);

        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.gameObject.SetActive(true);
        _columnImages[row]._background.sprite = _rightCapBG;
        _columnImages[row]._background.color = color;

        _columnImages[row]._foreground.enabled = true;
        _columnImages[row]._foreground.gameObject.SetActive(true);
        _columnImages[row]._foreground.sprite = _rightCapFG;
        _columnImages[row]._foreground.color = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f);

        _columnImages[row]._circle.gameObject.SetActive(true);
        _columnImages[row]._circle.enabled = true;
        _columnImages[row]._circle.sprite = _rightCapCircle;
    }

    /// <summary>
    /// A handle uses the cap layering without the circle, which is hidden here.
    /// </summary>
    public void SetRightHandle(int row, Color color)
    {
        _columnImages[row].gameObject.SetActive(true);
        _columnImages[row]._circle.gameObject.SetActive(false);
        _columnImages[row]._background.gameObject.SetActive(true);

        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.sprite = _rightHandleBG;
        _columnImages[row]._background.color = color;

        _columnImages[row]._foreground.gameObject.SetActive(true);
        _columnImages[row]._foreground.enabled = true;
        _columnImages[row]._foreground.sprite = _rightHandleFG;
        _columnImages[row]._foreground.color = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f);
    }

    /// <summary>
    /// Mirror of SetRightHandle, using the left-hand sprites.
    /// </summary>
    public void SetLeftHandle(int row, Color color)
    {
        _columnImages[row].gameObject.SetActive(true);
        _columnImages[row]._circle.gameObject.SetActive(false);
        _columnImages[row]._background.gameObject.SetActive(true);

        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.sprite = _leftHandleBG;
        _columnImages[row]._background.color = color;

        _columnImages[row]._foreground.gameObject.SetActive(true);
        _columnImages[row]._foreground.enabled = true;
        _columnImages[row]._foreground.sprite = _leftHandleFG;
        _columnImages[row]._foreground.color = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f);
    }

    /// <summary>
    /// Unlike DrawOneBarWithHandle, this hides the foreground and circle so that only the bar
    /// shows; the row object itself is not activated.
    /// </summary>
    public void DrawBarAtRow(int row, Color color)
    {
        _columnImages[row]._foreground.gameObject.SetActive(false);
        _columnImages[row]._circle.gameObject.SetActive(false);

        _columnImages[row]._background.gameObject.SetActive(true);
        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.sprite = _backgroundBar;
        _columnImages[row]._background.color = color;
    }

    /// <summary>
    /// Same layering as the handle methods, with the extender sprites and the circle hidden.
    /// </summary>
    public void DrawCapExtender(int row, Color color)
    {
        _columnImages[row].gameObject.SetActive(true);
        _columnImages[row]._circle.gameObject.SetActive(false);

        _columnImages[row]._background.gameObject.SetActive(true);
        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.sprite = _capExtenderBG;
        _columnImages[row]._background.color = color;

        _columnImages[row]._foreground.gameObject.SetActive(true);
        _columnImages[row]._foreground.enabled = true;
        _columnImages[row]._foreground.sprite = _capExtenderFG;
        _columnImages[row]._foreground.color = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f);
    }

    /// <summary>
    /// The argument is used as a row count: rows 0 to columns-1 get a white plain bar, and their
    /// foregrounds and circles are left as they were.
    /// </summary>
    public void DrawBarWithExit(int columns)
    {
        for (int i = 0; i < columns; i++)
        {
            _columnImages[i]._background.gameObject.SetActive(true);
            _columnImages[i]._background.enabled = true;
            _columnImages[i]._background.sprite = _backgroundBar;
            _columnImages[i]._background.color = Color.white;
        }
    }

    /// <summary>
    /// Stacks three circles: the background at full size, the foreground at 0.75 scale and the
    /// centre at 0.5 scale. These scales persist until ResetColumns runs. The row object is not
    /// activated here.
    /// </summary>
    public void DrawOneDayStay(int row, Color c)
    {
        _columnImages[row]._background.gameObject.SetActive(true);
        _columnImages[row]._background.enabled = true;
        _columnImages[row]._background.sprite = _CircleBG;
        _columnImages[row]._background.color = c;

        _columnImages[row]._foreground.gameObject.SetActive(true);
        _columnImages[row]._foreground.enabled = true;
        _columnImages[row]._foreground.sprite = _CircleFG;
        _columnImages[row]._foreground.color = new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f);
        // The scale is set after the sprite, so the shrink applies to the circle sprite just
        // assigned.
        _columnImages[row]._foreground.rectTransform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

        _columnImages[row]._circle.gameObject.SetActive(true);
        _columnImages[row]._circle.enabled = true;
        _columnImages[row]._circle.sprite = _CircleCenter;
        _columnImages[row]._circle.rectTransform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
    }

    /// <summary>
    /// Delegates to the row's SetEntry, which only enables the circle component; it neither
    /// activates the circle's GameObject nor changes its sprite.
    /// </summary>
    private void SetAircraftEntry(int row)
    {
        _columnImages[row].SetEntry();
    }
}
