using UnityEngine;
using TMPro;

public class Stepper : MonoBehaviour
{
    public TMP_InputField inputField;
    public float stepValue = 1f;
    public float maxValue = 100f;
    public float minValue = 0f;

    // The number in the InputField
    public float Value
    {
        get { return ParseInput(inputField); }
        set { inputField.text = value.ToString(); }
    }

    // Function to increment the value in the InputField
    public void Increment(TMP_InputField inputField)
    {
        Debug.Log("Incrementing");
        float currentValue = Mathf.Min(ParseInput(inputField) + stepValue, maxValue);
        
        inputField.text = currentValue.ToString("F0");
    }

    // Function to decrement the value in the InputField
    public void Decrement(TMP_InputField inputField)
    {
        Debug.Log("Decrementing");
        float currentValue = Mathf.Max(ParseInput(inputField) - stepValue, minValue);
        inputField.text = currentValue.ToString("F0");  // "F0" for integers
    }

    // Parse the current text of the InputField for float
    private float ParseInput(TMP_InputField inputField)
    {
        float parsedValue;

        // Try to parse the text as a float, if it fails default to 0
        if (float.TryParse(inputField.text, out parsedValue))
        {
            return parsedValue;
        }
        else
        {
            return 0f;
        }
    }
}
