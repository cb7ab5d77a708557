/*
 * Tests for the home, story, map and finish pages and for the rate-us and confirm popups, each run
 * inside a built scene. The Load helpers register a scene builder that makes only the components
 * and children a page needs. They then start Loading with an optional hold and advance the player
 * clock, storing the built objects in fields. Tests step time in fixed slices and check several
 * things: animation names, active flags, which AudioManager sources play which clip, logged plugin
 * calls, and the state in UnlockManager and PlayerPrefs. The constructor registers the popup
 * prefabs that the pages instantiate.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Home, story, map and finish pages; rate-us and confirm popups.
public class PageTests : GameTest
{
    /// <summary>
    /// These fields are assigned by the matching Load builder and are meaningful only after that
    /// Load has run. Each test builds one page.
    /// </summary>
    HomePageManager home; StoryPageManager story; SummaryDisplayUI sum; MapPageViewController view; MapUIController ui;
    Transform[] lvs; Level6Story l6; BottomText bt;

    public PageTests()
    {
        // Both alert prefabs use AlertPopUpController. The rate-us follow-up is told apart later
        // by its instance name "ReteUsSecondPopUp(Clone)".
        foreach (var n in new[] { "AlertPopUp", "ReteUsSecondPopUp" })
            Prefab(n, g => { g.AddComponent<RectTransform>(); Wire(g.AddComponent<AlertPopUpController>()); });
        Prefab("RateUsPopUp", g => g.AddComponent<RateUsPopUp>());
        LockPrefabs();
    }

    static Transform Canvas() => Make("Canvas").AddComponent<RectTransform>();
    /// <summary>
    /// True when any AudioSource on AudioManager is playing a clip with that name. The clip names
    /// are the paths given to Clip.
    /// </summary>
    static bool Playing(string clip) => AudioManager.Instance.GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip.name == clip);
    static void Answer(AlertPopUpController c, bool yes) { if (yes) c.OnClickYES(); else c.OnClickNO(); }
    static UnlockManager Um => UnlockManager.instance;
    static int Completed => Um.GetLvCompleteCount();
    /// <summary>
    /// hold becomes Loading.nextDelay, which keeps the loading screen up that long after the scene
    /// is built. The escape test uses it to press a key during loading.
    /// </summary>
    static void Load(string scene, Action build, float run, float hold = 0) { OnScene(scene, build); Loading.Create(scene).nextDelay = hold; Player.Run(run); }

    /// <summary>
    /// The five side buttons get UIEffect and start inactive. The play button gets a Button and a
    /// particle system. The logo and cry audio start off, and the logo's armature child carries the
    /// "in" and "loop" animations and the LogoController that the logo test clicks.
    /// </summary>
    void LoadHome(float hold = 0) => Load("HomePage", () =>
    {
        Canvas();
        home = Wire(Make<HomePageManager>("Home"));
        // A fixed privacy URL is set so the privacy test can look for the matching
        // Application.OpenURL line in the log.
        home.androidPrivacyUrl = "https://privacy.test";
        foreach (var b in Buttons()) { b.gameObject.AddComponent<UIEffect>(); b.gameObject.SetActive(false); }
        home.btnPlay.gameObject.AddComponent<Button>();
        Make<ParticleSystem>("fx", home.btnPlay.transform);
        home.logo.SetActive(false); home.cryAudio.SetActive(false);
        Make<Bone2D.Armature>("armature", home.logo.transform).anims = new[] { "in", "loop" };
        home.logo.transform.GetChild(0).gameObject.AddComponent<LogoController>();
    }, 0.2f, hold);

    /// <summary>
    /// The play button is left out because it has its own checks on enabled state and scale.
    /// </summary>
    RawImage[] Buttons() => new[] { home.btnPrivacy, home.btnReset, home.btnRateUs, home.btnStore, home.btnMore };

    /// <summary>
    /// The intro timeline asserted below works as follows. startpage plays at once. At 3.8s the
    /// standby loop plays with the cry audio on and the logo still hidden. At 4.8s the logo plays
    /// "in", and at 5.8s it loops with the buttons still hidden. At 8.8s all five buttons show at
    /// full scale. The play button stays disabled until 10.8s.
    /// </summary>
    [Fact]
    public void Home_intro_shows_spine_logo_buttons_then_play_logo_tap_bounces_privacy_opens_url()
    {
        LoadHome();
        var track = home.anim.AnimationState;
        var arm = home.logo.GetComponentInChildren<Bone2D.Armature>(true);
        var play = home.btnPlay.GetComponent<Button>();
        Assert.Equal("startpage", track.GetCurrent(0).animationName);
        Player.Run(3.8f); Assert.True(track.GetCurrent(0).loop && track.GetCurrent(0).animationName == "startpagestandby" && home.cryAudio.activeSelf && !home.logo.activeSelf);
        Player.Run(1f); Assert.True(home.logo.activeSelf && arm.currentAnimation == "in");
        Player.Run(1f); Assert.True(arm.currentAnimation == "loop" && !Buttons().Any(b => b.gameObject.activeSelf));
        Player.Run(3f); Assert.All(Buttons(), b => Assert.True(b.gameObject.activeSelf && b.transform.localScale == Vector3.one));
        Assert.False(play.enabled);
        Player.Run(2f); Assert.True(play.enabled && play.transform.localScale.x >= 1f);
        var logo = arm.GetComponent<LogoController>();
        // Clicking the logo disables it while it bounces. Its scale is 1.05 after 0.15s, and it is
        // back to 1 and re-enabled by 0.55s.
        Click(logo);
        Assert.False(logo.enabled);
        Player.Run(0.15f); Assert.Equal(1.05f, arm.transform.localScale.x, 2);
        Player.Run(0.4f); Assert.True(logo.enabled && arm.transform.localScale == Vector3.one);
        home.OnClickPrivacy();
        Assert.Contains("Application.OpenURL https://privacy.test", Log);
    }

    /// <summary>
    /// The interstitial log line must appear only when ads are not removed. The scene must still be
    /// HomePage one second after the click and StoryPage half a second later.
    /// </summary>
    [Theory, InlineData(false), InlineData(true)]
    public void Home_play_loads_story_with_interstitial_unless_ads_removed(bool adsRemoved)
    {
        PluginManager.Instance.IsAdRemovedByIAP = adsRemoved;
        LoadHome();
        home.OnClickPlay();
        Assert.True(home.btnPlay.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.Equal(!adsRemoved, Log.Contains("AdsManager.ShowAds Interstitial"));
        Player.Run(1f); Assert.Equal("HomePage", Scene);
        Player.Run(0.5f); Assert.Equal("StoryPage", Scene);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void Home_reset_asks_and_only_yes_resets_progress(bool yes)
    {
        LoadHome();
        // Map level 4 and current level 3 are saved first, so a reset shows up as a change to 1.
        Um.SetMapLevel(4);
        UnlockManager.currentLv = 3; Um.SaveCurrentlv();
        home.OnClickReset();
        var c = AlertPopUpController.instance;
        // The question text is checked after 1.3s, and the progress must be unchanged until the
        // answer is given.
        Player.Run(1.3f); Assert.True(c.txtInfo.text == "Reset all progress?" && Um.GetUnlockMapLevel() == 4);
        Answer(c, yes);
        // Yes resets the map level, the saved CurrentLv and the static currentLv to 1. No keeps 4,
        // 3 and 3.
        Player.Run(1.5f); Assert.Equal(yes ? 1 : 4, Um.GetUnlockMapLevel());
        Assert.Equal(yes ? 1 : 3, PlayerPrefs.GetInt("CurrentLv"));
        Assert.Equal(yes ? 1 : 3, UnlockManager.currentLv);
    }

    /// <summary>
    /// With a one-second hold, the first Escape falls during loading and must open nothing. Two
    /// later Escapes on consecutive frames must still leave only one alert under the canvas.
    /// </summary>
    [Fact]
    public void Home_escape_opens_one_quit_confirm_after_loading_yes_quits()
    {
        LoadHome(1f);
        Input.SetKeyDown(KeyCode.Escape);
        Player.Frame(); Assert.True(AlertPopUpController.instance == null);
        Player.Run(1f);
        for (int i = 0; i < 2; i++) { Input.SetKeyDown(KeyCode.Escape); Player.Frame(); }
        Assert.Single(GameObject.Find("Canvas").GetComponentsInChildren<AlertPopUpController>());
        AlertPopUpController.instance.OnClickYES();
        Player.Run(1.5f); Assert.Contains("PluginManager.QuitGame", Log);
    }

    void LoadStory()
    {
        // soundPath "Story/vo" is expected to be followed by the line number, giving vo1 and vo2.
        // Clips are registered under those names.
        Clip("Story/start"); Clip("Story/type"); Clip("Story/vo1", 2.5f); Clip("Story/vo2", 2.5f);
        Load("StoryPage", () =>
        {
            var c = Canvas();
            story = Make<StoryPageManager>("Story", c);
            (story.btnSkip = Make<Image>("Skip", c)).gameObject.SetActive(false);
            sum = story.summaryUI = Make<SummaryDisplayUI>("Summary", c);
            Make("Mask", sum.transform).SetActive(false);
            var bg = Make("TextBG", sum.transform).transform;
            // The summary's children (Mask, TextBG with Text and Display, and NextBG) are what the
            // asserts reach as _maskImage and _nextText.
            Make<Text>("Text", bg); Make<RectTransform>("Display", bg); Make<Image>("NextBG", sum.transform);
            sum.startSoundPath = "Story/start"; sum.soundPath = "Story/vo"; sum.typeSoundPath = "Story/type";
            sum.displayStrings = new[] { "Once upon a time.", "The end." };
        }, 0.2f);
    }

    // SummaryDisplayUI.OnShow / ShowText are the scene animation's events.
    [Fact]
    public void Story_lines_voiced_and_typed_skip_after_5s_end_loads_map()
    {
        LoadStory();
        sum.OnShow();
        Assert.True(Playing("Story/start") && sum._maskImage.gameObject.activeSelf);
        sum.ShowText();
        // After one second, the first line is still being typed: its text is shorter than the 17
        // characters of "Once upon a time.".
        Player.Run(1f); Assert.True(Playing("Story/vo1") && Playing("Story/type") && sum._nextText.text.Length is > 0 and < 17);
        Player.Run(1.5f); Assert.True(sum._nextText.text == "Once upon a time." && !Playing("Story/vo2"));
        // vo2 starts between 2.5s and 3.5s. The skip button stays hidden until it appears at full
        // scale by 5.5s.
        Player.Run(1f); Assert.True(Playing("Story/vo2") && !story.btnSkip.gameObject.activeSelf);
        Player.Run(2f); Assert.True(story.btnSkip.gameObject.activeSelf && story.btnSkip.transform.localScale == Vector3.one);
        Player.Run(0.5f); Assert.True(sum._nextText.text == "The end." && Scene == "StoryPage");
        Player.Run(1f); Assert.Equal("MapPage", Scene);
    }

    [Fact]
    public void Story_skip_stops_voice_and_loads_map()
    {
        LoadStory();
        sum.ShowText();
        // Skipping at 5.4s, while the second voice plays, must stop both that voice and the typing
        // sound on the next frame.
        Player.Run(5.4f); Assert.True(Playing("Story/vo2"));
        story.OnClickSkip();
        Player.Frame(); Assert.False(Playing("Story/vo2") || Playing("Story/type"));
        Player.Run(0.7f); Assert.Equal("MapPage", Scene);
    }

    /// <summary>
    /// Builds six level nodes, L1 to L6, under roadLvs. Each node has the children fx (index 0) and
    /// node (index 1), sits at x = 2i with y alternating between 2 and 0, and starts gray with its
    /// collider disabled. The view object is kept inactive until its fields are set, because Unity
    /// runs Awake on a component added to an inactive object only when the object is activated.
    /// </summary>
    void LoadMap(float run = 2.5f) => Load("MapPage", () =>
    {
        var c = Canvas(); Make<Camera>("Main Camera");
        var map = Make<MapPageManager>("Map");
        var vg = Make("View", map.transform); vg.SetActive(false);
        view = map.viewController = vg.AddComponent<MapPageViewController>();
        view.container = Make("container", vg.transform).transform;
        view.roadLvs = Make("roadLvs", view.container).transform;
        view.sign = Make("sign", view.container).transform;
        view.mapStatusGray = Spr(); view.mapStatusUnlocked = Spr(); view.mapStatusCurrent = Spr(); view.mapStatusClick = Spr();
        lvs = Enumerable.Range(1, 6).Select(i =>
        {
            var lv = Make("L" + i, view.roadLvs).transform;
            Make("fx", lv); Make("node", lv);
            lv.localPosition = new Vector3(2 * i, 2 * (i % 2));
            lv.gameObject.AddComponent<SpriteRenderer>().sprite = view.mapStatusGray;
            lv.gameObject.AddComponent<BoxCollider2D>().enabled = false;
            return lv;
        }).ToArray();
        var input = Make<SpriteLayerInputManager>("Input");
        input.messageReceiver = vg; input.spriteLayer = view.roadLvs;
        vg.SetActive(true);
        ui = map.uiController = Make<MapUIController>("UI", c);
        ui.btnSound = Make<RectTransform>("btnSound", ui.transform).gameObject.AddComponent<Toggle>();
        Wire(ui); Wire(map);
    }, run);

    /// <summary>
    /// A node counts as open when its collider is enabled, which is what makes it tappable.
    /// </summary>
    int Open() => lvs.Count(t => t.GetComponent<Collider2D>().enabled);
    Sprite Shown(int i) => lvs[i].GetComponent<SpriteRenderer>().sprite;

    [Fact]
    public void Map_nodes_open_to_saved_level_or_on_paid_unlock_other_level_walks_sign_blocking_clicks_then_loads()
    {
        Um.SetMapLevel(3);
        LoadMap();
        // Map level 3 opens the first three nodes. Node 0 shows as current, node 2 as unlocked and
        // node 3 stays gray.
        Assert.True(Open() == 3 && lvs[2].GetComponent<Collider2D>().enabled);
        Assert.Equal(new[] { view.mapStatusCurrent, view.mapStatusUnlocked, view.mapStatusGray }, new[] { Shown(0), Shown(2), Shown(3) });
        var shop = IapPopUp.Open(IapPopUp.IapShopType.Full_Level, null, null);
        shop.OnClickBuy();
        // The unpaid buy click must leave three nodes open. The paid one opens all six.
        Assert.Equal(3, Open());
        PluginManager.Instance.iapPlugin.paid = true;
        shop.OnClickBuy();
        Assert.Equal(6, Open());
        // The first tap chooses the third node. The second tap comes while the sign is walking and
        // must be ignored, since the scene must end up as Level3.
        Tap(lvs[2].position);
        Tap(lvs[1].position);
        bool passed = false;
        // Plays up to 360 frames while the map stays loaded. When the sign reaches node 1's child,
        // passed records that loading has not started yet, so the sign walks past that node before
        // the scene changes.
        for (int i = 0; i < 360 && Scene == "MapPage"; i++)
        {
            Player.Frame();
            if (Vector3.Distance(view.sign.position, lvs[1].GetChild(1).position) < 0.05f) passed = Loading.current == null;
        }
        Assert.True(passed && Scene == "Level3" && PlayerPrefs.GetInt("CurrentLv") == 3);
        Assert.Single(Log.Split('\n'), l => l.Contains("AdsPlugin.ShowAd 2722"));
    }

    [Theory, InlineData(false), InlineData(true)]
    public void Map_current_level_loads_at_once_with_ad_unless_ads_removed(bool adsRemoved)
    {
        PluginManager.Instance.IsAdRemovedByIAP = adsRemoved;
        LoadMap();
        Tap(lvs[0].position);
        // Tapping the current node starts Loading at once and switches that node to the click
        // sprite.
        Assert.True(Loading.current != null && Shown(0) == view.mapStatusClick);
        Player.Run(1.1f); Assert.True(Scene == "Level1" && Log.Contains("AdsPlugin.ShowAd 2722") != adsRemoved);
    }

    [Fact]
    public void Map_reveals_level_just_unlocked_and_sound_toggle_shows_mutes_and_saves()
    {
        Um.SetMapLevel(3);
        PlayerPrefs.SetInt("audio", 0);
        // UnlockedMap 3 marks level 3 as just unlocked. Its node starts closed and gray, then
        // opens and plays the particle at its fx child about two seconds after loading.
        BasePageManager.sharedData["UnlockedMap"] = 3;
        LoadMap(0.5f);
        Assert.True(Open() == 2 && Shown(2) == view.mapStatusGray);
        Player.Run(1.5f); Assert.True(Open() == 3 && Shown(2) == view.mapStatusUnlocked);
        var fx = MapPageManager.Instance.togetherParticle;
        Assert.True(fx.isPlaying && Vector3.Distance(fx.transform.position, lvs[2].GetChild(0).position) < 0.5f);
        // With the audio pref at 0 the toggle shows on. Turning it off sets the volume and the
        // pref to 1, so "on" means muted.
        Assert.True(ui.btnSound.isOn);
        ui.btnSound.isOn = false;
        Assert.True(AudioListener.volume == 1 && PlayerPrefs.GetInt("audio") == 1);
        ui.btnSound.isOn = true;
        Assert.True(AudioListener.volume == 0 && PlayerPrefs.GetInt("audio") == 0);
    }

    /// <summary>
    /// Rate-us shows after three completed levels, not after two, and not when the player has
    /// already rated.
    /// </summary>
    [Theory, InlineData(3, false, true), InlineData(2, false, false), InlineData(3, true, false)]
    public void Map_rate_us_every_third_completed_level_unless_rated(int done, bool rated, bool shown)
    {
        for (int i = 0; i < done; i++) Um.SaveLvCompleteCount();
        if (rated) Um.SaveRateused();
        LoadMap(0.5f);
        Assert.Equal(shown, Find<RateUsPopUp>() != null);
    }

    void LoadFinish()
    {
        for (int i = 0; i < 6; i++) { Clip("Sounds/LV6/next" + i); Clip("Vo/f" + i, 2); }
        Clip("Sounds/LV6/type");
        Load("Level6", () =>
        {
            var c = Canvas();
            bt = Bottom(c);
            var fin = Make<FinishPageManager>("Level6");
            fin.uiController = Wire(Make<FinishUIController>("UI", c));
            var gv = Make("GameView"); gv.SetActive(false);
            fin.gameViewController = gv.AddComponent<FinishGameViewController>();
            l6 = fin.gameViewController.story = Make<Level6Story>("Story", gv.transform);
            l6.bottomText = bt; l6.headIcons = new[] { Spr() };
            Wire(l6).next.gameObject.SetActive(false);
            // Each CSV row gives an index, a voice path and a line of text. Four lines are voiced
            // with f1 to f4.
            l6.csv = new TextAsset("i,path,text\n0,Vo/f1,Line 1\n1,Vo/f2,Line 2\n0,Vo/f3,Line 3\n1,Vo/f4,Line 4");
            Wire(fin);
        }, 1.5f);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void Finish_after_paid_unlock_story_teaser_then_completion_and_map(bool adsRemoved)
    {
        PluginManager.Instance.IsAdRemovedByIAP = adsRemoved;
        LoadFinish();
        // The finish page opens behind the scene lock, with the story object inactive until
        // Unlock.
        Assert.True(ScenLockedController.Instance != null && !l6.gameObject.activeInHierarchy);
        Unlock();
        Player.Run(0.8f);
        // For each line, the f<i> animation and voice start within 0.2s and the text is complete
        // after 3.5s. Next stays hidden until all four lines have been clicked through.
        for (int i = 1; i <= 4; i++)
        {
            Player.Run(0.2f); Assert.True(l6.lv6_1.AnimationState.GetCurrent(0).animationName == "f" + i && Playing("Vo/f" + i));
            Player.Run(3.3f); Assert.True(bt.bottomText.text == "Line " + i && !l6.next.gameObject.activeSelf);
            Click(bt.btnNext);
        }
        Assert.True(l6.next.gameObject.activeSelf);
        l6.OnNext();
        Player.Frame(); Assert.True(Playing("Sounds/LV6/next0"));
        Player.Run(1.9f); Assert.True(Playing("Sounds/LV6/next1") && Playing("Sounds/LV6/type"));
        Player.Run(1f); Assert.EndsWith("romantic!", l6.nextText.text);
        // The completion count stays 0 until the interstitial point, rises to 1 a second later,
        // and the map loads 1.5s after that.
        Player.Run(8.5f); Assert.True(Log.Contains("AdsManager.ShowAds Interstitial") != adsRemoved && Completed == 0);
        Player.Run(1f); Assert.Equal(1, Completed);
        Player.Run(1.5f); Assert.Equal("MapPage", Scene);
    }

    // 0: Rate; 1, 2: Why, then Yes / No on the second popup.
    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void RateUs_from_home_rate_or_why_yes_rates_why_no_resets_count(int click)
    {
        LoadHome();
        for (int i = 0; i < 3; i++) Um.SaveLvCompleteCount();
        home.OnClickRateus();
        Player.Run(0.6f);
        var p = Find<RateUsPopUp>();
        if (click == 0) p.OnClickRateUs();
        else
        {
            p.OnClickWhy();
            Player.Run(0.5f);
            var c = AlertPopUpController.instance;
            Assert.True(p == null && c.name == "ReteUsSecondPopUp(Clone)");
            Answer(c, click == 1);
            Player.Run(1.5f);
        }
        // Rate and Why-then-Yes both record the rating and call the rate SDK. Why-then-No does
        // neither and resets the completed count from 3 to 0.
        Assert.Equal(click < 2, Um.GetRateused() && Log.Contains("InternalSdk.rateUs"));
        Assert.Equal(click < 2 ? 3 : 0, Completed);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void Confirm_pauses_answers_once_resumes_and_is_destroyed(bool yes)
    {
        Canvas();
        string ev = "";
        Action p = () => ev += "pause ", r = () => ev += "resume";
        Messenger.AddListener(Director.EVENT_PAUSE, p);
        Messenger.AddListener(Director.EVENT_RESUME, r);
        var c = AlertPopUpController.Create();
        bool? answer = null;
        c.Show("", a => answer = a);
        Assert.True(AlertPopUpController.instance == c && ev == "pause ");
        Player.Run(1.3f);
        // A second answer right after the first must be ignored. The callback and resume arrive
        // only about 1.5s later, after which the popup is destroyed and instance is cleared.
        Answer(c, yes);
        Answer(c, !yes);
        Player.Run(1f); Assert.True(answer == null && ev == "pause ");
        Player.Run(0.5f); Assert.True(answer == yes && ev == "pause resume" && c == null);
        Assert.Null(AlertPopUpController.instance);
        // Messenger's listeners are removed so these closures do not receive pause events in later
        // tests.
        Messenger.RemoveListener(Director.EVENT_PAUSE, p);
        Messenger.RemoveListener(Director.EVENT_RESUME, r);
    }
}
