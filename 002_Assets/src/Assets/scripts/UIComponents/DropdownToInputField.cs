using TMPro;
using UnityEngine;

/// <summary>
/// Copies the dropdown’s selected option text into a TMP_Text field.
/// </summary>
public class DropdownToInputField : MonoBehaviour
{
    public TMP_Dropdown dropdown;   // Your TMP_Dropdown
    public TMP_Text     rateLabel;  // The TMP_Text that displays the current rate

    void Start()
    {
        // Whenever the user picks a new dropdown item, call OnDropdownChanged:
        dropdown.onValueChanged.AddListener(OnDropdownChanged);

        // Initialize so that the field matches whatever is currently selected:
        UpdateLabel(dropdown.value);
    }

    void OnDropdownChanged(int index)
    {
        UpdateLabel(index);
    }

    private void UpdateLabel(int index)
    {
        // Get the text of the selected option:
        string selectedText = dropdown.options[index].text;

        // Display it in your TMP_Text:
        rateLabel.text = selectedText;
    }
}
