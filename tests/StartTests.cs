/*
 * Tests startup: the launch page reads settings and opens HomePage through Loading, Loading hands
 * over to a page's preload, and some UnlockManager rules are checked directly. Loading runs on a
 * timed sequence. It waits, builds the next scene, waits for the page's preload, holds for
 * nextDelay, then removes itself.
 */
using System;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    // A page of the next scene: preloads one texture from Resources.
    class NextPage : GamePageManager
    {
        public int removed;
        public float preloadedAt = -1, removedAt = -1;
        public bool texLoaded;
        protected override void PreLoadComplete() { preloadedAt = Time.time; base.PreLoadComplete(); }
        protected override void OnLoadingRemoved() { removed++; removedAt = Time.time; texLoaded = loadedTexture2D.ContainsKey("Tex/bg"); }
    }

    /// <summary>
    /// UnlockManager's product ids are static and the launch test overwrites them. Dispose restores
    /// them so later tests see the defaults.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        UnlockManager.full_version = "full_version";
        UnlockManager.all_content = "all_content";
        UnlockManager.all_level = "all_level";
        UnlockManager.no_ads = "no_ads";
    }

    [Fact]
    public void Start_reads_settings_and_opens_HomePage_through_Loading()
    {
        PlayerPrefs.SetInt("CurrentLv", 3);
        PlayerPrefs.SetInt("audio", 0);
        var l = Make<LaunchPageManager>("LaunchPageManager");
        // The surrounding spaces must be trimmed, as the id assertion below expects.
        l.ios_full_version = " com.g.full ";
        l.ios_all_content = "com.g.content";
        l.ios_all_level = "com.g.level";
        l.ios_no_ads = "com.g.noads";
        l.bgVolume = 0.5f;
        // The launch loading must not exist at 0.1s and must be there with HomePage at 0.2s. It is
        // still up at 1.7s and gone by 2.3s.
        Player.Run(0.1f);
        Assert.Null(Loading.current);
        Player.Run(0.1f);
        Assert.True(Loading.current.isLaunchLoading);
        Assert.Equal("HomePage", Scene);
        Player.Run(1.5f);
        Assert.NotNull(Loading.current);
        Player.Run(0.6f);
        Assert.Null(Loading.current);
        Assert.Equal(new[] { "com.g.full", "com.g.content", "com.g.level", "com.g.noads" },
            new[] { UnlockManager.full_version, UnlockManager.all_content, UnlockManager.all_level, UnlockManager.no_ads });
        Assert.Equal(3, UnlockManager.currentLv);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0.5f, AudioManager.Instance.bgMusicVolume);
    }

    [Fact]
    public void Loading_waits_loads_awaits_preload_holds_then_hands_over()
    {
        Resources.Add("Tex/bg", new Texture2D(4, 4));
        NextPage page = null;
        OnScene("Next", () =>
        {
            page = Make<NextPage>("Page");
            page.preLoadTextures = new[] { new BasePageManager.Asset { path = "Tex/bg", folder = BasePageManager.AssetPath.Resources } };
        });
        // The loading is created with a 0.5s delay, so at 0.45s the scene must not have started
        // loading and at 0.55s it must be built.
        var loading = Loading.Create("Next", 0.5f);
        loading.nextDelay = 1;
        Loading seen = null;
        loading.OnLoadStart += x => seen = Loading.current;
        Player.Run(0.45f);
        Assert.Null(seen);
        Assert.NotEqual("Next", Scene);
        Player.Run(0.1f);
        Assert.Same(loading, seen);
        Assert.Equal("Next", Scene);
        Player.Run(0.8f);
        Assert.Equal(0, page.removed);
        Assert.Same(loading, Loading.current);
        Player.Run(1f);
        Assert.Equal(1, page.removed);
        Assert.True(page.texLoaded);
        // nextDelay 1 holds the loading for one second after PreLoadComplete. The range allows for
        // frame steps.
        Assert.InRange(page.removedAt - page.preloadedAt, 0.99f, 1.05f);
        Assert.Null(Loading.current);
        // The Loading object itself now compares equal to null, meaning it has been destroyed.
        Assert.True(loading == null);
    }

    // UnlockManager's rules that the shop, level and present paths do not show on their own
    [Fact]
    public void Map_level_never_lowered_present_unlock_lasts_a_day_full_version_by_its_parts()
    {
        var um = UnlockManager.instance;
        um.SetMapLevel(4);
        // A lower map level is ignored, so 4 stays.
        um.SetMapLevel(2);
        Assert.Equal(4, um.GetUnlockMapLevel());
        um.SaveById("gift");
        Assert.True(um.GetIDUnlockStatus("gift"));
        // Backdating the saved tick time by 25 hours makes the id unlock expire.
        PlayerPrefs.SetString("gift", DateTime.Now.AddHours(-25).Ticks.ToString());
        Assert.False(um.GetIDUnlockStatus("gift"));
        um.SaveUnlockAllContent();
        um.SaveUnlockAllLevel();
        // Content plus levels are not the full version until ads are also removed. Saving the full
        // version after clearing prefs implies both parts.
        Assert.False(um.GetUnlockFullVersion());
        PluginManager.Instance.IsAdRemovedByIAP = true;
        Assert.True(um.GetUnlockFullVersion());
        PlayerPrefs.DeleteAll();
        um.SaveUnlockFullVersion();
        Assert.True(um.GetUnlockAllContent() && um.GetUnlockAllLevel());
    }
}
