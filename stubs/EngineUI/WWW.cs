// Stand-in for Unity's WWW: reads a file:// URL or a plain path (at once; no network), yielded like Unity's.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        byte[] m_bytes;
        string m_error;

        public WWW(string url)
        {
            this.url = url;
            string path = url ?? "";
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = Uri.UnescapeDataString(path.Substring(7));
            else if (path.Contains("://")) { Fail("Cannot connect to destination host"); return; }
            try { m_bytes = File.ReadAllBytes(path); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                Fail("Couldn't open file " + path);
            }
        }

        void Fail(string error) { m_error = error; m_bytes = new byte[0]; }

        public string url { get; }
        public bool isDone => true;
        public float progress => 1f;
        public override bool keepWaiting => !isDone;
        public string error => m_error;
        public byte[] bytes => m_bytes;
        public string text => m_bytes.Length == 0 ? "" : new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF');
        // A new texture on every call, as in Unity; null when the load failed.
        public Texture2D texture => m_error != null ? null : Texture2D.FromImage(m_bytes);
        public Texture2D textureNonReadable => texture;

        public void Dispose() { }
    }
}
