// Stand-in for the Spine runtime (Spine, Spine.Unity): records the animation set on each track; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class TrackEntry
    {
        public string animationName;
        public bool loop;
    }

    public class AnimationState
    {
        readonly Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();

        /// <summary>
        /// Only stores the entry; unlike the Spine runtime, nothing plays, advances or completes.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var e = new TrackEntry { animationName = animationName, loop = loop };
            m_Tracks[trackIndex] = e;
            return e;
        }

        public TrackEntry GetCurrent(int trackIndex) => m_Tracks.TryGetValue(trackIndex, out var e) ? e : null;
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        Spine.AnimationState m_State;
        public Spine.AnimationState AnimationState => m_State ?? (m_State = new Spine.AnimationState());
    }
}
