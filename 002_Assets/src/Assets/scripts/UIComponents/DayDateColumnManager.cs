/*
 * Shows a strip of day columns centred on an anchor date, 22 days either side, each coloured by
 * whether it is the anchor, a weekend or a weekday. Columns are created once from the prefab into
 * a pool, then re-dated and recoloured in place whenever the anchor changes. Start creates the
 * pool and fills it with today's window. BuildStrip indexes the pool directly, so it needs the
 * pool built first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DayDateColumnManager : MonoBehaviour
{
    public GameObject dayDateColumnPrefab;
    public Color weekdayColor = new Color(0.85f, 0.85f, 0.85f);
    public Color weekendColor = new Color(0.75f, 0.75f, 0.75f);
    public Color anchorColor = new Color(1.0f, 1.0f, 0.5f);

    private List<DayDateColumn> pool = new List<DayDateColumn>();

    private const int daysBefore = 22;
    private const int daysAfter = 22;

    /// <summary>
    /// 45 is daysBefore + daysAfter + 1 for the anchor. If either constant changes, this must
    /// change too, or BuildStrip reads past the end of the pool.
    /// </summary>
    private int TotalColumns => 45;
    private bool poolCreated;

    void Start()
    {
        BuildPool();
        BuildStrip(DateTime.Today);
    }

    private void BuildPool()
    {
        // Stops a second call from creating another full set of columns.
        if (poolCreated)
        {
            return;
        }

        for (int i = 0; i < TotalColumns; i++)
        {
            GameObject go = Instantiate(dayDateColumnPrefab, transform);

            DayDateColumn col = go.GetComponent<DayDateColumn>();

            pool.Add(col);
        }

        poolCreated = true;
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Fills the entire ±22‐day window around 'anchorDate'.
    /// If anchor == Today, index 22 will be highlighted.
    /// </summary>
    public void BuildStrip(DateTime anchorDate)
    {
        int i = 0;
        // Offsets -22 to 22 map to pool indices 0 to 44, so offset 0 (the anchor) lands at index
        // 22.
        for (int offset = -daysBefore; offset <= daysAfter; offset++)
        {
            DateTime date = anchorDate.AddDays(offset);
            DayDateColumn col = pool[i];
            Color color;

            if (offset == 0)
            {
                color = anchorColor; // highlight the anchor date
            }
            else
            {
                // Alternate weekend: check DayOfWeek
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    color = weekendColor;
                else
                    color = weekdayColor;
            }

            col.Setup(date, color);
            i++;
        }

        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    ///  Call this whenever the system "anchor date" changes (e.g. user picks a new date).
    /// </summary>
    public void OnUserSelectedNewAnchor(DateTime newAnchor)
    {
        BuildStrip(newAnchor);
    }

    private Color GetColorForDate(DateTime date)
    {
        if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
            return Color.red;
        return Color.gray;
    }
}
