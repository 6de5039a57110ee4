// Stand-in of the Unity engine: TMPro.FontStyles (TextMeshPro), the style flags of a text.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }
}
