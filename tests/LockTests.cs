/*
 * Scene-level tests for the lock flows: the scene lock on a level, level completion, the present
 * popup, and locked icons, sprites and tools. The constructor registers builders for both level
 * scenes. Each builder makes a GameView with that level's controller and start story, and stores
 * the controller in view so tests can read isPreLoaded. Purchases and rewarded videos are
 * simulated by setting the plugin flags paid and rewarded before clicking the shop buttons. A
 * click made before the flag is set therefore runs the unsuccessful path. Items are made through
 * Item and reached through Touch.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Shop = IapPopUp.IapShopType;

// Scene lock, level complete, present popup, locked icons / sprites / tools.
public class LockTests : GameTest
{
    /// <summary>
    /// Holds the GameViewController of the level scene built most recently. isPreLoaded on it is
    /// the sign that the level started instead of staying behind the lock.
    /// </summary>
    BaseView view;
    /// <summary>
    /// Counts the items Item has made. Each new item sits 3 units further along x (0, 3, 6, ...),
    /// so a tap at one sprite's position hits only that sprite.
    /// </summary>
    int m_x;

    public LockTests()
    {
        LockPrefabs();
        // Both level scenes get a builder. The closure captures n, so the branch below picks the
        // Level1 or Level2 types. These are distinct classes with the same members.
        foreach (var n in new[] { "Level1", "Level2" })
            OnScene(n, () =>
            {
                LevelParts();
                Make<GameUIController>("Canvas");
                var v = Make("GameView");
                // The start story is created and assigned before the page manager is made. The
                // page manager's object takes the scene's name.
                if (n == "Level1") { var g = v.AddComponent<Level1.GameViewController>(); g.startStory = Story<Level1.LevelStartStory>(v); view = g; Make<Level1.LevelPageManager>(n); }
                else { var g = v.AddComponent<Level2.GameViewController>(); g.startStory = Story<Level2.LevelStartStory>(v); view = g; Make<Level2.LevelPageManager>(n); }
            });
    }

    /// <summary>
    /// Creates the start story on a child named startStory of the given view. It wires the story's
    /// references and deactivates its bottom text object before returning the story.
    /// </summary>
    static T Story<T>(GameObject v) where T : LevelStoryBase
    {
        var s = Wire(Make<T>("startStory", v.transform));
        s.bottomText.gameObject.SetActive(false);
        return s;
    }

    /// <summary>
    /// Advancing 2.2 seconds after Loading.Create is what these tests allow for the level to either
    /// start or show its lock.
    /// </summary>
    static void Go(string scene) { Loading.Create(scene); Player.Run(2.2f); }
    /// <summary>
    /// True only while a scene lock controller instance converts to true, which is how every test
    /// here reads "the level is behind the lock".
    /// </summary>
    static bool Locked => ScenLockedController.Instance;

    // bought through the shop the icons open, the billing answering paid
    static void Buy(Shop t) { PluginManager.Instance.iapPlugin.paid = true; IapPopUp.Open(t, null, null).OnClickBuy(); }

    /// <summary>
    /// Registers a PresentPopup prefab with n presents. Their ids run present0 to present(n-1) and
    /// their images gift0 to gift(n-1), all at level "1".
    /// </summary>
    static void Presents(int n) => Prefab("PresentPopup", g =>
    {
        var p = Wire(g.AddComponent<PresentPopupController>());
        // The slot container is moved under spinContent, so rotating spinContent turns all the
        // slots. The spin test measures that rotation.
        p.content.SetParent(p.spinContent.transform);
        // The wheel always has six slots, whatever n is. The spin test counts 60 degrees per slot.
        for (int i = 0; i < 6; i++) Make<Image>("slot" + i, p.content);
        p.finishMask.gameObject.SetActive(false);
        p.rewardDirect.gameObject.SetActive(false);
        p.particles = new[] { Make<ParticleSystem>("sparks", g.transform) };
        p.spineCurveEase = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        p.datas = Enumerable.Range(0, n).Select(i => new PresentPopupController.Data { lv = "1", id = "present" + i, img = "gift" + i }).ToArray();
        var dir = Path.Combine(Application.streamingAssetsPath, "Reward");
        Directory.CreateDirectory(dir);
        // The image files are empty. Only their names and presence matter, because the tests
        // compare loaded texture names of the form "Reward/<img>.png".
        foreach (var d in p.datas) File.WriteAllBytes(Path.Combine(dir, d.img + ".png"), new byte[0]);
    });

    /// <summary>
    /// Assert.Single fails on zero or several matches. Finding the won present therefore also
    /// checks that exactly one present was unlocked.
    /// </summary>
    static PresentPopupController.Data Won(PresentPopupController p) => Assert.Single(p.datas, d => UnlockManager.instance.GetIDUnlockStatus(d.id));

    /// <summary>
    /// Uses dynamic so one helper can set up ToolIconButton, SpriteTouchLock and BaseTool through
    /// their same-named fields.
    /// </summary>
    dynamic Item(Type kind, string id, Shop shop, bool video = false, Transform parent = null)
    {
        dynamic c = Make(kind.Name, parent).AddComponent(kind);
        c.id = id;
        c.iapShopType = shop;
        // Sets lockType from its underlying value, converted to the field's own enum type: 1 when
        // video is true and 2 otherwise.
        c.lockType = (dynamic)Enum.ToObject(c.lockType.GetType(), video ? 1 : 2);
        c.lockIcon = Make("lock", c.transform);
        c.transform.position = new Vector3(3 * m_x++, 0, 0);
        // Sprite locks get a 2D collider so Tap can hit them. They also get a SpriteTouch that
        // logs "sprite action <id>", and the video test asserts that this line never appears while
        // the sprite is locked.
        if (kind == typeof(SpriteTouchLock))
        {
            c.gameObject.AddComponent<BoxCollider2D>();
            ((GameObject)c.gameObject).AddComponent<SpriteTouch>().onClick.AddListener(() => Debug.Log("sprite action " + id));
        }
        return c;
    }

    /// <summary>
    /// Sprite locks are tapped at their world position. UI items are clicked and one frame is
    /// played, so the shop popup the click opens exists before Find runs.
    /// </summary>
    static void Touch(dynamic c)
    {
        if (c is SpriteTouchLock) Tap(c.transform.position);
        else { Click(c); Player.Frame(); }
    }

    /// <summary>
    /// The first buy click happens while the billing plugin is not paid, so the lock and the level
    /// state must not change. The same shop instance is then clicked again after paid is set.
    /// </summary>
    [Fact]
    public void Scene_lock_holds_while_unpaid_then_purchase_unlocks_all_levels_and_starts_level()
    {
        Go("Level2");
        var shop = Find<IapPopUp>();
        Assert.True(Locked);
        Assert.Equal(Shop.Full_Level, shop.shopType);
        shop.OnClickBuy();
        Player.Run(1);
        Assert.True(Locked && !view.isPreLoaded && !UnlockManager.instance.GetUnlockAllLevel());
        PluginManager.Instance.iapPlugin.paid = true;
        shop.OnClickBuy();
        Player.Run(1);
        Assert.True(!Locked && view.isPreLoaded && UnlockManager.instance.GetUnlockAllLevel());
    }

    /// <summary>
    /// Video unlocking is checked the same way, first with rewarded false and then true. The unlock
    /// must cover Level2 alone: all-levels and Level3 stay locked, and reloading Level2 starts it
    /// at once.
    /// </summary>
    [Fact]
    public void Scene_lock_video_unlocks_this_level_only_and_for_next_visits()
    {
        Go("Level2");
        var shop = Find<IapPopUp>();
        Assert.True(shop.videoButton.activeSelf);
        shop.OnClickVideo();
        Player.Run(1);
        Assert.True(Locked && !view.isPreLoaded);
        PluginManager.Instance.adsPlugin.rewarded = true;
        shop.OnClickVideo();
        Player.Run(1);
        Assert.True(!Locked && view.isPreLoaded);
        Assert.False(UnlockManager.instance.GetUnlockAllLevel() || UnlockManager.instance.GetMapSceneUnlockStatus("Level3"));
        Go("Level2");
        Assert.True(!Locked && view.isPreLoaded);
    }

    /// <summary>
    /// Level1 starts with nothing bought. Level2 starts after Full_Version or Full_Level but not
    /// after Full_Decora; in that case the lock's map button must lead to MapPage.
    /// </summary>
    [Theory]
    [InlineData("Level1", null, true)]
    [InlineData("Level2", Shop.Full_Version, true)]
    [InlineData("Level2", Shop.Full_Level, true)]
    [InlineData("Level2", Shop.Full_Decora, false)]
    public void Scene_starts_at_once_only_when_unlocked_else_map_button_leaves(string level, Shop? bought, bool starts)
    {
        if (bought != null) Buy(bought.Value);
        Go(level);
        Assert.Equal(starts, view.isPreLoaded);
        Assert.Equal(!starts, Locked);
        if (starts) return;
        ScenLockedController.Instance.OnClickMap();
        Player.Run(0.5f);
        Assert.Equal("MapPage", Scene);
    }

    /// <summary>
    /// shared is sharedData["UnlockedMap"] after completion, read as 0 when the key is absent, and
    /// map is the saved map level. With nothing bought, completing Level1 gives 2 and 2 and the
    /// present popup stays in Level1. After Full_Level the map level is already 6, so it stays 6
    /// and no UnlockedMap value is written.
    /// </summary>
    [Theory]
    [InlineData(null, false, 2, 2, "Level1")]
    [InlineData(Shop.Full_Level, false, 0, 6, "Level1")]
    [InlineData(Shop.Full_Decora, false, 2, 2, "MapPage")]
    [InlineData(Shop.Full_Version, false, 0, 6, "MapPage")]
    [InlineData(null, true, 2, 2, "MapPage")]
    public void Level_complete_unlocks_next_map_level_never_lowers_it_counts_and_shows_present_unless_all_unlocked(Shop? bought, bool allPresents, int shared, int map, string scene)
    {
        Presents(6);
        if (bought != null) Buy(bought.Value);
        // AllPresentGot is static, so each case sets it explicitly before the level runs.
        PresentPopupController.AllPresentGot = allPresents;
        Go("Level1");
        Level1.LevelPageManager.Instance.SetLevelComplete();
        Player.Run(3.5f);
        Assert.Equal(shared, BasePageManager.sharedData.TryGetValue("UnlockedMap", out var v) ? (int)v : 0);
        Assert.Equal(map, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Assert.Equal(scene, Scene);
        if (scene == "Level1") Assert.NotNull(Find<PresentPopupController>());
    }

    [Fact]
    public void Present_wheel_filled_and_spin_lands_on_reward_saved_for_a_day_then_map()
    {
        Presents(6);
        var p = BasePopUp.Show<PresentPopupController>("PresentPopup");
        Player.Run(1);
        var slots = Enumerable.Range(0, 6).Select(i => p.content.GetChild(i).GetComponent<Image>()).ToList();
        // datas images are gift0 to gift5, already in sorted order. Comparing them with the sorted
        // slot texture names checks that each present fills exactly one slot in any arrangement.
        Assert.Equal(p.datas.Select(d => "Reward/" + d.img + ".png"), slots.Select(s => s.sprite.texture.name).OrderBy(s => s));
        // The winner is read before the spin, so the reward must already be saved once the popup
        // has been open for a second.
        var won = Won(p);
        p.OnClickSpin();
        Player.Run(7.5f);
        // prize is later looked up in slots, so the winning image shown under finishMask must be
        // one of the six slot images.
        var prize = p.finishMask.GetChild(0).GetComponent<Image>();
        Assert.Equal("Reward/" + won.img + ".png", prize.sprite.texture.name);
        // Adds the wheel's z rotation to 60 degrees per slot index and normalises the sum into 0
        // to 360. The second modulo fixes negative remainders. For example, z = 300 with index 1
        // gives 360 % 360 = 0, meaning the prize slot is at the rest position. The test allows 0.1
        // degrees on either side.
        float off = ((p.spinContent.transform.eulerAngles.z + 60 * slots.IndexOf(prize)) % 360 + 360) % 360;
        Assert.True(off < 0.1f || off > 359.9f);
        Player.Run(7);
        Assert.Equal("MapPage", Scene);
    }

    /// <summary>
    /// With fewer than six presents unclaimed, the reward is shown directly in rewardDirect without
    /// a spin. AllPresentGot becomes true only when that reward was the last one (left == 1).
    /// </summary>
    [Theory]
    [InlineData(5)]
    [InlineData(1)]
    public void Present_under_six_left_given_directly_and_last_marks_all_given(int left)
    {
        Presents(left);
        var p = BasePopUp.Show<PresentPopupController>("PresentPopup");
        Player.Run(1);
        Assert.Equal("Reward/" + Won(p).img + ".png", p.rewardDirect.sprite.texture.name);
        Assert.Equal(left == 1, PresentPopupController.AllPresentGot);
        Player.Run(3);
        Assert.Equal("MapPage", Scene);
    }

    [Fact]
    public void Present_none_left_marks_all_given_and_loads_map()
    {
        Presents(1);
        // present0 is saved before the popup opens, so no unclaimed present remains.
        UnlockManager.instance.SaveById("present0");
        BasePopUp.Show<PresentPopupController>("PresentPopup");
        Player.Run(1);
        Assert.True(PresentPopupController.AllPresentGot);
        Player.Run(1);
        Assert.Equal("MapPage", Scene);
    }

    [Fact]
    public void Present_close_loads_map()
    {
        Presents(6);
        var p = BasePopUp.Show<PresentPopupController>("PresentPopup");
        Player.Run(1);
        p.OnClickClose();
        Player.Run(0.2f);
        Assert.Equal("MapPage", Scene);
    }

    [Fact]
    public void Locked_items_offer_the_shop_and_a_paid_purchase_unlocks_the_lists()
    {
        var canvas = Make("Canvas").transform;
        var icons = Make<UnlockToolIconList>("icons", canvas).transform;
        var sprites = Make<UnlockSpriteLockList>("sprites").transform;
        // a and b are Full_Decora icons in the icon list. s is a Full_Level sprite in the sprite
        // list, and t is a Full_Level tool directly on the canvas.
        dynamic a = Item(typeof(ToolIconButton), "a", Shop.Full_Decora, false, icons), b = Item(typeof(ToolIconButton), "b", Shop.Full_Decora, false, icons);
        dynamic s = Item(typeof(SpriteTouchLock), "s", Shop.Full_Level, false, sprites), t = Item(typeof(BaseTool), "t", Shop.Full_Level, false, canvas);
        Player.Frame();
        Assert.True(a.IsLocked && b.IsLocked && s.IsLocked && t.IsLocked && b.lockIcon.activeSelf);
        // Touching the tool must open the Full_Level shop. Its first buy click, made while unpaid,
        // leaves s and t locked.
        Touch(t);
        var shop = Find<IapPopUp>();
        Assert.Equal(Shop.Full_Level, shop.shopType);
        shop.OnClickBuy();
        Player.Run(1);
        Assert.True(s.IsLocked && t.IsLocked);
        PluginManager.Instance.iapPlugin.paid = true;
        shop.OnClickBuy();
        // Straight after the paid click, the Full_Level sprite list is unlocked while the
        // Full_Decora icon b stays locked. The tool t is only checked after a further second.
        Assert.True(!s.IsLocked && b.IsLocked);
        Player.Run(1);
        Assert.False(t.IsLocked);
        Touch(a);
        shop = Find<IapPopUp>();
        Assert.Equal(Shop.Full_Decora, shop.shopType);
        shop.OnClickBuy();
        // paid is still true, so buying from the Full_Decora shop that a opened unlocks b as well
        // and hides b's lock icon.
        Assert.False(b.IsLocked || b.lockIcon.activeSelf);
    }

    [Theory]
    [InlineData(typeof(ToolIconButton))]
    [InlineData(typeof(SpriteTouchLock))]
    [InlineData(typeof(BaseTool))]
    public void Video_unlocks_only_its_item_for_a_day(Type kind)
    {
        var canvas = Make("Canvas").transform;
        // Three video-locked items of one kind. v3 gets a PlayerPrefs timestamp in ticks from 25
        // hours ago and must still count as locked.
        dynamic a = Item(kind, "v1", Shop.Full_Version, true, canvas), other = Item(kind, "v2", Shop.Full_Version, true, canvas), old = Item(kind, "v3", Shop.Full_Version, true, canvas);
        PlayerPrefs.SetString("v3", DateTime.Now.AddHours(-25).Ticks.ToString());
        Player.Frame();
        Touch(a);
        // A tap on a locked sprite must open the shop without running the sprite's own click
        // action.
        Assert.DoesNotContain("sprite action", Log);
        var shop = Find<IapPopUp>();
        Assert.True(shop.videoButton.activeSelf);
        shop.OnClickVideo();
        Assert.True(a.IsLocked);
        PluginManager.Instance.adsPlugin.rewarded = true;
        shop.OnClickVideo();
        Assert.False(a.IsLocked);
        Assert.True(other.IsLocked && old.IsLocked);
        // A new item with the same id v1 is made after the reward. It must start unlocked, because
        // the video unlock is kept by id.
        dynamic again = Item(kind, "v1", Shop.Full_Version, true, canvas);
        Player.Frame();
        Assert.False(again.IsLocked);
    }

    [Theory]
    [InlineData(Shop.Full_Version, "00000")]
    [InlineData(Shop.Full_Decora, "01011")]
    [InlineData(Shop.Full_Level, "10100")]
    [InlineData(Shop.No_Ads, "11111")]
    public void Purchase_unlocks_only_what_it_covers(Shop bought, string locked)
    {
        Buy(bought);
        // The items in order are: Decora icon, Level icon, Decora sprite, Level sprite, Level
        // tool. All have the id "".
        var items = new[] { Item(typeof(ToolIconButton), "", Shop.Full_Decora), Item(typeof(ToolIconButton), "", Shop.Full_Level),
            Item(typeof(SpriteTouchLock), "", Shop.Full_Decora), Item(typeof(SpriteTouchLock), "", Shop.Full_Level), Item(typeof(BaseTool), "", Shop.Full_Level) };
        Player.Frame();
        // One character per item, 1 when locked. For example, Full_Decora gives "01011": both
        // Decora items are open and the three Level items stay locked.
        Assert.Equal(locked, string.Concat(items.Select(i => (bool)i.IsLocked ? "1" : "0")));
    }
}
