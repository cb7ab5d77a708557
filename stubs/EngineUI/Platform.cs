// Stand-in for Unity's Handheld movie player and AndroidJavaObject (this player is Linux: they only log / answer defaults).
namespace UnityEngine
{
    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

    public static class Handheld
    {
        // No movie plays here: logged, and false (not played).
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie " + path + " " + controlMode + " " + scalingMode);
            return false;
        }
    }

    public class AndroidJavaObject : System.IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public string className { get; }
        // No Java here: every static field reads as its default value.
        public FieldType GetStatic<FieldType>(string fieldName) => default(FieldType);
        public void Dispose() { }
    }
}
