/*
 * Keeps one voice playing at a time. A new voice first stops the previous one by its path, and the
 * BottomText skip event stops the current one while the helper is enabled. The text goes to a
 * BottomText found under "Canvas", or is sent as the timeline text event when there is none.
 */
using UnityEngine;

// Plays voices (one at a time) through AudioManager and shows their text on the page's BottomText
public class AudioHelper : MonoBehaviour
{
    static AudioHelper m_instance;

    public static AudioHelper Instance
    {
        get
        {
            // Made on first use. It is not kept across scene loads, so a new one is made after its
            // object is destroyed.
            if (m_instance == null)
                m_instance = new GameObject("[AudioHelper]").AddComponent<AudioHelper>();
            return m_instance;
        }
    }

    private string m_currentVoice;

    void OnEnable()
    {
        Messenger.AddListener(BottomText.EVENT_SKIP_TEXT, StopVoice);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(BottomText.EVENT_SKIP_TEXT, StopVoice);
    }

    // returns the clip length, 0 when missing
    public float PlaySoundEffect(string path)
    {
        StopVoice();
        m_currentVoice = path;
        return AudioManager.Instance.PlaySoundEffect(path);
    }

    public float PlaySoundEffectWithText(string path, string text, bool right = true)
    {
        float length = PlaySoundEffect(path);
        if (!string.IsNullOrEmpty(text))
        {
            // Text ends 0.2 s before the clip but lasts at least 0.5 s: a 3 s clip gives 2.8 s,
            // and a missing clip (length 0) gives 0.5 s.
            float time = Mathf.Max(length - 0.2f, 0.5f);
            var canvas = GameObject.Find("Canvas");
            var bottomText = canvas != null ? canvas.GetComponentInChildren<BottomText>() : null;
            if (bottomText != null)
                bottomText.ShowText(text, time, right);
            else
                Messenger.DispatchEvent<string, float>(BottomText.EVENT_SHOW_TIMELINE_TEXT, text, time);
        }
        return length;
    }

    void StopVoice()
    {
        // Stops by path, so every effect source tagged with that path stops too.
        if (m_currentVoice != null) AudioManager.Instance.StopSoundEffect(m_currentVoice);
        m_currentVoice = null;
    }
}
