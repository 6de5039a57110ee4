/*
 * Holds the server base URLs in a single scene-persistent instance and exposes them through static
 * properties, switching between production and development host with SetDevelopmentMode.
 */
using UnityEngine;

public class WebConfig : MonoBehaviour
{
    #region Static

    [SerializeField] private string m_WebHostUrl;
    [SerializeField] private string m_DevHostUrl;
    [SerializeField] private string m_APIVersion;
    static WebConfig m_Instance;
    
    string m_CurrentHostUrl;

    public static string webHost { get { return m_Instance.m_CurrentHostUrl; } }
    /// <summary>
    /// With current host 'H/' and version 'v2' this yields 'H/api/v2/'; the static members need
    /// Awake to have set m_Instance first.
    /// </summary>
    public static string webHostAPI { get { return m_Instance.m_CurrentHostUrl + "api/" + m_Instance.m_APIVersion + "/"; } }

    public static bool isDevMode { get; private set; }

    public static void SetDevelopmentMode(bool isDevMode)
    {
        WebConfig.isDevMode = isDevMode;
        m_Instance.m_CurrentHostUrl = isDevMode ? m_Instance.m_DevHostUrl : m_Instance.m_WebHostUrl;
    }
    
    void Awake()
    {
        // A later copy logs an error and is never used.
        if (m_Instance != null) { Debug.LogError("Only one WebConfig is allowed!"); return; }
        DontDestroyOnLoad(gameObject);
        m_Instance = this;
        m_CurrentHostUrl = m_Instance.m_WebHostUrl;
    }

    #endregion
}
