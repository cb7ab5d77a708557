// Stand-in for UnityEngine.Video (imported by the scripts; nothing of it is used).
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour { }
}
