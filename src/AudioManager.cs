/*
 * A player that lives on one GameObject kept across scene loads and adds AudioSources as needed.
 * Music gets one source per path, reused on each play, at the play's own volume times the music
 * volume setting; changing the setting reapplies it to every music source. Effects reuse the first
 * idle effect source or add a new one, and each source remembers the path it last played so
 * effects can be stopped by path. Clips come from Resources, and no new sound starts while the
 * listener volume is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Plays music (by path, looping) and sound effects from Resources clips; stays across pages
public class AudioManager : MonoBehaviour
{
    static AudioManager m_instance;

    public static AudioManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                var go = new GameObject("[AudioManager]");
                DontDestroyOnLoad(go);
                m_instance = go.AddComponent<AudioManager>();
            }
            return m_instance;
        }
    }

    private float m_bgMusicVolume = 1f;
    private readonly Dictionary<string, AudioSource> m_music = new Dictionary<string, AudioSource>();
    // each music's own volume, before the music volume setting
    private readonly Dictionary<AudioSource, float> m_musicVolume = new Dictionary<AudioSource, float>();
    private readonly Dictionary<AudioSource, string> m_effects = new Dictionary<AudioSource, string>();

    public float bgMusicVolume
    {
        get { return m_bgMusicVolume; }
        set
        {
            m_bgMusicVolume = value;
            // Scales each music's own volume: own 0.5 with a setting of 0.8 gives 0.4. Only
            // sources started by PlayMusic are in this map.
            foreach (var pair in m_musicVolume) pair.Key.volume = pair.Value * value;
        }
    }

    /// <summary>
    /// Reads the global listener volume, so a volume of 0 blocks new plays, but sources already
    /// playing are not stopped.
    /// </summary>
    static bool muted { get { return AudioListener.volume <= 0f; } }

    // stopOthers: stop every other music first
    public void PlayMusic(string path, float volume = 1f, bool loop = true, bool stopOthers = false)
    {
        if (stopOthers)
        {
            // Stopped music keeps its source in the map, so a later PlayMusic of that path reuses
            // it.
            foreach (var p in new List<string>(m_music.Keys))
                if (p != path) StopMusicByPath(p);
        }
        var clip = LoadClip(path);
        // The other music has already been stopped even when the new clip is missing or audio is
        // muted.
        if (clip == null || muted) return;

        AudioSource src;
        // One source per path: playing a path again restarts that source from the beginning
        // instead of adding a second copy.
        if (!m_music.TryGetValue(path, out src)) m_music[path] = src = gameObject.AddComponent<AudioSource>();
        src.clip = clip;
        src.loop = loop;
        m_musicVolume[src] = volume;
        src.volume = volume * m_bgMusicVolume;
        src.Play();
    }

    public void StopMusicByPath(string path)
    {
        AudioSource src;
        if (path != null && m_music.TryGetValue(path, out src)) src.Stop();
    }

    public void StopBgMusic()
    {
        foreach (var src in m_music.Values) src.Stop();
    }

    // returns the clip length (0 when missing)
    public float PlaySoundEffect(string path, float volume = 1f, float delay = 0f)
    {
        var clip = LoadClip(path);
        if (clip == null) return 0f;
        PlayEffect(path, clip, volume, delay);
        return clip.length;
    }

    public float PlaySoundEffect(AudioClip clip, float volume = 1f, float delay = 0f)
    {
        if (clip == null) return 0f;
        // Effects played from a clip are tagged with the clip's name, so StopSoundEffect needs
        // that name instead of a path.
        PlayEffect(clip.name, clip, volume, delay);
        return clip.length;
    }

    public void StopSoundEffect(string path)
    {
        foreach (var pair in m_effects)
            if (pair.Value == path) pair.Key.Stop();
    }

    public void StopAll()
    {
        // Also cancels effects still waiting out their delay.
        StopAllCoroutines();
        StopBgMusic();
        foreach (var src in m_effects.Keys) src.Stop();
    }

    void PlayEffect(string path, AudioClip clip, float volume, float delay)
    {
        if (delay > 0f)
        {
            StartCoroutine(DelayedEffect(path, clip, volume, delay));
            return;
        }
        // Checked after any delay, so a delayed effect is dropped if muting begins while it waits.
        if (muted) return;

        AudioSource src = null;
        // Takes the first idle effect source. Music sources are never reused here, because they
        // are not in this map.
        foreach (var s in m_effects.Keys)
            if (!s.isPlaying) { src = s; break; }
        if (src == null) src = gameObject.AddComponent<AudioSource>();
        // Replaces the path this reused source was tagged with.
        m_effects[src] = path;
        src.clip = clip;
        src.loop = false;
        src.volume = volume;
        src.Play();
    }

    IEnumerator DelayedEffect(string path, AudioClip clip, float volume, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayEffect(path, clip, volume, 0f);
    }

    AudioClip LoadClip(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        var clip = Resources.Load<AudioClip>(path);
        if (clip == null) Debug.Log("AudioManager: clip not found: " + path);
        return clip;
    }
}
