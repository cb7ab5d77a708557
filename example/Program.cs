/*
 * Runs the launch scene's LaunchPageManager outside the editor: it sets the four purchase ids and
 * the music volume on it, then steps Player.Frame in 1/60 s steps until "HomePage" is active with
 * no Loading left, or about 10 s have passed. It then prints the ids, current level, volumes and
 * active scene, and returns 0 on success or 1 on timeout.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// The start: what the Unity player does for the launch scene. It creates the launch scene's
// LaunchPageManager and runs frames until the launch loading has opened "HomePage".
public static class Program
{
    public static int Main()
    {
        // Logs each scene load, so the output shows the order of scene changes during the wait.
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene loaded: " + scene.name);

        var launch = new GameObject("LaunchPageManager").AddComponent<LaunchPageManager>();
        launch.ios_full_version = "com.game.full_version";
        launch.ios_all_content = "com.game.all_content";
        launch.ios_all_level = "com.game.all_level";
        launch.ios_no_ads = "com.game.no_ads";
        launch.bgVolume = 0.8f;

        float waited = 0f;
        // The loop allows about 600 frames: 10 s at 1/60 s each, give or take one from float
        // rounding in the sum.
        while (waited < 10f && (SceneManager.GetActiveScene().name != "HomePage" || Loading.current != null))
        {
            Player.Frame();
            waited += 1 / 60f;
        }

        Console.WriteLine("iap ids: " + UnlockManager.full_version + ", " + UnlockManager.all_content + ", " + UnlockManager.all_level + ", " + UnlockManager.no_ads);
        Console.WriteLine("current level: " + UnlockManager.currentLv);
        Console.WriteLine("volume: " + AudioListener.volume + ", music volume: " + AudioManager.Instance.bgMusicVolume);
        Console.WriteLine("active scene: " + SceneManager.GetActiveScene().name + " after " + waited.ToString("0.00") + " s");
        // Same test as the loop condition, so a run that timed out returns 1.
        return SceneManager.GetActiveScene().name == "HomePage" && Loading.current == null ? 0 : 1;
    }
}
