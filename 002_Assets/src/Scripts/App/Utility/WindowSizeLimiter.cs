/*
 * Holds minimum and maximum window sizes set in the inspector; the class applies nothing itself.
 */
using UnityEngine;

public class WindowSizeLimiter : MonoBehaviour
{
    [Header("Window Size Limits")]
    public int minWidth = 800;
    public int minHeight = 600;
    public int maxWidth = 2794;
    public int maxHeight = 1536;
}
