/*
 * Fills one date header cell: it tints the background and writes the abbreviated weekday and the
 * month and day, formatted with the current culture.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DayDateColumn : MonoBehaviour
{
    public Image background;
    public TMP_Text dayText;
    public TMP_Text dateText;

    public void Setup(DateTime date, Color color)
    {
        background.color = color;
        dayText.text = date.ToString("ddd");           // "Mon", "Tue"
        dateText.text = date.ToString("MMM dd");       // "Jan 03"
    }
}
