/*
 * Keeps unlock and progress state in PlayerPrefs behind a lazily created singleton: current and
 * highest map level, purchase flags, a rate-us flag, a level-completion counter and per-item timed
 * unlocks. A full_version flag overrides the narrower checks, and item checks fall back to a tick
 * timestamp stored under the item's id, which counts as unlocked for under 24 whole hours. Each
 * write is followed by PlayerPrefs.Save. currentLv is a static field loaded by Init and written
 * back by SaveCurrentlv or ResetMapLevel.
 */
using UnityEngine;
using System;

public class UnlockManager {
    static UnlockManager m_instance = null;

    public UnlockManager () { }

    /// <summary>
    /// Created on first read; all state sits in PlayerPrefs and static fields, so every instance
    /// sees the same data.
    /// </summary>
    public static UnlockManager instance {
        get {
            if (m_instance == null) {
                m_instance = new UnlockManager();
            }
            return m_instance;
        }
    }

    public static string downloadLink = string.Empty;

    public const string Level1 = "Level1";
    public const string Level2 = "Level2";
    public const string Level3 = "Level3";
    public const string Level4 = "Level4";
    public const string Level5 = "Level5";
    public const string Level6 = "Level6";

    /// <summary>
    /// Stays at 1 until Init reads the saved value.
    /// </summary>
    public static int currentLv = 1;

    /// <summary>
    /// Must run before currentLv is used, or it keeps the default of 1 regardless of saved
    /// progress.
    /// </summary>
    public void Init () {
        currentLv = PlayerPrefs.GetInt ("CurrentLv", 1);
    }

    public void SaveCurrentlv () {
        PlayerPrefs.SetInt ("CurrentLv", currentLv);
        PlayerPrefs.Save ();
    }

    /// <summary>
    /// Returns 1 when nothing has been saved yet.
    /// </summary>
    public int GetUnlockMapLevel () {
        return PlayerPrefs.GetInt ("UnlockMapLevel", 1);
    }

    /// <summary>
    /// Only raises the stored level: with 4 stored, SetMapLevel(6) writes 6, while SetMapLevel(3)
    /// or SetMapLevel(4) skips both the write and the save.
    /// </summary>
    public void SetMapLevel (int value) {
        if (GetUnlockMapLevel () < value) {
            PlayerPrefs.SetInt ("UnlockMapLevel", value);
            PlayerPrefs.Save ();
        }
    }

    /// <summary>
    /// Resets both stored levels and the static currentLv to 1; purchase flags, timed unlocks and
    /// counters are left untouched.
    /// </summary>
    public void ResetMapLevel () {
        PlayerPrefs.SetInt ("UnlockMapLevel", 1);
        PlayerPrefs.SetInt ("CurrentLv", 1);
        PlayerPrefs.Save ();
        currentLv = 1;
    }

    /// <summary>
    /// True if full_version is 1, or if all three partial purchases hold together: all_content,
    /// all_level and ad removal as reported by PluginManager. If any of the three is missing, the
    /// result is false.
    /// </summary>
    public bool GetUnlockFullVersion () {
        if (PlayerPrefs.GetInt (full_version, 0) == 1) {
            return true;
        } else {
            if (PlayerPrefs.GetInt (all_content, 0) == 1 && PlayerPrefs.GetInt (all_level, 0) == 1 && PluginManager.Instance.IsAdRemovedByIAP)
                return true;
        }
        return false;
    }

    /// <summary>
    /// These are the PlayerPrefs keys for the purchase flags. They are static fields rather than
    /// constants, so changing one at runtime redirects every lookup.
    /// </summary>
    public static string full_version = "full_version";
    public static string all_content = "all_content";
    public static string all_level = "all_level";
    public static string no_ads = "no_ads";


    /// <summary>
    /// Also raises the unlocked map level to 6, the highest Level constant.
    /// </summary>
    public void SaveUnlockFullVersion () {
        PlayerPrefs.SetInt (full_version, 1);
        PlayerPrefs.Save ();

        SetMapLevel (6);

    }



    /// <summary>
    /// full_version implies all content; otherwise the all_content flag alone decides.
    /// </summary>
    public bool GetUnlockAllContent () {
        if (PlayerPrefs.GetInt (full_version, 0) == 1) {
            return true;
        } else {
            if (PlayerPrefs.GetInt (all_content, 0) == 1) {
                return true;
            }
        }
        return false;
    }

    public void SaveUnlockAllContent () {
        PlayerPrefs.SetInt (all_content, 1);
        PlayerPrefs.Save ();
    }

    public bool GetUnlockAllLevel () {
        if (PlayerPrefs.GetInt (full_version, 0) == 1) {
            return true;
        }
        else {
            if (PlayerPrefs.GetInt (all_level, 0) == 1) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Like the full-version purchase, this raises the map level to 6.
    /// </summary>
    public void SaveUnlockAllLevel () {
        PlayerPrefs.SetInt (all_level, 1);
        PlayerPrefs.Save ();

        SetMapLevel (6);
    }

    /// <summary>
    /// Scene ids double as PlayerPrefs keys, and any positive int stored under the id unlocks the
    /// scene once the purchase checks fail.
    /// </summary>
    public bool GetMapSceneUnlockStatus (string id) {
        if (GetUnlockFullVersion ()) {
            return true;
        }
        if (GetUnlockAllLevel ()) {
            return true;
        }
        return PlayerPrefs.GetInt (id, 0) > 0;
    }

    public void SaveMapSceneUnlocked (string id) {
        PlayerPrefs.SetInt (id, 1);
        PlayerPrefs.Save ();
    }

    /// <summary>
    /// Checks run in this order: full version, then all_content for Full_Decora icons, then
    /// all_level for Full_Level icons, then the Video timestamp under icon.id. Elapsed ticks
    /// divided by 10,000,000 give seconds, and dividing by 3600 truncates to whole hours, so a save
    /// 23 h 59 min ago still unlocks (23 &lt; 24) and one 24 h ago does not.
    /// </summary>
    public bool GetSideIconUnlockStatus (ToolIconButton icon) {
        if (PlayerPrefs.GetInt (full_version, 0) == 1) {
            return true;
        }
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Decora && PlayerPrefs.GetInt (all_content, 0) == 1) {
            return true;
        }
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Level && PlayerPrefs.GetInt (all_level, 0) == 1) {
            return true;
        }

        if (icon.lockType == ToolIconButton.LockType.Video && !string.IsNullOrEmpty (icon.id) && PlayerPrefs.HasKey (icon.id)) {
            // The key must hold a tick string written by one of the Save methods, or long.Parse
            // throws.
            long last = long.Parse (PlayerPrefs.GetString (icon.id));
            long hour = ((DateTime.Now.Ticks - last) / (10000000));
            hour = hour / 3600;
            if (hour < 24) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies the same order of checks as GetSideIconUnlockStatus, to a SpriteTouchLock.
    /// </summary>
    public bool GetSpriteUnlockStatus (SpriteTouchLock icon) {
        if (PlayerPrefs.GetInt (full_version, 0) == 1) {
            return true;
        }
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Decora && PlayerPrefs.GetInt (all_content, 0) == 1) {
            return true;
        }
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Level && PlayerPrefs.GetInt (all_level, 0) == 1) {
            return true;
        }

        if (icon.lockType == SpriteTouchLock.LockType.Video && !string.IsNullOrEmpty (icon.id) && PlayerPrefs.HasKey (icon.id)) {
            long last = long.Parse (PlayerPrefs.GetString (icon.id));
            long hour = ((DateTime.Now.Ticks - last) / (10000000));
            hour = hour / 3600;
            if (hour < 24) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stores the current local time in ticks under icon.id, which starts the 24-hour window; icons
    /// without an id are not recorded.
    /// </summary>
    public void SaveSideIconUnlock (ToolIconButton icon) {
        if (!string.IsNullOrEmpty (icon.id)) {
            PlayerPrefs.SetString (icon.id, DateTime.Now.Ticks.ToString ());
            PlayerPrefs.Save ();
        }
    }

    public void SaveSpriteIconUnlock (SpriteTouchLock icon) {
        if (!string.IsNullOrEmpty (icon.id)) {
            PlayerPrefs.SetString (icon.id, DateTime.Now.Ticks.ToString ());
            PlayerPrefs.Save ();
        }
    }

    /// <summary>
    /// Only the timestamp rule applies here, with no purchase flags; an id saved by SaveById reads
    /// as unlocked for under 24 whole hours.
    /// </summary>
    public bool GetIDUnlockStatus (string id) {
        if (PlayerPrefs.HasKey (id)) {
            long last = long.Parse (PlayerPrefs.GetString (id));
            long hour = ((DateTime.Now.Ticks - last) / (10000000));
            hour = hour / 3600;
            if (hour < 24) {
                return true;
            }
        }
        return false;
    }

    public void SaveById (string id) {
        if (!string.IsNullOrEmpty (id)) {
            PlayerPrefs.SetString (id, DateTime.Now.Ticks.ToString ());
            PlayerPrefs.Save ();
        }
    }


    /// <summary>
    /// Tools unlock through full_version or all_level, and all_content plays no part; after that
    /// they fall back to the 24-hour video timestamp.
    /// </summary>
    public bool GetToolUnlockStatus (BaseTool icon) {
        if (PlayerPrefs.GetInt (full_version, 0) == 1) {
            return true;
        }
        if (PlayerPrefs.GetInt (all_level, 0) == 1) {
            return true;
        }
        if (icon.lockType == BaseTool.LockType.Video && !string.IsNullOrEmpty (icon.id) && PlayerPrefs.HasKey (icon.id)) {
            long last = long.Parse (PlayerPrefs.GetString (icon.id));
            long hour = ((DateTime.Now.Ticks - last) / (10000000));
            hour = hour / 3600;
            if (hour < 24) {
                return true;
            }
        }
        return false;
    }

    public void SaveToolUnlock (BaseTool icon) {
        if (!string.IsNullOrEmpty (icon.id)) {
            PlayerPrefs.SetString (icon.id, DateTime.Now.Ticks.ToString ());
            PlayerPrefs.Save ();
        }
    }

    public void SaveRateused () {
        PlayerPrefs.SetInt ("rate_us", 1);
        PlayerPrefs.Save ();
    }
    public bool GetRateused () {
        return PlayerPrefs.GetInt ("rate_us", 0) == 1;
    }

    #region lv_complete_count
    /// <summary>
    /// Reads the stored count and adds one, so 3 becomes 4; a missing count starts from 0.
    /// </summary>
    public void SaveLvCompleteCount () {
        PlayerPrefs.SetInt ("lv_complete_count", GetLvCompleteCount() + 1);
        PlayerPrefs.Save ();
    }

    public void ResetLvCompleteCount () {
        PlayerPrefs.SetInt ("lv_complete_count", 0);
        PlayerPrefs.Save ();
    }

    public int GetLvCompleteCount () {
        return PlayerPrefs.GetInt ("lv_complete_count", 0);
    }
    #endregion
}
