using Data.Json;
using Data.User;
using UnityEngine;
using UnityEngine.UI;

public class ColorStatusItems : MonoBehaviour
{
    [SerializeField]
    private Image[] _buttonBackgrounds = null;
    
    // Sets all the button colors according to the PREF file based on STATUS CATEGORY index we are dealing with
    void Start()
    {
        // Button i takes the colour of status category i. _buttonBackgrounds needs at least one
        // image per category.
        int i = 0;
        foreach (StatusCategory status_item in UserProfile.currentUser.userPrefs.statusCategories)
        {
            _buttonBackgrounds[i].color = status_item.backgroundColor;
            i++;
        }
    }
}
