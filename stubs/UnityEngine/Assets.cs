// Stand-in for Unity's asset types: Texture / Texture2D, Sprite, Material, AudioClip, TextAsset, AnimationCurve.
using System;
using System.Text;

namespace UnityEngine
{
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public int width => m_width;
        public int height => m_height;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_width = width; m_height = height; }

        // Pixels live only here (clear until set); nothing is uploaded, so Apply has no work.
        Color[] m_pixels;
        /// <summary>
        /// Coordinates outside the texture throw here; Unity clamps or repeats them by wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_pixels == null ? Color.clear : m_pixels[y * m_width + x];
        public void SetPixel(int x, int y, Color color)
        {
            if (m_pixels == null) m_pixels = new Color[m_width * m_height];
            m_pixels[y * m_width + x] = color;
        }
        public void Apply() { }

        // Size from a PNG's IHDR chunk; data that is no PNG gives Unity's 8x8 placeholder.
        internal static Texture2D FromImage(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            bool png = data != null && data.Length >= 24 && Encoding.ASCII.GetString(data, 12, 4) == "IHDR";
            for (int i = 0; png && i < 8; i++) png = data[i] == sig[i];
            return png ? new Texture2D(BigEndian(data, 16), BigEndian(data, 20)) : new Texture2D(8, 8);
        }

        static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
    }

    public class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            // Pivot, pixelsPerUnit, extrude and meshType are dropped here; Unity's sprite keeps
            // pivot and pixelsPerUnit.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Shader shader) { }
        public Material(Material source) { mainTexture = source.mainTexture; name = source.name; }

        public Texture mainTexture { get; set; }
        // Nothing is drawn: shader values are not kept.
        public void SetFloat(string name, float value) { }
    }

    // Shaders are not compiled here: Find answers one carrying the name.
    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; private set; }

        // Unity's signature; the clip is silent (no sample data is kept).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; }
        public override string ToString() => text;
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Linear between keys (sorted by time), the end values outside them, 0 without keys.
    [Serializable]
    public class AnimationCurve
    {
        internal Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// Unity eases between keys along their tangents; this stub joins them with straight lines.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            for (int i = 1; i < n; i++)
            {
                Keyframe a = m_keys[i - 1], b = m_keys[i];
                if (time <= b.time)
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
            }
            return m_keys[n - 1].value;
        }
    }
}
