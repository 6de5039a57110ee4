// Stand-in of the Unity engine: TMPro.TMP_FontAsset (TextMeshPro), a font asset; nothing is rendered.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// An empty body with no glyph or atlas data, unlike TextMeshPro's font asset.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
