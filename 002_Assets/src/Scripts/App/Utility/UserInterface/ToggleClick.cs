/*
 * Plays the shared button sound each time the attached Toggle's value changes, including changes
 * made from code.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleClick : MonoBehaviour
{
    public void Awake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(OnClick_Toggle);
    }

    private void OnClick_Toggle(bool isOn)
    {
        AudioManager.PlayButtonSound();
    }
}
