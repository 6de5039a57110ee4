/*
 * Plays the shared button sound whenever the Button on the same object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonClick : MonoBehaviour
{
    public void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick_Button);
    }

    private void OnClick_Button()
    {
        AudioManager.PlayButtonSound();
    }
}
