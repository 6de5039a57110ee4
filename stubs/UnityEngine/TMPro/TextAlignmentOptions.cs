// Stand-in of the Unity engine: TMPro.TextAlignmentOptions (TextMeshPro), with TextMeshPro's values.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514
    }
}
