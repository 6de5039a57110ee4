/*
 * Edits the user's major, minor and ramp grid spacings and draws major and minor grid lines.
 * Initialize clones the preferences for unit conversion, fills the inputs in the preferred unit
 * and creates two child line renderers sized to the grid rect. DrawGrids then reads spacings from
 * the live preferences and builds a vertical and horizontal line set for each grid. Close parses
 * the inputs back into feet, stores them in the live preferences and saves them. A separate
 * handler opens a status picker and applies its result to the first status swatch.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UserInterface.Generic;
using UserInterface.Facility;
using UserInterface.Dialogs;

public class GridsUnitsController : MonoBehaviour
{
    #region SerializeFields
    [SerializeField] private TMP_InputField _majorGridInputField;
    [SerializeField] private TMP_InputField _majorGridLineWeightInputField;
    [SerializeField] private TMP_InputField _minorGridInputField;
    [SerializeField] private TMP_InputField _minorGridLineWeightInputField;
    [SerializeField] private TMP_InputField _rampGridInputField;
    [SerializeField] private TMP_InputField _rampGridLineWeightInputField;
    /// <summary>
    /// Line thickness passed to GetGridLines for the minor and major grids.
    /// </summary>
    [SerializeField] private float m_MinorGridWidth = 1f;
    [SerializeField] private float _majorGridWidth = 5f;
    [SerializeField] private LineRendererUI _majorGridRenderer;
    [SerializeField] private LineRendererUI _minorGridRenderer;
    [SerializeField] private FacilityRenderer _facilityScreenRenderer;
    [SerializeField] private FacilityRenderer _forecasterScreenRenderer;
    private RectTransform _backContainer;
    /// <summary>
    /// A copy taken in Initialize; only its unit conversions are used, while spacing values are
    /// read from and written to the live preferences.
    /// </summary>
    private Data.Json.UserPrefs _userPrefs;
    private LineRendererUI.Line[] _majorGridLines;
    private LineRendererUI.Line[] _minorGridLines;
    [SerializeField] private GameObject _gridRendererRect;
    [SerializeField] private Image[] m_StatusCategories;

    #endregion

    /// <summary>
    /// Inputs are filled with SetTextWithoutNotify so no change events fire, and each call creates
    /// two new child renderers and points the fields at them.
    /// </summary>
    public void Initialize()
    {
        // clone the user prefs
        _userPrefs = new Data.Json.UserPrefs(Data.User.UserProfile.currentUser.userPrefs);

        // update the UI based on the unit tpe
        _majorGridInputField.SetTextWithoutNotify(_userPrefs.ConvertFeetToPreferredUnit(_userPrefs.majorGrid).ToString());
        _minorGridInputField.SetTextWithoutNotify(_userPrefs.ConvertFeetToPreferredUnit(_userPrefs.minorGrid).ToString());
        _rampGridInputField.SetTextWithoutNotify(_userPrefs.ConvertFeetToPreferredUnit(_userPrefs.rampGrid).ToString());

        // These replace any renderers set in the inspector; the minor renderer is created after
        // the major one, so it is a later sibling and is drawn over it.
        _majorGridRenderer = CreateChildObject<LineRendererUI>("MajorGrid Renderer", _gridRendererRect.transform);
        _minorGridRenderer = CreateChildObject<LineRendererUI>("MinorGrid Renderer", _gridRendererRect.transform);
    }
    public void DrawGrids()
    {
        // Spacings come from the live preferences in feet and are used directly as rect units, so
        // one foot spans one unit of the renderer rect.
        float majorGridSpacing = Data.User.UserProfile.currentUser.userPrefs.majorGrid;
        float minorGridSpacing = Data.User.UserProfile.currentUser.userPrefs.minorGrid;

        // a spacing below 0.01 draws no lines, as in the facility renderer
        if (majorGridSpacing >= 0.01f)
        {
            // The line array is kept in a field and handed to the renderer, which draws inside its
            // own rect.
            _majorGridLines = GetGridLines(_majorGridRenderer.rectTransform.rect, majorGridSpacing, _majorGridWidth);
        
            _majorGridRenderer.Initialize(_majorGridLines);
            _majorGridRenderer.color = AppConstants.majorGridColor;
        }

        if (minorGridSpacing >= 0.01f)
        {
            _minorGridLines = GetGridLines(_minorGridRenderer.rectTransform.rect, minorGridSpacing, m_MinorGridWidth);
        
            _minorGridRenderer.Initialize(_minorGridLines);
            _minorGridRenderer.color = AppConstants.minorGridColor;
        }
        
    }
    /// <summary>
    /// Vertical lines fill the first vCount slots and horizontal lines the rest. Example: a
    /// 100-wide rect with spacing 30 gives ceil(3.33)+1 = 5 vertical lines at offsets 0, 30, 60, 90
    /// and 120, the last beyond the right edge.
    /// </summary>
    LineRendererUI.Line[] GetGridLines(Rect bounds, float spacing, float thickness)
    {
        // Rejects a zero or tiny spacing, which would make the line counts huge or undefined.
        if (spacing <= 0.001f)
        {
            throw new System.ArgumentOutOfRangeException("spacing", "spacing is too small.");
        }

        int vCount = Mathf.CeilToInt(bounds.width / spacing) + 1;
        int hCount = Mathf.CeilToInt(bounds.height / spacing) + 1;
        LineRendererUI.Line[] lines = new LineRendererUI.Line[vCount + hCount];

        for (int i = 0; i < vCount; i++)
        {
            Vector2 start = new Vector2(bounds.min.x + (i * spacing), bounds.min.y);
            Vector2 end = new Vector2(bounds.min.x + (i * spacing), bounds.max.y);
            lines[i] = new LineRendererUI.Line(start, end, thickness);
        }

        for (int i = 0; i < hCount; i++)
        {
            Vector2 start = new Vector2(bounds.min.x, bounds.min.y + (i * spacing));
            Vector2 end = new Vector2(bounds.max.x, bounds.min.y + (i * spacing));
            lines[vCount + i] = new LineRendererUI.Line(start, end, thickness);
        }
        return lines;
    }

    /// <summary>
    /// The picker is seeded with a fixed status text and blue, and its result always goes to the
    /// first status swatch, with the label colour chosen to contrast with the picked colour.
    /// </summary>
    public void OnClickMajorGridColorSquare()
    {
        int index = 0;
        string testStatus = "test";
        Color testColor = Color.blue;

        // show the color select dialogue
        StatusPickerDialog.Create(testStatus, testColor, (string outStatus, Color outColor) =>
        {
            m_StatusCategories[index].GetComponentInChildren<Text>().color = AppConstants.GetTextColorForBackground(outColor);
            m_StatusCategories[index].GetComponentInChildren<Text>().text = outStatus;
            m_StatusCategories[index].color = outColor;
        });
    }
    public void Close()
    {
        float parsedValue;

        // A field that fails to parse leaves that preference unchanged; parsing follows the
        // current culture's number format.
        if (float.TryParse(_majorGridInputField.text, out parsedValue))
        {
            // The clone's unit preference converts the typed value back to feet.
            Data.User.UserProfile.currentUser.userPrefs.majorGrid = _userPrefs.ConvertPreferredUnitToFeet(parsedValue);
        }
        if (float.TryParse(_minorGridInputField.text, out parsedValue))
        {
            Data.User.UserProfile.currentUser.userPrefs.minorGrid = _userPrefs.ConvertPreferredUnitToFeet(parsedValue);
        }
        if (float.TryParse(_rampGridInputField.text, out parsedValue))
        {
            Data.User.UserProfile.currentUser.userPrefs.rampGrid = _userPrefs.ConvertPreferredUnitToFeet(parsedValue);
        }
        
        // Preferences are saved even when no field parsed.
        Data.User.UserProfile.currentUser.userPrefs.SavePreferences();
    }
    
    /// <summary>
    /// Builds a child anchored and pivoted at the bottom-left corner and sized to the grid rect's
    /// current width and height, so its coordinates start at that rect's lower-left.
    /// </summary>
    private T CreateChildObject<T>(string name, Transform parent) where T : Component
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent);
        // SetParent keeps world scale by default, so local scale is reset to one.
        obj.transform.localScale = Vector3.one;
        obj.AddComponent<RectTransform>();
        obj.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
        obj.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 0f);
        obj.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
        obj.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _gridRendererRect.GetComponent<RectTransform>().rect.width);
        obj.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _gridRendererRect.GetComponent<RectTransform>().rect.height);
        obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

        // Returns an existing component when T is already present, as for RectTransform, instead
        // of adding a second one.
        if (obj.GetComponent<T>() != null)
        {
            return obj.GetComponent<T>();
        }

        return obj.AddComponent<T>();
    }

    
}
