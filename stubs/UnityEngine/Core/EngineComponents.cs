// Stand-in of the Unity engine: components that hold state only (Canvas, CanvasGroup, Camera, Animator,
// AudioSource). Nothing is drawn or played headless.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>Lays out the canvases in Unity; layout is not computed here.</summary>
        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Makes the UI below it (not) interactable; widgets ask their parent groups.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] internal float m_Alpha = 1f;
        [SerializeField] internal bool m_Interactable = true;
        [SerializeField] internal bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public sealed class Camera : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value) { }
    }

    public class AudioBehaviour : Behaviour
    {
    }

    /// <summary>Holds its settings; a clip "plays" for no time, so isPlaying stays false.</summary>
    public sealed class AudioSource : AudioBehaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool isPlaying => false;

        public void Play() { }
    }
}
