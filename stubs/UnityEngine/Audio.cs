// Stand-in for Unity's AudioSource and AudioListener: nothing is heard; a source plays for its clip's length in game time.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        bool m_playing;
        float m_start, m_volume = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }

        // Playing from Play until the clip's length has passed (forever when looping); a disabled source is silent.
        public bool isPlaying => m_playing && clip != null && m_on && (loop || Time.time - m_start < clip.length);

        public void Play()
        {
            if (!m_on) { Debug.Log("Can not play a disabled audio source"); return; }
            m_playing = true;
            m_start = Time.time;
        }

        public void Stop() => m_playing = false;
    }

    public sealed class AudioListener : Behaviour
    {
        static float s_volume = 1f;

        static AudioListener() { Player.Cleared += () => s_volume = 1f; }

        public static float volume { get { return s_volume; } set { s_volume = Mathf.Clamp01(value); } }
    }
}
