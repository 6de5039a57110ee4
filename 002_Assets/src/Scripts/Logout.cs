using Data.User;
using Data.Json;
using UserInterface.Dialogs;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Logout : MonoBehaviour
{
    /// <summary>
    /// logout from the profile dropdown
    /// </summary>
    public void OnClickLogout()
    {
        // If user is a 'Supervisor'
        if(UserProfile.currentUser.isSupervisor)
        {
            // A supervisor only goes back to Login with this flag set. The saved credentials are
            // kept and no log-out request is sent.
            UserProfile.currentUser.supervisorHasQuit = true;
            SceneManager.LoadScene("Login");
            return;
        }  

        UserProfile.DeleteSavedLoginCredentials();

        OnApplicationWantsToQuit();

    }

    /// <summary>
    /// event defined by user needed to log off
    /// </summary>
    public bool OnApplicationWantsToQuit()
    {
        if (UserProfile.currentUser.isLoggedIn)
        {
            // Tell the server the user wants to log out.
            UserProfile.currentUser.RequestLogOut(OnLogOutComplete);
            // Returning false cancels the quit while the user is logged in. The server log-out
            // runs first, and OnLogOutComplete then returns to Login or quits.
            return false;
        }

        // Else Quit Application.
        return true;
    }

    /// <summary>
    /// return to the login screen, or quit the application on standalone builds
    /// </summary>
    private void OnLogOutComplete()
    {
        Debug.Log("Logged Out");
        if (Application.isEditor || Application.isMobilePlatform)
        {
            SceneManager.LoadScene("Login");
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// log off first when the application wants to quit
    /// </summary>
    private void Awake()
    {
        Application.wantsToQuit += OnApplicationWantsToQuit;
    }

    /// <summary>
    /// remove the quit callback when the behaviour is destroyed
    /// </summary>
    private void OnDestroy()
    {
        // Remove the OnApplicationWantsToQuit event callback.
        Application.wantsToQuit -= OnApplicationWantsToQuit;
    }
}
