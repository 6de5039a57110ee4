// Stand-in of the Unity engine: assets that the code only holds and hands on (Sprite, Material, AudioClip).
namespace UnityEngine
{
    /// <summary>A part of a texture, as Image shows it.</summary>
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Material : Object
    {
    }

    public sealed class AudioClip : Object
    {
    }
}
