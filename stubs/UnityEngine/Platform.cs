// Stand-in for Unity's Handheld movie player and AndroidJavaObject (this player is Linux: they only log / answer defaults).
namespace UnityEngine
{
    public enum FullScreenMovieControlMode { CancelOnInput = 2 }
    public enum FullScreenMovieScalingMode { None = 0 }

    public static class Handheld
    {
        // No movie plays here: logged, and false (not played).
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie " + path + " " + controlMode + " " + scalingMode);
            return false;
        }
    }

    // No Java here: every static field reads as its default value.
    public class AndroidJavaObject
    {
        public FieldType GetStatic<FieldType>(string fieldName) => default(FieldType);
    }
}
