/*
 * Switches an options menu between four panels (labels, grids and units, collision, system) in
 * response to its toggles. The field _currentMenu holds the selected panel and is shared by every
 * method. A toggle handler first calls ClosePanels, which hides all panels and calls Close on the
 * controller of the menu being left, and then records the new menu and calls DisplayPanels.
 * DisplayPanels calls Initialize on the new menu's controller and shows only its panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject _labelsPanel;
    [SerializeField] private GameObject _gridsUnitsPanel;
    [SerializeField] private GameObject _collisionPanel;
    [SerializeField] private GameObject _systemPanel;
    [SerializeField] private GameObject _optionsMenu;

    [Space, Header("Toggles")]
    [SerializeField] private Toggle _labelsToggle;
    [SerializeField] private Toggle _gridsUnitsToggle;
    [SerializeField] private Toggle _collisionToggle;
    [SerializeField] private Toggle _systemsToggle;

    [Space] 
    [SerializeField] private CurrentToggleState _toggleState;
    
    public enum Menu {LABELS, GRIDSUNITS, COLLISION, SYSTEM}

    /// <summary>
    /// Starts as LABELS, the enum's first value. ClosePanels reads it to choose which controller to
    /// close, so it must still hold the previous menu when ClosePanels runs.
    /// </summary>
    private Menu _currentMenu;

    [SerializeField] private GridsUnitsController _gridsUnitsController;
    [SerializeField] private CollisionOptions _collisionOptionsController;
    [SerializeField] private SystemOptions _systemOptionsController;

    /// <summary>
    /// Initializes only the grids-and-units controller and shows no panel.
    /// </summary>
    public void Open()
    {
        _gridsUnitsController.Initialize();
    }
    
    public void OnClickLabelsToggle()
    {
        // When this toggle has just been turned off, the handler does nothing, so only a toggle
        // turning on switches panels.
        if (!_labelsToggle.isOn)
            return;
        
        // Must run before _currentMenu is reassigned, or Close would go to the new menu's
        // controller instead of the old one.
        ClosePanels();
        _currentMenu = Menu.LABELS;
        DisplayPanels();
    }

    public void OnClickGridsUnitsToggle()
    {
        if (!_gridsUnitsToggle.isOn)
            return;

        ClosePanels();
        _currentMenu = Menu.GRIDSUNITS;
        DisplayPanels();
    }

    public void OnClickCollisionToggle()
    {
        if (!_collisionToggle.isOn)
            return;
        ClosePanels();
        _currentMenu = Menu.COLLISION;
        DisplayPanels();
    }

    public void OnClickSystemsToggle()
    {
        if (!_systemsToggle.isOn)
            return;
        
        ClosePanels();
        _currentMenu = Menu.SYSTEM;
        DisplayPanels();
    }
    
    public void DisplayPanels()
    {
        Debug.Log("Displaying panels");
        _optionsMenu.SetActive(true);
        // Example: with GRIDSUNITS, its controller is initialized and only its panel stays active.
        // LABELS has no controller to initialize.
        switch (_currentMenu)
        {
            case Menu.LABELS:
                _labelsPanel.SetActive(true);
                _gridsUnitsPanel.SetActive(false);
                _collisionPanel.SetActive(false);
                _systemPanel.SetActive(false);
                break;
            case Menu.GRIDSUNITS:
                _gridsUnitsController.Initialize();
                _gridsUnitsPanel.SetActive(true);
                _collisionPanel.SetActive(false);
                _labelsPanel.SetActive(false);
                _systemPanel.SetActive(false);
                break;
            case Menu.COLLISION:
                _collisionOptionsController.Initialize();
                _collisionPanel.SetActive(true);
                _labelsPanel.SetActive(false);
                _systemPanel.SetActive(false);
                _gridsUnitsPanel.SetActive(false);
                break;
            case Menu.SYSTEM:
                _systemOptionsController.Initialize();
                _systemPanel.SetActive(true);
                _labelsPanel.SetActive(false);
                _gridsUnitsPanel.SetActive(false);
                _collisionPanel.SetActive(false);
                break;
        }
    }

    public void ClosePanels()
    {
        Debug.Log(_currentMenu.ToString());
        _systemPanel.SetActive(false);
        _labelsPanel.SetActive(false);
        _gridsUnitsPanel.SetActive(false);
        _collisionPanel.SetActive(false);
        // The outer menu is hidden too, so calling ClosePanels on its own closes the whole options
        // menu until DisplayPanels runs.
        _optionsMenu.SetActive(false);
        
        switch (_currentMenu)
        {
            case Menu.GRIDSUNITS:
                _gridsUnitsController.Close();
                break;
            case Menu.COLLISION:
                _collisionOptionsController.Close();
                break;
            case Menu.SYSTEM:
                _systemOptionsController.Close();
                break;
            case Menu.LABELS:
            default:
                break;
        }
    }
}
