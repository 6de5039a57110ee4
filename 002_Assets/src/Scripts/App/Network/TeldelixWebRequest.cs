/*
 * Sends one HTTP request to the server, parses the reply into a typed JSON response and then
 * decides whether to retry, ask the user or end the session. SendWebRequest is a coroutine that
 * builds a new UnityWebRequest for every attempt: a GET, a JSON POST or a multipart POST,
 * depending on which constructor filled the fields. It shows a waiting dialog after a second and
 * retries connection failures and unusable replies up to autoRetryCount extra times. Afterwards it
 * offers a Retry/Cancel dialog, shows an error dialog whose OK logs out, or just ends; callers
 * then read request, response and isError.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using UserInterface.Dialogs;

using Data.Json;
using Data.Config;
using Data.User;
using UnityEngine.SceneManagement;
using Utility;

/// <summary>
/// ResponseType is filled by JsonUtility; the parsed object is kept in response and exposed as its
/// base type through responseHeader for code that only knows ITeldelixWebRequest, such as
/// InternalServerError.
/// </summary>
public class TeldelixWebRequest<ResponseType> : ITeldelixWebRequest where ResponseType : JsonResponse
{
    const float m_WaitingIndicatorTimeDelay = 1.0f;
    
    string m_Url;
    JsonRequest m_RequestJson;
    MultipartFormFileSection m_FileSection;

    /// <summary>
    /// Replaced by a new UnityWebRequest on every attempt, so url, responseCode, error and
    /// downloadHandler describe the latest attempt; it stays null until SendWebRequest starts, and
    /// those properties throw when read before then.
    /// </summary>
    public UnityWebRequest request { get; private set; }
    public bool ignoreFatalErrors { get; set; }
    public bool autoRetryForever { get; set; }
    public bool showWaitingIndicator { get; set; } = true;
    public bool canUserRetry { get; set; } = true;
    /// <summary>
    /// Counts extra attempts after the first: with the default 3 the inner loop runs with counts 3,
    /// 2, 1 and 0, so up to four sends happen before giving up, unless autoRetryForever keeps it
    /// going.
    /// </summary>
    public int autoRetryCount { get; set; } = 3;
    
    public ResponseType response { get; private set; }

    /// <summary>
    /// True when there is no parsed response or the latest attempt ended in a transport or HTTP
    /// failure; a parsed reply whose error node holds a server error code still counts as not an
    /// error here.
    /// </summary>
    public bool isError
    {
        get
        {
            return (request.result != UnityWebRequest.Result.Success && request.result != UnityWebRequest.Result.InProgress) || response == null;
        }
    }

    public JsonResponse responseHeader => response;

    public string url => request.url;

    public bool isNetworkError => request.result == UnityWebRequest.Result.ConnectionError
            || request.result == UnityWebRequest.Result.DataProcessingError;

    public bool isHttpError => request.result == UnityWebRequest.Result.ProtocolError;

    public long responseCode => request.responseCode;
    public string error => request.error;
    public DownloadHandler downloadHandler => request.downloadHandler;

    WaitingDialog m_WaitingDialog;

    public TeldelixWebRequest(string url) 
    {
        m_Url = url;
    }

    public TeldelixWebRequest(string url, JsonRequest requestJson)
    {
        m_Url = url;
        m_RequestJson = requestJson;
    }

    public TeldelixWebRequest(string url, JsonRequest requestJson, MultipartFormFileSection fileSection)
    {
        m_Url = url;
        m_RequestJson = requestJson;
        m_FileSection = fileSection;
    }

    public TeldelixWebRequest(int orgID, string folderName)
    {
        
    }

    /// <summary>
    /// Runs the same coroutine on the shared CoroutineBehaviour instance, so the caller does not
    /// wait and must check the result properties later.
    /// </summary>
    public void SendWebRequestNoWait()
    {
        CoroutineBehaviour.instance.StartCoroutine(SendWebRequest());
    }

    public IEnumerator SendWebRequest() 
    {
        bool userWantsToRetry = false;
        // Computed once per call; it only controls the retry log lines below.
        bool useInfoLogs = Application.isEditor || Debug.isDebugBuild || UserProfile.currentUser.isDeveloper || AppConstants.verboseLoggingEnabled;
        do
        {
            // Reset on every user-driven retry, so pressing Retry grants a full new set of
            // automatic attempts.
            int retryCount = autoRetryCount;

            do
            {
                // A UnityWebRequest can be sent only once, so each attempt builds a new one from
                // the stored url, JSON and file section.
                if (m_FileSection != null)
                {
                    request = CreateRequest(m_Url, m_RequestJson, m_FileSection);
                }
                else if (m_RequestJson != null)
                {
                    request = CreateRequest(m_Url, m_RequestJson);
                }
                else
                {
                    request = CreateRequest(m_Url);
                }

                UnityWebRequestAsyncOperation asyncOperation = request.SendWebRequest();
                // The session timeout is reset on every attempt, retries included.
                UserProfile.currentUser.ResetSessionTimeOut();

                float timeElapsed = 0.0f;
                bool userWantsToAbort = false;
                while (!asyncOperation.isDone)
                {
                    // The indicator appears only once the request has run for at least one second,
                    // and no second one is created while m_WaitingDialog is set.
                    if (timeElapsed >= m_WaitingIndicatorTimeDelay && showWaitingIndicator && m_WaitingDialog == null)
                    {
                        m_WaitingDialog = WaitingDialog.Create(() =>
                        {
                            // Cancelling the indicator logs the user out and makes the coroutine
                            // stop at the next frame without any further dialogs.
                            userWantsToAbort = true;
                            LogOut();
                        });
                    }

                    yield return null;
                    // Time.deltaTime is scaled game time, so the one-second delay stretches with
                    // Time.timeScale.
                    timeElapsed += Time.deltaTime;

                    if (userWantsToAbort)
                    {
                        yield break;
                    }
                }

                if (userWantsToAbort)
                {
                    yield break;
                }

                // Connection failures are retried at once with no pause, unlike unusable replies
                // below, which wait three real-time seconds before the next attempt.
                if (request.result == UnityWebRequest.Result.ConnectionError)
                {
                    if (useInfoLogs && retryCount > 0)
                    {
                        Debug.Log("TeldelixWebRequest: Network error. Retrying...");
                    }

                    retryCount--;
                    continue;
                }
                else if (request.result == UnityWebRequest.Result.ProtocolError ||
                         request.result == UnityWebRequest.Result.DataProcessingError)
                {
                    // Lose connection to server such as network issues or the format/integrity of the response cannot be guaranteed.
                    // If enough internet connection is their, the network server will send back a 5XX error or equivalent
                    break;
                }

                var responseText = request.downloadHandler.text;
                // A parse exception is swallowed so that the null check below treats malformed
                // text the same way as an empty reply.
                try
                {
                    // Try to parse an error from the reply
                    response = JsonUtility.FromJson<ResponseType>(responseText);
                }
                catch (Exception)
                {

                }

                if ((Application.isEditor || Debug.isDebugBuild || UserProfile.currentUser.isDeveloper) && AppConstants.verboseWebRequestLogs)
                {
                    Debug.Log("Response Body: " + responseText);
                }


                if (response == null)
                {
                    if (useInfoLogs && retryCount > 0)
                    {
                        Debug.Log("TeldelixWebRequest: Empty response or parse error. Retrying...");
                    }

                    retryCount--;
                    yield return new WaitForSecondsRealtime(3.0f);
                    continue;
                }

                if (response.error != null)
                {
                    // All good, exit retry loop
                    break;
                }
                else
                {
                    // A reply that parses but lacks the error node is discarded, so it is retried
                    // and, if attempts run out, isError stays true.
                    response = null;

                    if (useInfoLogs && retryCount > 0)
                    {
                        Debug.Log("TeldelixWebRequest: No error node found in response. Retrying...");
                    }

                    retryCount--;
                    yield return new WaitForSecondsRealtime(3.0f);
                    continue;
                }

            } 
            while (autoRetryForever || retryCount >= 0);

            // The indicator is removed before any retry or error dialog is shown.
            if (m_WaitingDialog != null)
            {
                GameObject.Destroy(m_WaitingDialog.gameObject);
            }

            // The Retry/Cancel prompt is offered for connection failures and for replies that
            // stayed unusable, but not for HTTP or data-processing failures, which go to the fatal
            // branch. With canUserRetry off, a connection failure or empty reply ends the
            // coroutine silently, and only isError reports it.
            if (canUserRetry &&
                (request.result == UnityWebRequest.Result.ConnectionError ||
                 (response == null &&
                  request.result != UnityWebRequest.Result.ProtocolError &&
                  request.result != UnityWebRequest.Result.DataProcessingError)))
            {
                bool userMadeChoice = false;
                ConfirmDialog.Create("There was a problem communicating with the server.", "Retry", "Cancel", (bool didRetry) =>
                {
                    userMadeChoice = true;
                    userWantsToRetry = didRetry;
                });

                // WaitUntil checks the flag every frame until the dialog callback sets it.
                yield return new WaitUntil(() => userMadeChoice);
                // In a do-while, continue jumps to the while (userWantsToRetry) test: Retry
                // restarts the whole attempt cycle, and Cancel ends the coroutine with no further
                // dialog.
                continue;
            }
            else if (request.result == UnityWebRequest.Result.ProtocolError ||
                     request.result == UnityWebRequest.Result.DataProcessingError ||
                     response?.error.err_numb == -3 ||
                     // We should never use err_numb == -1, but these are not under our control, log out any way
                     response?.error.err_numb == -1 ||
                     response?.error.err_numb == 0)
            {
                // With ignoreFatalErrors set, the coroutine ends without a dialog or logout and
                // leaves the failure to the caller.
                if (ignoreFatalErrors)
                {
                    break;
                }

                ShowError();
                break;
            }

            // Reached on success and for any other server error number; the caller inspects
            // response.error itself.
            break;
        } 
        while (userWantsToRetry);
    }

    UnityWebRequest CreateRequest(string url)
    {
        return UnityWebRequest.Get(url);
    }

    /// <summary>
    /// Put is used because it uploads the raw UTF-8 bytes; the verb is then switched to POST with a
    /// JSON content type, so the body is sent as-is rather than form-encoded.
    /// </summary>
    UnityWebRequest CreateRequest(string url, JsonRequest json)
    {
        if (json == null)
        {
            throw new ArgumentNullException(nameof(json), "JSON data cannot be null.");
        }

        string requestText = json.ToJson();
        
        if (!((Application.isEditor || Debug.isDebugBuild || UserProfile.currentUser.isDeveloper) && AppConstants.verboseWebRequestLogs)
            && AppConstants.verboseLoggingEnabled)
        {
            Debug.Log("Request: " + url);
        }

        UnityWebRequest request = UnityWebRequest.Put(url, Encoding.UTF8.GetBytes(requestText));
        request.method = "POST";
        request.SetRequestHeader("Content-Type", "application/json");
        
        return request;
    }

    /// <summary>
    /// Builds a multipart form: the request JSON as a part named "json" (file name "json"),
    /// followed by the caller's file section. Both arguments are required, and a null one throws
    /// before anything is sent.
    /// </summary>
    UnityWebRequest CreateRequest(string url, JsonRequest json, MultipartFormFileSection fileSection)
    {
        if (json == null)
        {
            throw new ArgumentNullException(nameof(json), "JSON data cannot be null.");
        }

        if (fileSection == null)
        {
            throw new ArgumentNullException(nameof(fileSection), "File data cannot be null.");
        }

        string requestText = json.ToJson();
        List<IMultipartFormSection> formSections = new List<IMultipartFormSection>();
        formSections.Add(new MultipartFormFileSection("json", requestText, Encoding.UTF8, "json"));
        formSections.Add(fileSection);

        // Verbose builds log the full JSON body; otherwise only the URL is logged, and only when
        // verbose logging is on.
        if ((Application.isEditor || Debug.isDebugBuild || UserProfile.currentUser.isDeveloper) && AppConstants.verboseWebRequestLogs)
        {
            Debug.Log("Request: " + url + " " + requestText);
        }
        else if (AppConstants.verboseLoggingEnabled)
        {
            Debug.Log("Request: " + url);
        }

        return UnityWebRequest.Post(url, formSections);
    }

    /// <summary>
    /// Transport and HTTP failures are reported from the request result; any other case, including
    /// a parsed reply carrying a server code, goes to InternalServerError.
    /// </summary>
    public void ShowError()
    {
        if (request.result != UnityWebRequest.Result.InProgress && request.result != UnityWebRequest.Result.Success)
        {
            RequestError(request);
        }
        else if (response == null || response.error == null)
        {
            InternalServerError(this);
        }
        else
        {
            InternalServerError(this);
        }
    }
    /// <summary>
    /// Each failure kind gets its own message and every dialog logs out on OK; any other result
    /// shows nothing.
    /// </summary>
    void RequestError(UnityWebRequest request)
    {
        if (request.result == UnityWebRequest.Result.ConnectionError)
        {
            InfoDialog.Create(AppConstants.errorPrefix + "Lost connection.", "OK", LogOut);
        }
        else if (request.result == UnityWebRequest.Result.DataProcessingError)
        {
            InfoDialog.Create(AppConstants.errorPrefix + "Failed to process request response.", "OK", LogOut);
        }
        else if (request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogWarning("Http Code: " + request.responseCode.ToString());
            InfoDialog.Create(AppConstants.errorPrefix + "HTTP Error: " + request.responseCode.ToString(), "OK", LogOut);
        }
    }
    void InternalServerError(ITeldelixWebRequest request)
    {
        var jsonResponse = request.responseHeader ?? new JsonResponse();

        // err_numb -3 is treated as an expired session and gets its own message instead of the API
        // details.
        if (jsonResponse.error.err_numb == -3)
        {
            InfoDialog.Create(AppConstants.errorPrefix + "Session expired.", "OK", LogOut);
        }
        else
        {
            // The API name is the last path segment without its extension: a path of
            // "/api/get_user.php" gives "get_user".
            var pathUri = new UriBuilder(request.url).Path;
            var apiName = Path.GetFileNameWithoutExtension(pathUri);

            // The detailed server description is only logged; when the code is 0, the raw reply
            // body is logged instead.
            if (jsonResponse.error.err_numb != 0) {
                // Log the detailed message, but only show the user the generic error
                Debug.LogWarning(jsonResponse.error.err_desc);
            } else {
                Debug.LogWarning(request.downloadHandler.text);
            }

            // The dialog shows the API name, the error number, the app version and the build
            // configuration name, and logs out on OK.
            InfoDialog.Create(AppConstants.errorPrefix + "Internal Server Error:\nAPI: " + apiName + 
                "\nCode: " + jsonResponse.error.err_numb + "\nVersion: " 
                + Application.version + " " + BuildConfig.current.configName, "OK", LogOut);
        }
    }

    /// <summary>
    /// Ends the current session, deletes the stored login credentials and loads the Login scene;
    /// every error dialog and the waiting-dialog cancel use it.
    /// </summary>
    public void LogOut()
    {
        UserProfile.currentUser.LogOut();
        UserProfile.DeleteSavedLoginCredentials();
        SceneManager.LoadScene("Login");
    }
}
