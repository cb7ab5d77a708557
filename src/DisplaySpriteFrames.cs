/*
 * Shows one frame, chosen by index, on the object's SpriteRenderer, or on its Image when it has no
 * SpriteRenderer.
 */
using UnityEngine;
using UnityEngine.UI;

// Shows one of its frames on the SpriteRenderer or Image of its object.
public class DisplaySpriteFrames : MonoBehaviour
{
    public Sprite[] frames;

    private int m_index;

    public int displayIndex
    {
        get { return m_index; }
        set
        {
            // The raw index is stored before any check, so the getter returns it even when it is
            // out of range or there are no frames.
            m_index = value;
            if (frames == null || frames.Length == 0) return;
            // An out-of-range index shows the nearest end frame: with 4 frames, -1 shows frame 0
            // and 9 shows frame 3.
            Sprite s = frames[Mathf.Clamp(value, 0, frames.Length - 1)];
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.sprite = s;
                return;
            }
            Image img = GetComponent<Image>();
            if (img != null) img.sprite = s;
        }
    }
}
