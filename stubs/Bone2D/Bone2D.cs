// Stand-in for the Bone2D animation runtime: armatures record the animation playing and call back when it ends; slots keep their display index and colour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bone2D
{
    public class Armature : MonoBehaviour
    {
        // Every animation lasts this long (the animation data is missing).
        const float AnimationLength = 1f;

        public int sortingOrder;
        public string sortingLayerName = "Default";
        public string[] anims;
        public string currentAnimation { get; private set; }

        sealed class Pending { public Armature armature; public Action done; public float left; }
        static readonly List<Pending> s_Pending = new List<Pending>();

        static Armature()
        {
            Player.Tick += Tick;
            Player.Cleared += s_Pending.Clear;
        }

        // Runs even when the armature is inactive; a destroyed armature never calls back.
        static void Tick(float dt)
        {
            foreach (var p in s_Pending.ToArray())
            {
                p.left -= dt;
                if (p.left > 1e-4f || !s_Pending.Remove(p)) continue;
                if (p.armature != null) p.done?.Invoke();
            }
        }

        public void PlayAnimation(string name, Action onComplete = null, float fadeTime = 0f)
        {
            currentAnimation = name;
            s_Pending.RemoveAll(p => p.armature == (object)this);
            s_Pending.Add(new Pending { armature = this, done = onComplete, left = AnimationLength });
        }

        public void PlayAnimationByIndex(int index, Action onComplete = null, float fadeTime = 0f) =>
            PlayAnimation(anims != null && index >= 0 && index < anims.Length ? anims[index] : index.ToString(), onComplete, fadeTime);
    }

    public class Slot : MonoBehaviour
    {
        [SerializeField] int m_DisplayIndex;
        public int displayIndex { get => m_DisplayIndex; set => m_DisplayIndex = value; }
        public Color color = Color.white;
    }
}
