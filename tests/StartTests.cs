using System;
using UnityEngine;
using UnityEngine.SceneManagement;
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

    static string Scene => SceneManager.GetActiveScene().name;

    public override void Dispose()
    {
        base.Dispose();
        UnlockManager.full_version = "full_version";
        UnlockManager.all_content = "all_content";
        UnlockManager.all_level = "all_level";
        UnlockManager.no_ads = "no_ads";
        UnlockManager.currentLv = 1;
    }

    [Fact]
    public void Start_reads_settings_and_opens_HomePage_through_Loading()
    {
        PlayerPrefs.SetInt("CurrentLv", 3);
        PlayerPrefs.SetInt("audio", 0);
        var l = Make<LaunchPageManager>("LaunchPageManager");
        l.ios_full_version = " com.g.full ";
        l.ios_all_content = "com.g.content";
        l.ios_all_level = "com.g.level";
        l.ios_no_ads = "com.g.noads";
        l.bgVolume = 0.5f;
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
        Assert.InRange(page.removedAt - page.preloadedAt, 0.99f, 1.05f);
        Assert.Null(Loading.current);
        Assert.True(loading == null);
    }

    [Fact]
    public void Unlock_purchases_grant_levels_content_and_full_version()
    {
        var um = UnlockManager.instance;
        Assert.False(um.GetUnlockAllContent() || um.GetUnlockAllLevel() || um.GetUnlockFullVersion() || um.GetMapSceneUnlockStatus("Level2"));
        um.SaveMapSceneUnlocked("Level3");
        Assert.True(um.GetMapSceneUnlockStatus("Level3"));
        Assert.False(um.GetMapSceneUnlockStatus("Level4"));
        um.SaveUnlockAllContent();
        Assert.True(um.GetUnlockAllContent());
        Assert.False(um.GetUnlockAllLevel());
        um.SaveUnlockAllLevel();
        Assert.True(um.GetMapSceneUnlockStatus("Level4"));
        Assert.Equal(6, um.GetUnlockMapLevel());
        Assert.False(um.GetUnlockFullVersion());
        PluginManager.Instance.IsAdRemovedByIAP = true;
        Assert.True(um.GetUnlockFullVersion());

        PlayerPrefs.DeleteAll();
        PluginManager.Instance.IsAdRemovedByIAP = false;
        um.SaveUnlockFullVersion();
        Assert.True(um.GetUnlockFullVersion() && um.GetUnlockAllContent() && um.GetUnlockAllLevel() && um.GetMapSceneUnlockStatus("Level5"));
        Assert.Equal(6, um.GetUnlockMapLevel());
    }

    [Fact]
    public void Video_unlocks_last_24_hours()
    {
        var um = UnlockManager.instance;
        var icon = Make<ToolIconButton>("Icon");
        var sprite = Make<SpriteTouchLock>("Sprite");
        var tool = Make<BaseTool>("Tool");
        (icon.id, sprite.id, tool.id) = ("icon", "sprite", "tool");
        icon.lockType = ToolIconButton.LockType.Video;
        sprite.lockType = SpriteTouchLock.LockType.Video;
        tool.lockType = BaseTool.LockType.Video;
        Func<bool>[] unlocked = { () => um.GetIDUnlockStatus("gift"), () => um.GetSideIconUnlockStatus(icon),
            () => um.GetSpriteUnlockStatus(sprite), () => um.GetToolUnlockStatus(tool) };
        Assert.All(unlocked, u => Assert.False(u()));
        um.SaveById("gift");
        um.SaveSideIconUnlock(icon);
        um.SaveSpriteIconUnlock(sprite);
        um.SaveToolUnlock(tool);
        Assert.All(unlocked, u => Assert.True(u()));
        // as saved by the game a day and an hour ago
        foreach (var id in new[] { "gift", "icon", "sprite", "tool" })
            PlayerPrefs.SetString(id, DateTime.Now.AddHours(-25).Ticks.ToString());
        Assert.All(unlocked, u => Assert.False(u()));
    }

    [Fact]
    public void Progress_map_level_reset_rated_and_completion_count()
    {
        var um = UnlockManager.instance;
        um.SetMapLevel(4);
        um.SetMapLevel(2);
        Assert.Equal(4, um.GetUnlockMapLevel());
        UnlockManager.currentLv = 3;
        um.SaveCurrentlv();
        um.ResetMapLevel();
        Assert.Equal(new[] { 1, 1, 1 }, new[] { um.GetUnlockMapLevel(), UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv") });
        Assert.False(um.GetRateused());
        um.SaveRateused();
        Assert.True(um.GetRateused());
        um.SaveLvCompleteCount();
        um.SaveLvCompleteCount();
        Assert.Equal(2, um.GetLvCompleteCount());
        um.ResetLvCompleteCount();
        Assert.Equal(0, um.GetLvCompleteCount());
    }
}
