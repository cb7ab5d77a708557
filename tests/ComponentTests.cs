/*
 * Tests that drive single game components through the hand-built objects of GameTest. Each test
 * builds its objects with Make, Wire or Put, advances the player with Frame or Run, and then
 * checks positions, sizes, flags, callback counts or captured console lines. Every expectation is
 * tied to simulated frames or seconds, so an animated value is checked only after enough play time
 * has passed. Logged matches a whole line of the console output that the base class captures, so
 * partial matches do not count.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ComponentTests : GameTest
{
    static bool Logged(string s, string line) => s.Split('\n').Contains(line);

    /// <summary>
    /// Each row gives the value set, the clamped progress, the bar's x and the fill width. Here x
    /// is 335 × progress (0, 167.5, 335). The width is 367 at full progress and half of that at
    /// 0.5, but 30 rather than 0 at zero progress.
    /// </summary>
    [Theory]
    [InlineData(0.5f, 0.5f, 167.5f, 183.5f)]
    [InlineData(2f, 1f, 335f, 367f)]
    [InlineData(-1f, 0f, 0f, 30f)]
    public void ProgressBar_clamps_and_places_its_bar(float set, float p, float x, float width)
    {
        var bar = Wire(Make<ProgressBar>("ProgressBar"));
        // The lights start at +270, so the final assertion shows the component moved them to -270
        // itself.
        bar.lights.anchoredPosition = new Vector2(270, 0);
        bar.progress = set;
        Player.Run(0.2f);
        Assert.Equal(p, bar.progress);
        Assert.Equal(x, bar.bar.anchoredPosition.x, 2);
        Assert.Equal(width, bar.probar.sizeDelta.x, 2);
        Assert.Equal(-270, bar.lights.anchoredPosition.x, 2);
    }

    /// <summary>
    /// Left and Top subtract 0.1 and Right and Down add 0.1, starting from 0.5; a start already at
    /// 0 or 1 stays at that bound.
    /// </summary>
    [Theory]
    [InlineData(ScrollButtonController.Direction.LeftBtn, 0.5f, 0.4f)]
    [InlineData(ScrollButtonController.Direction.RightBtn, 0.5f, 0.6f)]
    [InlineData(ScrollButtonController.Direction.TopBtn, 0.5f, 0.4f)]
    [InlineData(ScrollButtonController.Direction.DownBtn, 0.5f, 0.6f)]
    [InlineData(ScrollButtonController.Direction.LeftBtn, 0f, 0f)]
    [InlineData(ScrollButtonController.Direction.DownBtn, 1f, 1f)]
    public void ScrollButton_moves_a_tenth_not_past_the_end(ScrollButtonController.Direction dir, float start, float end)
    {
        var scroll = Make<ScrollRect>("Scroll");
        // Relies on LeftBtn and RightBtn having lower enum values than TopBtn and DownBtn.
        bool h = dir <= ScrollButtonController.Direction.RightBtn;
        scroll.normalizedPosition = new Vector2(start, start);
        var c = Make<ScrollButtonController>("Btn");
        var btn = c.gameObject.AddComponent<Button>();
        c.scrollRect = scroll;
        c.direction = dir;
        Player.Frame();
        btn.onClick.Invoke();
        Player.Run(0.2f);
        // DOTween's DOKill(true) completes and counts the tweens on the scroll rect. A move leaves
        // exactly one tween running after 0.2 s, and a press at the end leaves none. The position
        // checked next is therefore the completed end value.
        Assert.Equal(start != end ? 1 : 0, scroll.DOKill(true));
        Assert.Equal(end, h ? scroll.horizontalNormalizedPosition : scroll.verticalNormalizedPosition, 3);
    }

    [Fact]
    public void DraggableObject_follows_pointer_and_shrinks_while_pressed()
    {
        var d = Make("Obj").AddComponent<RectTransform>().gameObject.AddComponent<DraggableObjectScene>();
        d.OnPointerDown(new PointerEventData());
        // Pressing scales the object to 0.7; releasing puts it back to 1.
        Assert.Equal(0.7f, d.transform.localScale.x, 3);
        // Input.mousePosition and the drag event both get (30, 40), and the object lands exactly
        // there because screen units equal world units in this host.
        Input.mousePosition = new Vector3(30, 40, 0);
        d.OnDrag(new PointerEventData { position = new Vector2(30, 40) });
        Assert.Equal(new Vector3(30, 40, 0), d.transform.position);
        d.OnPointerUp(new PointerEventData());
        Assert.Equal(1f, d.transform.localScale.x, 3);
    }

    [Fact]
    public void LegDrag_pulled_down_moves_masks_and_completes_past_target()
    {
        Make<Camera>("Main Camera");
        var leg = Make<LegDrag>("Leg");
        leg.gameObject.AddComponent<BoxCollider2D>();
        leg.scaleTransform = Make("Scale").transform;
        leg.alanWeiba = Make<SpriteMask>("Alan");
        leg.kimWerba = Make<SpriteMask>("Kim");
        leg.targetPosY = -5;
        int done = 0;
        leg.onComplete.AddListener(() => done++);
        Player.MouseDown();
        Player.Frame();
        Player.Frame();
        // Moves the mouse down one unit per frame to y = -4. The leg and both masks' y size follow
        // it, but it stays above targetPosY (-5), so nothing completes yet.
        for (int y = -1; y >= -4; y--) { Input.mousePosition = new Vector3(0, y, 0); Player.Frame(); }
        Assert.Equal(-4, leg.transform.position.y, 3);
        Assert.Equal(-4, leg.alanWeiba.maskSize.y, 3);
        Assert.Equal(-4, leg.kimWerba.maskSize.y, 3);
        Assert.Equal(0, done);
        Input.mousePosition = new Vector3(0, -6, 0);
        // The masks are held in locals because the leg is expected to be destroyed. Afterwards
        // Unity-style equality with null confirms all three are gone.
        SpriteMask alan = leg.alanWeiba, kim = leg.kimWerba;
        // One frame at y = -6, past the target, fires onComplete exactly once.
        Player.Frame();
        Assert.Equal(1, done);
        Assert.True(leg == null && alan == null && kim == null);
    }

    [Fact]
    public void DisplayIcon_drifts_left_two_units_a_second()
    {
        var icon = Make<DisplayIcon>("Icon");
        icon.transform.localPosition = new Vector3(5, 1, 0);
        // After one second x falls from 5 to 3.
        Player.Run(1f);
        Assert.Equal(3f, icon.transform.localPosition.x, 2);
    }

    [Fact]
    public void CloseCollider_blinks_its_collider()
    {
        var col = Make<BoxCollider2D>("Col");
        col.gameObject.AddComponent<CloseCollider>();
        var seen = new bool[4];
        // Each frame advances 0.2 s; the collider alternates, starting disabled after the first
        // step.
        for (int i = 0; i < 4; i++) { Player.Frame(0.2f); seen[i] = col.enabled; }
        Assert.Equal(new[] { false, true, false, true }, seen);
    }

    [Fact]
    public void IsEnter_logs_when_Lamp_enters()
    {
        var t = Make<BoxCollider2D>("Trigger");
        t.isTrigger = true;
        t.gameObject.AddComponent<IsEnter>();
        // A collider named Stone logs nothing; an otherwise identical one named Lamp makes the "1"
        // line appear after its frame.
        Make<BoxCollider2D>("Stone");
        Player.Frame();
        Assert.False(Logged(Log, "1"));
        Make<BoxCollider2D>("Lamp");
        Player.Frame();
        Assert.True(Logged(Log, "1"));
    }

    [Fact]
    public void MagicBottles_renumbers_bottles_read_from_their_slots()
    {
        var root = Make<MagicBottles>("Bottles");
        var bottles = new MagicBottle[3];
        for (int i = 0; i < 3; i++)
        {
            var b = Make("Bottle" + i, root.transform);
            // Every slot starts at displayIndex 7, which the bottles report before renumbering.
            // Setting updateNames then numbers them 0, 1, 2 in child order and clears the flag.
            Make<Bone2D.Slot>("Slot", b.transform).displayIndex = 7;
            bottles[i] = b.AddComponent<MagicBottle>();
        }
        Assert.Equal(7, bottles[2].displayIndex);
        root.updateNames = true;
        Player.Frame();
        Assert.Equal(new[] { 0, 1, 2 }, bottles.Select(b => b.displayIndex));
        Assert.False(root.updateNames);
    }

    [Fact]
    public void MagicBottleTool_pours_then_calls_back()
    {
        var tool = Make<MagicBottleTool>("Bottle");
        var ps = Make<ParticleSystem>("Pour", tool.transform);
        ps.gameObject.SetActive(false);
        tool.pourParticle = ps.transform;
        int called = 0;
        // The particle is activated and playing at once. After 1 s it has reached the target with
        // no callback yet. By 1.6 s the callback has run once, the particle has stopped, and it is
        // scaled to (2, 0.8, 0.8).
        tool.PourTo(new Vector3(3, 2, 0), () => called++);
        Assert.True(ps.gameObject.activeSelf && ps.isPlaying);
        Player.Run(1f);
        Assert.Equal(0, called);
        Assert.Equal(new Vector3(3, 2, 0), ps.transform.position);
        Player.Run(0.6f);
        Assert.Equal(1, called);
        Assert.False(ps.isPlaying);
        Assert.Equal(new Vector3(2, 0.8f, 0.8f), ps.transform.localScale);
    }

    [Fact]
    public void FinishUI_slides_buttons_in_and_loops_hand_tip()
    {
        var ui = Wire(Make<FinishUIController>("Canvas"));
        var btns = new[] { ui.btnHome, ui.btnStore, ui.btnMoregame };
        foreach (var b in btns) b.anchoredPosition = new Vector2(0, 100);
        ui.handTip.gameObject.AddComponent<Image>();
        ui.StartCoroutine(ui.ShowUI());
        // At 0.2 s the buttons have not moved yet; after 1.2 s in total every one sits at y = -60.
        Player.Run(0.2f);
        Assert.Equal(100, ui.btnStore.anchoredPosition.y);
        Player.Run(1f);
        Assert.All(btns, b => Assert.Equal(-60, b.anchoredPosition.y, 2));

        Vector3 from = new Vector3(0, 0, 0), to = new Vector3(10, 0, 0);
        ui.ShowHandTip(from, to, 0.5f);
        // With a 0.5 s duration the tip is at `to` after 0.75 s and back at `from` 0.4 s later, so
        // it repeats its path until hidden.
        Player.Run(0.75f);
        Assert.Equal(to.x, ui.handTip.position.x, 2);
        Player.Run(0.4f);
        Assert.Equal(from.x, ui.handTip.position.x, 2);
        ui.HideHandTip();
        Assert.False(ui.handTip.gameObject.activeSelf);
    }
}
