/*
 * A web request that callers run as a coroutine through SendWebRequest, then read through its
 * response header and download handler.
 */
using System.Collections;
using Data.Json;
using UnityEngine.Networking;

public interface ITeldelixWebRequest
{
    bool autoRetryForever { get; set; }
    bool showWaitingIndicator { get; set; }
    bool canUserRetry { get; set; }
    JsonResponse responseHeader { get; }
    string url { get; }
    DownloadHandler downloadHandler { get; }

    IEnumerator SendWebRequest();
}
