/*
 * Scene-wide singleton that publishes inspector-set colours and message prefixes through static
 * getters, alongside static flags for logging and platform behaviour. Awake registers the single
 * instance, keeps it across scene loads and sets the mobile flags. The colour and prefix getters
 * dereference m_Instance, so they work only after that Awake has run and fail while no instance
 * exists. A second instance throws in Awake, and OnDestroy clears the slot so a later instance can
 * register.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;

public class AppConstants : MonoBehaviour
{
    #region Static
    static AppConstants m_Instance;

    [SerializeField] Color[] m_StatusColors;

    /// <summary>
    /// Each call wraps the serialized array in a new ReadOnlyCollection without copying it, so
    /// callers see the current contents but cannot change them through the wrapper.
    /// </summary>
    public static ReadOnlyCollection<Color> statusColors { get { return new ReadOnlyCollection<Color>(m_Instance.m_StatusColors); } }
    public static Color facilityBackingColor { get { return m_Instance.m_FacilityBackingColor; } }
    public static Color safetyMarginColor { get { return m_Instance.m_SafetyMarginColor; } }
    public static Color majorGridColor { get { return m_Instance.m_MajorGridColor; } }
    public static Color minorGridColor { get { return m_Instance.m_MinorGridColor; } }
    public static Color wallColor { get { return m_Instance.m_WallColor; } }
    public static Color doorColor { get { return m_Instance.m_DoorColor; } }
    public static Color lockedColor { get { return m_Instance.m_LockedColor; } }
    public static Color efficiencyGoodColor { get { return m_Instance.m_EfficiencyGoodColor; } }
    public static Color efficiencyFairColor { get { return m_Instance.m_EfficiencyFairColor; } }
    public static Color efficiencyBadColor { get { return m_Instance.m_EfficiencyBadColor; } }
    public static string infoPrefix { get { return m_Instance.m_InfoPrefix; } }
    public static string errorPrefix { get { return m_Instance.m_ErrorPrefix; } }
    public const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";   // for random IDs

    /// <summary>
    /// Both verbose flags start off on every run and change only through the toggle methods below.
    /// </summary>
    public static bool verboseLoggingEnabled { get; private set; } = false;
    public static bool verboseWebRequestLogs { get; private set; } = false;

    public static Color GetTextColorForBackground(Color backgroundColor)
    {
        return ShouldUseWhiteText(backgroundColor) ? Color.white : Color.black;
    }
    
    /// <summary>
    /// Linearizes each channel, weights them 0.2126/0.7152/0.0722 so green dominates, and compares
    /// the sum with 0.179; alpha is ignored. Example: grey 0.5 linearizes to about 0.214 per
    /// channel, the weights sum to 1, so luminance is 0.214, above 0.179, giving black text; grey
    /// 0.4 gives about 0.133 and white text.
    /// </summary>
    public static bool ShouldUseWhiteText(Color color)
    {
        float r = CalculateLuminance(color.r);
        float g = CalculateLuminance(color.g);
        float b = CalculateLuminance(color.b);
        float luminance = 0.2126f * r + 0.7152f * g + 0.0722f * b;
        return (luminance < 0.179f); //Returns true if the color is dark enough to likely need white text.
    }
    
    private static float CalculateLuminance(float c)
    {
        // Undoes sRGB gamma: values up to 0.03928 lie on the linear segment and are divided by
        // 12.92, higher ones follow the 2.4 power curve.
        return (c <= 0.03928f) ? (c / 12.92f) : Mathf.Pow((c + 0.055f) / 1.055f, 2.4f);
    }
    
    /// <summary>
    /// This flag and rememberLoginCredentials are set only in Awake from
    /// Application.isMobilePlatform, so both read false until the instance wakes.
    /// </summary>
    public static bool useMobileControls { get; private set; } = false;

    public static bool rememberLoginCredentials { get; private set; } = false;

    /// <summary>
    /// Editor and player of the same platform share one folder name; every platform not listed,
    /// such as Android or Linux, returns "Unknown".
    /// </summary>
    public static string GetPlatformDirectory()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                return "Windows";
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                return "Mac";
            case RuntimePlatform.IPhonePlayer:
                return "iOS";
            default:
                return "Unknown";
        }
    }

    public static void ToggleVerboseLogging()
    {
        verboseLoggingEnabled = !verboseLoggingEnabled;
        Debug.Log("Verbose Logging " + (verboseLoggingEnabled ? "Enabled" : "Disabled") + ".");
    }

    /// <summary>
    /// The message is dropped unless verbose logging has been toggled on, though the caller still
    /// builds the string argument either way.
    /// </summary>
    public static void LogVerbose(string message)
    {
        if (verboseLoggingEnabled)
        {
            Debug.Log(message);
        }
    }

    public static void ToggleVerboseWebRequestLogging()
    {
        verboseWebRequestLogs = !verboseWebRequestLogs;
        Debug.Log("Verbose Web Request Logging " + (verboseWebRequestLogs? "Enabled" : "Disabled") + ".");
    }
    #endregion

    #region Instance
    /// <summary>
    /// Defaults are written as 0–255 channel values divided by 255; values saved on the scene
    /// object take precedence over them.
    /// </summary>
    [SerializeField] Color m_FacilityBackingColor = new Color(85.0f / 255.0f, 124.0f / 255.0f, 122.0f / 255.0f); //Paths, floors, hallways, and other minor details.
    [SerializeField] Color m_SafetyMarginColor = new Color(59.0f / 255.0f, 82.0f / 255.0f, 79.0f / 255.0f); //The safe edge area between the wall and the edge of a room.
    [SerializeField] Color m_MajorGridColor = new Color(102.0f / 255.0f, 255.0f / 255.0f, 102.0f / 255.0f, 0.46666667f);
    /// <summary>
    /// Same colour as the major grid with lower alpha, so minor lines draw fainter.
    /// </summary>
    [SerializeField] Color m_MinorGridColor = new Color(102.0f / 255.0f, 255.0f / 255.0f, 102.0f / 255.0f, 0.2f);
    [SerializeField] Color m_WallColor = Color.black; //Pure black color. Used to separate walls from other areas.
    [SerializeField] Color m_DoorColor = new Color(218.0f / 255.0f, 10.0f / 255.0f, 10.0f / 255.0f); //Red
    [SerializeField] Color m_LockedColor = Color.black;
    [SerializeField] Color m_EfficiencyGoodColor = Color.green;
    [SerializeField] Color m_EfficiencyFairColor = Color.yellow;
    [SerializeField] Color m_EfficiencyBadColor = Color.red;
    [SerializeField] string m_InfoPrefix = "stx: ";
    [SerializeField] string m_ErrorPrefix = "stx: ";

    /// <summary>
    /// Throwing stops a duplicate from replacing the registered instance, and DontDestroyOnLoad
    /// keeps the original alive across scene changes.
    /// </summary>
    void Awake()
    {
        if (m_Instance != null)
        {
            throw new Exception("You have more than one AppConstants on the scene!");
        }
        m_Instance = this;
        DontDestroyOnLoad(gameObject);
        AppConstants.useMobileControls = Application.isMobilePlatform;
        AppConstants.rememberLoginCredentials = Application.isMobilePlatform;
    }

    /// <summary>
    /// Clearing the static slot lets a fresh AppConstants register later instead of tripping the
    /// duplicate check.
    /// </summary>
    void OnDestroy()
    {
        m_Instance = null;
    }
    #endregion
}
