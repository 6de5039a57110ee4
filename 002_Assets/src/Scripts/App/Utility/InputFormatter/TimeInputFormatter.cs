/*
 * When editing ends, rewrites the field as a number padded to four digits, for example 930 becomes
 * 0930. Text that does not parse clears the field.
 */
using UnityEngine;
using TMPro;
using System.Globalization;

public class TimeInputFormatter : MonoBehaviour
{
    public TMP_InputField inputField;

    private void Start()
    {
        inputField.onEndEdit.AddListener(FormatTime);

    }

    private void FormatTime(string input)
    {

        if (double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out double number))
        {
            inputField.text = number.ToString("0000", CultureInfo.InvariantCulture);
        }
        else
        {
            inputField.text = "";
        }
    }
}
