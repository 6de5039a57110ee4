using UnityEngine;
using UnityEngine.UI;

// A switch of two segments (two toggles of one ToggleGroup): the first segment on means enabled / the first choice.
public class TwoSegmentController : MonoBehaviour
{
    public Toggle[] _toggles;

    // Turns the segment at index on and the other off, without calling their handlers
    public void SetToggleWithoutNotify(int index)
    {
        for (int i = 0; i < _toggles.Length; i++)
        {
            _toggles[i].SetIsOnWithoutNotify(i == index);
        }
    }

    public bool EnabledToggle()
    {
        return _toggles[0].isOn;
    }
}
