// Stand-in for Unity's Renderer, SpriteRenderer, SpriteMask and ParticleSystem: state only, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Material material { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    // The game's sprite mask: the visible area in local units.
    public class SpriteMask : Behaviour
    {
        public Rect maskSize;
    }

    // Play / Stop / Pause also act on the child systems, as in Unity.
    public sealed class ParticleSystem : Component
    {
        bool m_playing;

        public bool isPlaying => m_playing;

        public void Play() => Set(true);
        public void Stop() => Set(false);
        public void Pause() => Set(false);

        void Set(bool playing)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.m_playing = playing;
        }
    }
}
