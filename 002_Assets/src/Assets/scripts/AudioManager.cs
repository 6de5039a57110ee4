/*
 * Plays one-shot 2D sound effects through a single scene instance. The static Play methods pass a
 * serialized clip to PlaySound, which creates a child GameObject with its own AudioSource. Update
 * destroys each source once it stops playing. Nothing plays when the build config disables sound.
 */
using Data.Config;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    [SerializeField] private AudioClip m_ButtonClick;
    [SerializeField] private AudioClip m_SndCollision;
    [SerializeField] private AudioClip m_SndError;

    /// <summary>
    /// Applied to each new source when it is created. As a static float it is 0 until something
    /// assigns it, and changing it leaves sources that are already playing unchanged.
    /// </summary>
    public static float volume { get; set; }

    private static AudioManager m_Instance;

    private List<AudioSource> m_Channels = new List<AudioSource>();

    void Awake()
    {
        if (m_Instance != null)
            throw new System.Exception("There is more than one AudioManager on the scene.");

        m_Instance = this;
    }

    void Update()
    {
        for (int i = 0; i < m_Channels.Count; ++i)
        {
            if (!m_Channels[i].isPlaying)
            {
                Destroy(m_Channels[i].gameObject);
                m_Channels.RemoveAt(i);
                // Step back because RemoveAt shifts the next source into slot i; without this,
                // that source would be skipped this frame.
                i--;
            }
        }
    }

    void PlaySound(AudioClip clip)
    {
        if (m_Instance == null)
            throw new System.Exception("Audio Manager is missing.");

        if (BuildConfig.current.soundEnabled == false)
            return;

        var go = new GameObject(clip.name) { transform = { parent = m_Instance.transform, position = Vector3.zero } };
        var snd = go.AddComponent<AudioSource>();
        snd.clip = clip;
        snd.volume = volume;
        snd.loop = false;
        snd.spatialBlend = 0f;
        snd.pitch = 1f;
        snd.Play();

        m_Channels.Add(snd);
    }

    public static void PlayButtonSound()
    {
        m_Instance.PlaySound(m_Instance.m_ButtonClick);
    }

    public static void PlayCollisionSound()
    {
        m_Instance.PlaySound(m_Instance.m_SndCollision);
    }

    public static void PlayErrorSound()
    {
        m_Instance.PlaySound(m_Instance.m_SndError);
    }
}
