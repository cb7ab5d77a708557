// Stand-in for Unity's Renderer, SpriteRenderer, SpriteMask, ParticleSystem and Animator: state only, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        Material m_material;
        bool m_own;
        public Material sharedMaterial { get { return m_material; } set { m_material = value; m_own = false; } }
        // Reading it gives the renderer its own copy of a shared material, as in Unity.
        public Material material
        {
            get { if (m_material != null && !m_own) { m_material = new Material(m_material); m_own = true; } return m_material; }
            set { m_material = value; m_own = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    // The game's sprite mask: the visible area in local units.
    public class SpriteMask : Behaviour
    {
        public Rect maskSize;
    }

    // Play / Stop / Pause also act on the child systems (withChildren), as in Unity.
    public sealed class ParticleSystem : Component
    {
        bool m_playing, m_paused;

        public bool isPlaying => m_playing;
        public bool isPaused => m_paused;
        public bool isStopped => !m_playing && !m_paused;

        public void Play(bool withChildren = true) => Each(withChildren, p => { p.m_playing = true; p.m_paused = false; });
        public void Stop(bool withChildren = true) => Each(withChildren, p => { p.m_playing = false; p.m_paused = false; });
        public void Pause(bool withChildren = true) => Each(withChildren, p => { p.m_playing = false; p.m_paused = true; });

        void Each(bool withChildren, System.Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        // Name of the state last played (stand-in only: Unity exposes it through AnimatorStateInfo).
        public string currentStateName { get; private set; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => currentStateName = stateName;
    }
}
