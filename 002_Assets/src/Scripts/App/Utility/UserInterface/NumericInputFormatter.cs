/*
 * When editing ends, shows the number with two decimals and comma grouping without notifying
 * listeners, for example 1234.5 becomes 1,234.50. Text that does not parse clears the field.
 */
using UnityEngine;
using TMPro;
using System.Globalization;

public class NumericInputFormatter : MonoBehaviour
{
    public TMP_InputField inputField;

    private void Start()
    {
        inputField.onEndEdit.AddListener(FormatNumber);

    }

    private void FormatNumber(string input)
    {

        // NumberStyles.Any accepts group separators, so the formatted text parses again on the
        // next edit.
        if (double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out double number))
        {
            inputField.SetTextWithoutNotify(number.ToString("N2", CultureInfo.InvariantCulture));
        }
        else
        {
           inputField.SetTextWithoutNotify(string.Empty);
        }
    }
}
