/*
 * Forces all text typed into the attached input field to uppercase.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_InputField))]
public class UpperCaseInput : MonoBehaviour
{
    private TMP_InputField inputField;

    private void Awake()
    {
        inputField = GetComponent<TMP_InputField>();
        inputField.onValueChanged.AddListener(ForceUppercase);
    }

    private void ForceUppercase(string text)
    {
        string formatedText = text.ToUpper(); // Convert to uppercase
        // Assigning the text fires onValueChanged again. The second call finds the text already
        // uppercase and stops there.
        if (text != formatedText) // Prevent infinite loop
        {
            inputField.text = formatedText;
            inputField.caretPosition = formatedText.Length; // Keep cursor at the end
        }
    }
}
