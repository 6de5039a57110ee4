/*
 * Shows a date in a header cell as the weekday's first letter and the day of month.
 */
using System;

using UnityEngine;

public class ForecasterDaySetter : MonoBehaviour
{
    public TMPro.TMP_Text DateText;
    public TMPro.TMP_Text DayText;
    public void Initialize(DateTime date)
    {
        char letter = date.DayOfWeek.ToString()[0];
        DayText.text = letter.ToString();
        DateText.text = date.Day.ToString();
    }

}
