/*
 * Tints a button's Image with a pressed colour while the left mouse button is held over it, and
 * shows black otherwise; the hover flag comes only from EnterMouseHover and ExitMouseHover, which
 * must be called from pointer enter and exit events.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonColorChanger : MonoBehaviour
{

    [SerializeField]
    private Color _pressedColor = new Color(63 / 255f, 71 / 255f, 90 / 255f);
    private Image _backgroundImage;
    private bool _mouseIsOverButton;
    // Start is called before the first frame update
    void Start()
    {
        _backgroundImage = GetComponent<Image>();
    }

    public void EnterMouseHover()
    {
        _mouseIsOverButton = true;
        Debug.Log("MOUSE OVER BUTTON");
    }

    public void ExitMouseHover()
    {
        _mouseIsOverButton = false;
    }

    // Update is called once per frame
    void Update()
    {
        // The colour is set every frame, so any other colour given to this Image is overwritten.
        if (Input.GetMouseButton(0) && _mouseIsOverButton == true)
        {
            _backgroundImage.color = _pressedColor;
        }
        else
        {
            _backgroundImage.color = Color.black;
        }
    }
}
