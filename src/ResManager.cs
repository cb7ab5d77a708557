using UnityEngine;

public static class ResManager
{
    // URL prefix of StreamingAssets for WWW, ending in "/"
    public static string streamingAssetPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
                return Application.streamingAssetsPath + "/";
            return "file://" + Application.streamingAssetsPath + "/";
        }
    }
}
