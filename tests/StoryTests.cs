using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryTests : GameTest
{
    /// <summary>
    /// BottomText built by the latest Page call; Row, Next and the assertions all read it.
    /// </summary>
    BottomText b;
    /// <summary>
    /// The two sprites given to the story as headIcons; row i must show heads[i % 2].
    /// </summary>
    Sprite[] heads;
    /// <summary>
    /// Counts OnStoryEnd calls so tests can prove a story ends exactly once.
    /// </summary>
    int ended;

    /// <summary>
    /// True when an AudioSource on the AudioManager holds clip c and is playing; with playing
    /// false, holding the clip is enough, so a voice that already finished still counts.
    /// </summary>
    static bool Sounding(AudioClip c, bool playing = true) =>
        AudioManager.Instance.GetComponents<AudioSource>().Any(a => a.clip == c && (a.isPlaying || !playing));

    /// <summary>
    /// Searches inactive children too and accepts either a Bone2D Armature or a Spine
    /// SkeletonAnimation running n; for Spine only track 0 is read, and an empty track counts as no
    /// match.
    /// </summary>
    static bool Anim(Component s, string n) =>
        s.GetComponentsInChildren<Bone2D.Armature>(true).Any(a => a.currentAnimation == n)
        || s.GetComponentsInChildren<SkeletonAnimation>(true).Any(k => k.AnimationState.GetCurrent(0)?.animationName == n);

    // the page's Canvas with its BottomText
    void Page()
    {
        var canvas = Make("Canvas").transform;
        // Named so the skip test can look the button up with GameObject.Find.
        Make("SkipBtn", canvas);
        b = Bottom(canvas);
    }

    // a story holding `rows` rows "head,Vo/aN,line N"
    LevelStoryBase Story(Type type, int rows)
    {
        Page();
        heads = new[] { Spr(), Spr() };
        var csv = "timeLine,path,text";
        for (int i = 0; i < rows; i++) { csv += "\n" + (i % 2) + ",Vo/a" + i + ",line " + i; Clip("Vo/a" + i); }
        var s = (LevelStoryBase)Make("Story").AddComponent(type);
        // The story stays disabled while its fields are set, it is wired and one frame runs, so it
        // only starts once everything is in place.
        s.enabled = false;
        s.bottomText = b;
        s.headIcons = heads;
        s.csv = new TextAsset(csv);
        Wire(s);
        Player.Frame();
        // as the game view starts it
        s.enabled = true;
        s.StartStory();
        // Subscribed after StartStory, so ended counts only ends that come later.
        s.OnStoryEnd += () => ended++;
        return s;
    }

    // waits for row i to be typed out with the Next button up
    void Row(int i) =>
        Until(() => b.bottomText.text == "line " + i && b.btnNext.GetComponent<Image>().raycastTarget, 12);

    void Next() => Click(b.btnNext);

    [Theory]
    [InlineData(typeof(Level1.LevelStartStory), 3)]
    [InlineData(typeof(Level1.LevelFinishStory), 6)]
    [InlineData(typeof(Level2.LevelStartStory), 2)]
    [InlineData(typeof(Level2.LevelFinishStory), 2)]
    [InlineData(typeof(Level3.LevelStartStory), 3)]
    [InlineData(typeof(Level3.LevelFinishStory), 3)]
    [InlineData(typeof(Level5.LevelStartStory), 7)]
    [InlineData(typeof(Level5.LevelFinishStory), 6)]
    public void Story_plays_each_row_then_ends_once(Type type, int rows)
    {
        var s = Story(type, rows);
        for (int i = 0; i < rows; i++)
        {
            Row(i);
            Assert.True(Anim(s, "a" + i), "animation a" + i);
            Assert.Same(heads[i % 2], b.headIcon.sprite);
            // Passing false only requires the clip to be loaded, because a short voice may already
            // have stopped.
            Assert.True(Sounding(Resources.Load<AudioClip>("Vo/a" + i), false), "voice " + i);
            Assert.Equal(0, ended);
            Next();
        }
        Assert.Equal(1, ended);
        // Three more seconds must not fire a second end.
        Player.Run(3);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void Story_row_shows_on_its_side_and_waits_for_Next()
    {
        var s = Story(typeof(Level1.LevelFinishStory), 6);
        Row(0);
        // Row 0 uses head 0 and an unmirrored background; row 1 uses head 1 and a background
        // flipped to scale -1.
        Assert.Equal(1f, b.bgImage.rectTransform.localScale.x);
        // Eight seconds without Next must leave row 0 on screen.
        Player.Run(8);
        Assert.Equal("line 0", b.bottomText.text);
        Next();
        Row(1);
        Assert.Equal(-1f, b.bgImage.rectTransform.localScale.x);
    }

    // over 100 characters, the text is typed a hundred characters a page
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BottomText_long_text_typed_in_pages_of_a_hundred(bool delayed)
    {
        Page();
        Player.Frame();
        // 250 different characters, so IndexOf of a page's first character gives its position in
        // the text.
        var text = string.Concat(Enumerable.Range(0, 250).Select(i => (char)(0x4E00 + i)));
        if (delayed) b.ShowText(text, 5f, 0.5f); else b.ShowText(text, 5f);
        var pages = new List<string> { "" };
        for (int i = 0; i < 600; i++)
        {
            Player.Frame();
            string t = b.bottomText.text;
            // A frame whose text no longer extends the last recorded page starts a new one; for
            // example, 100 characters followed by a single character from position 100.
            if (t.StartsWith(pages[pages.Count - 1])) pages[pages.Count - 1] = t; else pages.Add(t);
        }
        // pages start at characters 0, 100 and 200, none longer than 100, the last ends the text
        Assert.Equal(new[] { 0, 100, 200 }, pages.Select(p => text.IndexOf(p[0])));
        Assert.All(pages, p => Assert.InRange(p.Length, 1, 100));
        Assert.Equal(text.Substring(200), pages[2]);
    }

    [Fact]
    public void SkipAll_ends_story_at_once_and_stops_voice()
    {
        var s = Story(typeof(Level5.LevelStartStory), 7);
        // Waits for typing to begin, which is when the first voice is playing.
        Until(() => b.bottomText.text.Length > 0, 12);
        Assert.True(Sounding(Resources.Load<AudioClip>("Vo/a0")));
        s.SkipAll();
        Assert.Equal(1, ended);
        Assert.False(Sounding(Resources.Load<AudioClip>("Vo/a0")));
        Assert.Null(GameObject.Find("SkipBtn"));
        // A second SkipAll must not raise another end.
        s.SkipAll();
        Player.Run(8);
        Assert.Equal(1, ended);
        Assert.Equal("", b.bottomText.text);
        // The next row's animation never starts after a skip.
        Assert.False(Anim(s, "a1"));
    }

    // the story page's sound timeline with a BottomText listening
    void Timeline(string csv)
    {
        Page();
        Player.Frame();
        // The header row is prepended, so callers pass only data rows.
        SoundTimeLinePlayer.Instance.PlayTimeLine(new TextAsset("time,path,text\n" + csv));
    }

    [Fact]
    public void Timeline_plays_each_clip_at_its_time_with_its_text()
    {
        var c0 = Clip("Sounds/t0");
        var c2 = Clip("Sounds/t2");
        // The middle row names a clip that does not exist and has empty text, which should only
        // log an error.
        Timeline("0,Sounds/t0,hello\n1,Sounds/none,\n2,Sounds/t2,bye");
        Player.Run(0.5f);
        Assert.True(Sounding(c0));
        Player.Run(1);
        Assert.Equal("hello", b.bottomText.text);
        // At 1.5 seconds the clip at time 2 is not even loaded on a source yet.
        Assert.False(Sounding(c2, false));
        Assert.Contains("Error: can not find sound with path: Sounds/none", Log);
        Player.Run(1);
        Assert.True(Sounding(c2));
        Player.Run(1);
        Assert.Equal("bye", b.bottomText.text);
    }

    [Fact]
    public void Timeline_Skip_stops_the_playing_timeline()
    {
        var c2 = Clip("Sounds/t2", 3);
        Timeline("0,Sounds/none,hello\n2,Sounds/t2,bye");
        Player.Run(0.5f);
        SoundTimeLinePlayer.Instance.Skip();
        Player.Run(4);
        Assert.False(Sounding(c2, false));
        // The row timed at 2 seconds never shows its text.
        Assert.NotEqual("bye", b.bottomText.text);
    }

    [Fact]
    public void StoryBoard_shows_picture_and_text_plays_sound_and_closes_after_its_time_freeing_what_it_read()
    {
        Make("Canvas");
        var pic = new Texture2D(3, 2);
        Resources.Add("StoryBoard/p1", pic);
        var dir = Path.Combine(Application.streamingAssetsPath, "StoryBoard");
        Directory.CreateDirectory(dir);
        // An empty file in streaming assets becomes the info text texture.
        File.WriteAllBytes(Path.Combine(dir, "t1"), new byte[0]);
        var sound = Clip("Sounds/board", 10);
        // The prefab preloads p1 from Resources, which is the picture the popup then shows.
        Prefab("StoryBoardPopup", go => Wire(go.AddComponent<StoryBoardPopup>()).preLoadTextures = new[] {
            new BasePageManager.Asset { path = "StoryBoard/p1", folder = BasePageManager.AssetPath.Resources } });
        var popup = StoryBoardPopup.ShowStoyBoard("StoryBoard/p1", "StoryBoard/t1", "Sounds/board", 2f);
        Player.Run(1f);
        Assert.Same(pic, popup.bg.texture);
        var info = popup.txtInfo.texture;
        Assert.NotNull(info);
        Assert.True(Sounding(sound));
        Player.Run(2f);
        // Unity's == reports destroyed objects as null; the popup closes after its 2 seconds.
        Assert.True(popup == null);
        Assert.False(Sounding(sound));
        // The texture read from the file is freed on close, while the preloaded picture survives.
        Assert.True(info == null);
        Assert.True(pic != null);
    }

    /// <summary>
    /// Builds a ProgressIndicator with a mark child, wires it and runs one frame so its setup runs.
    /// </summary>
    ProgressIndicator Indicator()
    {
        var p = Make<ProgressIndicator>("Progress");
        p.mark = Make<RectTransform>("mark", p.transform).gameObject;
        Wire(p);
        Player.Frame();
        return p;
    }

    static void Send(string evt, string key, float v = -1)
    {
        // The overload depends on the arguments: v of 0 or more sends key and value, the default
        // -1 sends the key only, and a null key sends no arguments.
        if (v >= 0) Messenger.DispatchEvent<string, float>(evt, key, v);
        else if (key != null) Messenger.DispatchEvent<string>(evt, key);
        else Messenger.DispatchEvent(evt);
    }

    [Fact]
    public void Progress_shows_fills_gradually_never_back_resets_hides_and_shows_again()
    {
        var p = Indicator();
        Send(ProgressIndicator.EVENT_SHOW_PROGRESS, "k");
        Player.Run(0.5f);
        Assert.True(p.background.gameObject.activeSelf);
        Assert.Equal(Vector3.one, p.background.transform.localScale);
        Send(ProgressIndicator.EVENT_SET_PROGRESS, "k", 0.5f);
        Player.Frame();
        // One frame after setting 0.5 the fill has moved only a little, which shows it fills
        // gradually.
        Assert.InRange(p.progress.fillAmount, 0.001f, 0.05f);
        Player.Run(2);
        Assert.InRange(p.progress.fillAmount, 0.49f, 0.5f);
        Send(ProgressIndicator.EVENT_SET_PROGRESS, "k", 0.2f);
        Player.Run(1);
        // A lower value never pulls the fill back.
        Assert.InRange(p.progress.fillAmount, 0.49f, 0.5f);
        Send(ProgressIndicator.EVENT_RESET_PROGRESS, "k");
        Assert.Equal(0f, p.progress.fillAmount);
        Send(ProgressIndicator.EVENT_SET_PROGRESS, "k", 0.5f);
        Player.Run(1);
        // After a reset, setting the value again leaves the fill at 0.
        Assert.Equal(0f, p.progress.fillAmount);
        Send(ProgressIndicator.EVENT_HIDE_PROGRESS, null);
        Player.Run(0.5f);
        Assert.False(p.gameObject.activeSelf);
        Send(ProgressIndicator.EVENT_SHOW_PROGRESS, "k");
        // Show reactivates the indicator at once, without waiting a frame.
        Assert.True(p.gameObject.activeSelf);
    }

    [Fact]
    public void Progress_hides_itself_and_forgets_key_when_full()
    {
        var p = Indicator();
        Send(ProgressIndicator.EVENT_SHOW_PROGRESS, "k");
        Send(ProgressIndicator.EVENT_SET_PROGRESS, "k", 1f);
        Player.Run(3);
        Assert.False(p.gameObject.activeSelf);
        // Once the fill is full, the key is dropped, so GetProgress reads 0.
        Assert.Equal(0f, p.GetProgress("k"));
    }
}
