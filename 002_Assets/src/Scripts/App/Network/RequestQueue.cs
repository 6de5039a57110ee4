/*
 * Runs web requests one at a time, in the order they were added, through one coroutine on a scene
 * object that is created the first time it is needed. AddRequest queues a request and starts the
 * loop only when nothing is in flight. Flush moves the current request and all later ones from
 * endless automatic retries to a visible waiting indicator with user retry, until the queue is
 * empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public sealed class RequestQueue : MonoBehaviour
{
    private static RequestQueue m_Instance;

    private Queue<ITeldelixWebRequest> m_RequestQueue = new Queue<ITeldelixWebRequest>();
    private ITeldelixWebRequest m_CurrentRequest;
    private bool m_ShouldFlush;

    private void Awake()
    {
        m_Instance = this;
    }

    private void OnDestroy()
    {
        m_Instance = null;
    }
    static RequestQueue GetInstance()
    {
        if (m_Instance == null)
        {
            GameObject gObject = new GameObject("RequestQueue");
            m_Instance = gObject.AddComponent<RequestQueue>();
        }
        return m_Instance;
    }

    public static void AddRequest(ITeldelixWebRequest request)
    {
        RequestQueue requestQueue = GetInstance();
        requestQueue.m_RequestQueue.Enqueue(request);

        // StartCoroutine runs ProcessRequests up to its first yield before returning, so
        // m_CurrentRequest is set at once and later calls do not start a second loop.
        if (m_Instance.m_CurrentRequest == null)
        {
            requestQueue.StartCoroutine(requestQueue.ProcessRequests());
        }

        // Five or more waiting requests trigger a flush, for example a fifth request queued behind
        // one already in flight.
        if (requestQueue.m_RequestQueue.Count >= 5)
        {
            RequestQueue.Flush();
        }
    }

    private IEnumerator ProcessRequests()
    {
        while (m_RequestQueue.Count > 0)
        {
            m_CurrentRequest = m_RequestQueue.Dequeue();
            m_CurrentRequest.autoRetryForever = !m_ShouldFlush;
            m_CurrentRequest.showWaitingIndicator = m_ShouldFlush;
            m_CurrentRequest.canUserRetry = m_ShouldFlush;
            yield return m_CurrentRequest.SendWebRequest();
        }

        m_CurrentRequest = null;
        // Reset only when the queue is empty, so flush mode lasts for the rest of the batch.
        m_ShouldFlush = false;
    }

    public static bool IsEmpty()
    {
        if (m_Instance == null)
            return true;

        if (m_Instance.m_CurrentRequest != null)
            return false;

        return m_Instance.m_RequestQueue.Count == 0;
    }

    public static void Flush()
    {
        if (m_Instance == null)
            return;

        if (m_Instance.m_CurrentRequest != null)
        {
            m_Instance.m_ShouldFlush = true;
            m_Instance.m_CurrentRequest.autoRetryForever = false;
            m_Instance.m_CurrentRequest.showWaitingIndicator = true;
            m_Instance.m_CurrentRequest.canUserRetry = true;
        }
    }
}
