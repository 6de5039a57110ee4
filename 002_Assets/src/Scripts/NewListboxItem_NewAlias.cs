using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// this class handles the entirety of the adding new aliases option in the profile tab of the menu
/// </summary>
public class NewListboxItem_NewAlias : MonoBehaviour
{

    [SerializeField] private Button _btnCancel;
    [SerializeField] private Button _btnSave;
    [SerializeField] public TMP_InputField AliasNameInput;
    [SerializeField] private Toggle _toggle;
    public delegate bool OnAliasCallback(NewListboxItem_NewAlias aliasItem);
    private OnAliasCallback _onSaveCB;
    private OnAliasCallback _onCancelCB;
    public TMP_Text ItemNumber;
    public object userData;
    private ToggleGroup _toggleGroup;
    public uint aliasID { get; private set; }
    public string aliasName { get; private set; }
    /// <summary>
    /// create a new item on the list
    /// </summary>
    public static NewListboxItem_NewAlias Create(
          GameObject prefab
        , string label
        )
    {
        // Create Game Object
        var go = Instantiate(prefab);

        // Get component in child
        var item = go.GetComponent<NewListboxItem_NewAlias>();

        // The component is taken from the instance's root object, so the prefab must carry it
        // there. The result is null if it does not.
        return item;
    }
    
    /// <summary>
    /// set the save and cancel callbacks
    ///  </summary>
    public void Initialize(uint aliasID, string aliasName, OnAliasCallback onSaveCB, OnAliasCallback onRemoveCB)
    {
        // Only the save callback is required. The cancel callback may be null.
        if (onSaveCB == null)
        {
            throw new System.ArgumentNullException("onSaveCB");
        }

        this._onCancelCB = onRemoveCB;
        this._onSaveCB = onSaveCB;
        this.aliasID = aliasID;
        this.aliasName = aliasName;
    }
    
    /// <summary>
    /// cancel the creation of the new alias and clear the input field
    /// </summary>
    public void OnClick_Cancel()
    {
        AliasNameInput.text = string.Empty;
        _btnSave.interactable = false;
        _btnCancel.interactable = false;
    }
    
    /// <summary>
    /// implement a binding to save the contents of the new alias when the user has entered something in the name field
    /// </summary>
    public void OnClick_Save()
    {
        // Before Initialize has run, _onSaveCB is null and a click does nothing.
        _onSaveCB?.Invoke(this);
    }
    
    /// <summary>
    /// enables the controls when toggled on with a name entered, disables them when toggled off
    /// </summary>
    public void OnToggleClick()
    {
        // When the toggle is on but the name is empty, the buttons keep their current state.
        // Turning the toggle off always disables both buttons.
        if(_toggle.isOn && AliasNameInput.text != string.Empty)
        {
            _btnSave.interactable = true;
            _btnCancel.interactable = true;
        }
        else if(!_toggle.isOn)
        {
            _btnSave.interactable = false;
            _btnCancel.interactable = false;
        }
    }

    /// <summary>
    /// when user is selecting the alias text box, toggle on so that they can save info
    /// </summary>
    public void OnSelectInputField(string value)
    {
        _toggle.isOn = true;
    }
    
    /// <summary>
    /// when the text input is filled in, enables user to save info and create new alias
    /// </summary>
    public void OnValueChangedInputField(string Value)
    {
        // Button state here depends only on the text, not on the toggle. Typing enables saving
        // even while the toggle is off.
        if(Value == string.Empty)
        {
            _btnSave.interactable = false;
            _btnCancel.interactable = false;
        }
        else
        {
            _btnSave.interactable = true;
            _btnCancel.interactable = true;
        }
    }
}
