/*
 * Sets up the app at launch: it fixes the frame rate at 60, turns off multi-touch, copies the
 * inspector's purchase ids into UnlockManager's static fields, and initialises UnlockManager. On
 * Android the ids are replaced by the Google Play or Amazon set depending on a static platform
 * code read from the Java side. After a short wait it restores the saved audio volume and
 * background music level, then opens the home page through a Loading transition.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class LaunchPageManager : MonoBehaviour {

    [Header ("ios iap id")]
    //IAP
    public string ios_full_version = string.Empty;
    public string ios_all_content = string.Empty;
    public string ios_all_level = string.Empty;
    public string ios_no_ads = string.Empty;

    [Header ("google play iap id")]
    public string gp_full_version = string.Empty;
    public string gp_all_content = string.Empty;
    public string gp_all_level = string.Empty;
    public string gp_no_ads = string.Empty;

    [Header ("amazon iap id")]
    public string amazon_full_version = string.Empty;
    public string amazon_all_content = string.Empty;
    public string amazon_all_level = string.Empty;
    public string amazon_no_ads = string.Empty;

    [Header ("Other")]
    [Range (0.1f, 1)]
    public float bgVolume = 1;

    IEnumerator Start () {
        Application.targetFrameRate = 60;
        Input.multiTouchEnabled = false;

        // The iOS ids are written first and stay in effect on every platform except Android.
        UnlockManager.full_version = ios_full_version.Trim ();
        UnlockManager.all_content = ios_all_content.Trim ();
        UnlockManager.all_level = ios_all_level.Trim ();
        UnlockManager.no_ads = ios_no_ads.Trim ();


        UnlockManager.instance.Init ();

        if (Application.platform == RuntimePlatform.Android) {
            // A platformCode of 32 selects the Google Play ids; any other value selects the Amazon
            // ids.
            int code = AndroidHelper.getIapManagerAndroidObject ().GetStatic<int> ("platformCode");
            if (code == 32) {
                UnlockManager.full_version = gp_full_version.Trim ();
                UnlockManager.all_content = gp_all_content.Trim ();
                UnlockManager.all_level = gp_all_level.Trim ();
                UnlockManager.no_ads = gp_no_ads.Trim ();
            }
            else {
                UnlockManager.full_version = amazon_full_version.Trim ();
                UnlockManager.all_content = amazon_all_content.Trim ();
                UnlockManager.all_level = amazon_all_level.Trim ();
                UnlockManager.no_ads = amazon_no_ads.Trim ();
            }
        }

        yield return new WaitForSeconds (.12f);

        // The saved int becomes the listener volume, so 1 means full sound and 0 silence; when the
        // "audio" key is absent it defaults to 1.
        AudioListener.volume = PlayerPrefs.GetInt ("audio", 1);
        AudioManager.Instance.bgMusicVolume = bgVolume;

        // A delay of 0 is passed, and the loading is marked as the launch loading with a nextDelay
        // of 2.
        var loading = Loading.Create ("HomePage", 0);
        loading.isLaunchLoading = true;
        loading.nextDelay = 2;
    }
}
