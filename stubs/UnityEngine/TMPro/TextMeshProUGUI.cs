// Stand-in of the Unity engine: TMPro.TextMeshProUGUI (TextMeshPro), the TextMeshPro text of a UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
