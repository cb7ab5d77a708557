// Stand-in for Unity's WWW: reads a file:// URL or a plain path (at once; no network), yielded like Unity's.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : YieldInstruction
    {
        byte[] m_bytes;
        string m_error;

        public WWW(string url)
        {
            string path = url ?? "";
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = Uri.UnescapeDataString(path.Substring(7));
            else if (path.Contains("://")) { m_error = "Cannot connect to destination host"; return; }
            try { m_bytes = File.ReadAllBytes(path); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                m_error = "Couldn't open file " + path;
            }
        }

        /// <summary>
        /// Always true in this stub, since the file is read in the constructor; Unity's becomes
        /// done later.
        /// </summary>
        public bool isDone => true;
        public string error => m_error;
        // A new texture on every call, as in Unity; null when the load failed.
        public Texture2D texture => m_error != null ? null : Texture2D.FromImage(m_bytes);
        public Texture2D textureNonReadable => texture;

        public void Dispose() { }
    }
}
