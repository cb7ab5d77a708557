// Stand-in for Unity's SceneManagement: a scene is a name; loading clears the scene's objects and lets the host build the new ones.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists in this stub; Unity also offers Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal string m_name;
        public string name => m_name ?? "";
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        static string s_active = "";
        static readonly List<KeyValuePair<string, AsyncOperation>> s_pending = new List<KeyValuePair<string, AsyncOperation>>();

        // Raised once the old scene's objects are gone: the host builds the scene named here.
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { m_name = s_active };

        // Loads at the end of the current frame, or at once outside a frame.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            if (Player.s_inFrame) s_pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            else Load(sceneName, op);
            return op;
        }

        internal static void Flush()
        {
            while (s_pending.Count > 0)
            {
                var p = s_pending[0];
                s_pending.RemoveAt(0);
                Load(p.Key, p.Value);
            }
        }

        static void Load(string sceneName, AsyncOperation op)
        {
            foreach (var r in Player.s_roots.ToArray())
                if (!r.m_keep) Player.DestroyNow(r, true);
            s_active = sceneName;
            sceneLoaded?.Invoke(new Scene { m_name = sceneName }, LoadSceneMode.Single);
            op.Complete();
        }

        internal static void Reset()
        {
            s_active = "";
            s_pending.Clear();
            sceneLoaded = null;
        }
    }
}
