using UnityEngine;

public class AudioManager
{
    private static AudioSource s_AudioSource;

    /// <summary>
    /// Plays the clip at the Resources path name. A missing clip plays nothing.
    /// </summary>
    public static void playEffect(string name, float volume, bool loop)
    {
        AudioClip clip = Resources.Load<AudioClip>(name);
        if (clip == null)
        {
            return;
        }

        if (s_AudioSource == null)
        {
            GameObject go = new GameObject("AudioManager");
            s_AudioSource = go.AddComponent<AudioSource>();
            Object.DontDestroyOnLoad(go);
        }

        s_AudioSource.clip = clip;
        s_AudioSource.volume = volume;
        s_AudioSource.loop = loop;
        s_AudioSource.Play();
    }
}
