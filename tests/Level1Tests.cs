/*
 * Plays the picnic level end to end. Build registers the five flower popups, the flag popup and
 * the salad popup as prefabs, hooks View to the "Level1" scene, then goes through Loading and runs
 * the player. View assembles the game view, tool bar and both stories, and stores them in the
 * fields that every step helper reads afterwards, so Build must run before any helper. Begin adds
 * the start-story checks, steps past the story and marks earlier tools complete. Trash, Cloth,
 * Basket, Flags and Salad each play one tool by clicks, taps and drags and then check what it left
 * behind.
 */
using System.Linq;
using Level1;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Level 1 (the picnic) loaded and played through Level1.LevelPageManager and its GameViewController.
public class Level1Tests : GameTest
{
    /// <summary>
    /// Set inside View when the scene comes up, then shared by Begin, Next and every per-tool
    /// helper.
    /// </summary>
    GameViewController gvc;
    GameUIController ui;
    BottomText text;
    UIToolCompleteCheck[] tools;

    /// <summary>
    /// Puts an Image under the parent at (x, y) and passes it to Dragged; the popups below give the
    /// result its targets and hover listeners.
    /// </summary>
    static CollisionTriggerTool Tool(string n, Transform parent, float x, float y) => Dragged(Put<Image>(n, parent, x, y));

    /// <summary>
    /// Names the story after its type, points it at the shared bottom text and gives it a one-row
    /// CSV whose path is Vo/ plus vo and whose text is Hi. With vo = 16, Begin reads back animation
    /// "16" and text "Hi". The text field must already be set, which View does before creating
    /// either story.
    /// </summary>
    T Story<T>(Transform v, int vo) where T : LevelStoryBase
    {
        var s = Make<T>(typeof(T).Name, v);
        s.bottomText = text;
        s.csv = new TextAsset("timeLine,path,text\n0,Vo/" + vo + ",Hi\n");
        return Wire(s);
    }

    // prefabs and the "Level1" scene as the editor holds them; the level is loaded as the map loads it
    void Build(int first)
    {
        // Flower1Popup to Flower5Popup, each with a scissors tool at x = 600 that reports hovers
        // to its own popup.
        for (int i = 1; i <= 5; i++)
            Prefab("Flower" + i + "Popup", g =>
            {
                var p = g.AddComponent<FlowerPopup>();
                var s = Tool("Scissors", g.transform, 600, 0);
                s.onHover.AddListener(p.OnScissorsToolHover);
                p.scissorsTool = (RectTransform)s.transform;
                p.other = Put<Transform>("Other", g.transform);
                // The piece list depends on i: Leaf_last then Leaf when it is 1, otherwise only
                // Leaf. With k counting from 0, pieces sit at x = 2k - 1, so at -1 and 1, each
                // with a CircleCollider2D the scissors aim at.
                s.targets = (i == 1 ? new[] { "Leaf_last", "Leaf" } : new[] { "Leaf" }).Select((n, k) => (Collider2D)Put<Image>(n, p.other, 2 * k - 1, 0).gameObject.AddComponent<CircleCollider2D>()).ToArray();
                p.mainFlower = Put<Transform>("MainFlower", g.transform);
            });
        Prefab("FlagPopup", g =>
        {
            var p = g.AddComponent<FlagPopup>();
            var t = g.transform;
            // Both rope handles start at y = -700. The left one targets the BoxCollider2D on
            // LeftSet; the right one targets RightCollider, which starts inactive.
            var l = Tool("Left", t, -3, -700);
            var r = Tool("Right", t, 3, -700);
            p.ropeLeftHandle = l.transform; p.ropeRightHandle = r.transform;
            p.rope = Put<Transform>("Rope", t, 0, -700);
            p.leftSet = Put<BoxCollider2D>("LeftSet", t, -3, 0).transform; Make("Tip", p.leftSet);
            p.rightSet = Put<Transform>("RightSet", t, 3, 0); Make("Tip", p.rightSet);
            var rc = Put<BoxCollider2D>("RightCollider", t, 3, 0);
            p.rightCollider = rc.transform; rc.gameObject.SetActive(false);
            l.targets = new Collider2D[] { p.leftSet.GetComponent<BoxCollider2D>() }; l.onHover.AddListener(p.OnLeftHandleHover);
            r.targets = new Collider2D[] { rc }; r.onHover.AddListener(_ => p.OnRightCollider());
            p.flag = Put<Transform>("Flag", t); p.flag.gameObject.SetActive(false);
            // Five buttons, Flag1 to Flag5, at x = i, y = 2 under the hidden Flag object; each
            // click passes its own button to OnFlagClick.
            p.flags = Enumerable.Range(1, 5).Select(i =>
            {
                var f = Put<Button>("Flag" + i, p.flag, i, 2);
                f.gameObject.AddComponent<Image>();
                f.onClick.AddListener(() => p.OnFlagClick(f.gameObject));
                return f.transform;
            }).ToList();
            // flagIconBar, toggleGroup, bottomUI and closeBtn are first read after Wire(p), so the
            // colour toggle and close button are only set up after this call.
            Wire(p);
            p.bottomUI.gameObject.SetActive(false);
            var c = Put<Toggle>("Color1", p.flagIconBar);
            c.group = p.toggleGroup;
            c.onValueChanged.AddListener(_ => p.OnFlagSelect(c.gameObject));
            p.flagSprites = new[] { Spr() };
            p.closeBtn.gameObject.AddComponent<DisplaySpriteFrames>();
            p.closeBtn.onTouchClick.AddListener(p.Close);
        });
        Prefab("SaladPopup", g =>
        {
            var p = Wire(g.AddComponent<SaladPopup>());
            p.bowl.gameObject.AddComponent<Bone2D.Armature>();
            p.doneButton.AddComponent<Button>().onClick.AddListener(p.OnClickDone);
            // Two ingredient buttons at x = -1 and 1, each matched by a Piece under the bowl at
            // the same index.
            p.ingredients = new[] { -1f, 1f }.Select(x =>
            {
                var b = Put<Button>("Ingredient", g.transform, x);
                b.onClick.AddListener(() => p.OnIngredientClick(b.gameObject));
                return b.gameObject;
            }).ToArray();
            p.bowlIngredients = p.ingredients.Select(_ => Make("Piece", p.bowl)).ToArray();
        });
        // View runs when the Level1 scene comes up, and that scene is reached through
        // Loading.Create, as from the map.
        OnScene("Level1", () => View(first));
        Loading.Create("Level1");
        Player.Run(3);
    }

    /// <summary>
    /// The canvas is kept inactive while it is wired and is only switched on near the end, so its
    /// components do not wake up before their references are set.
    /// </summary>
    void View(int first)
    {
        LevelParts();
        var cv = Make("Canvas");
        cv.SetActive(false);
        ui = Wire(cv.AddComponent<GameUIController>());
        var bar2 = Put<Image>("ClothBar", cv.transform).rectTransform;
        ui.secondBars = new[] { bar2 };
        text = Bottom(cv.transform);
        tools = Tools(ui.firstBar, first, 0);
        var clip = tools[0].gameObject;
        Make<Bone2D.Armature>("Clip", clip.transform);
        clip.GetComponent<UGUIDrag>().triggerPos = Put<Transform>("TriggerPos", clip.transform);
        var ctt = clip.GetComponent<CollisionTriggerTool>();

        gvc = Make<GameViewController>("GameView");
        var v = gvc.transform;
        gvc.useToolInOrder = true;
        gvc.tools = tools;
        gvc.gaming = Put<Transform>("Gaming", v);
        gvc.gaming.gameObject.SetActive(false);
        gvc.startStory = Story<LevelStartStory>(v, 16);
        gvc.finishStory = Story<LevelFinishStory>(v, 20);
        gvc.finishStory.enabled = false;
        // The click handlers fix the tool order as clip/trash, cloth, basket, flags and salad,
        // matching the order the helpers below play them.
        tools[0].onClick.AddListener(gvc.ShowTrash);
        tools[1].onClick.AddListener(gvc.OnClothToolClick);
        tools[2].onClick.AddListener(gvc.OnBasketToolClick);
        tools[3].onClick.AddListener(gvc.OnFlagIconClick);
        tools[4].onClick.AddListener(gvc.OnSaladToolClick);

        var trash = gvc.trash = Put<Transform>("Trash", v, -8, -3);
        trash.gameObject.SetActive(false);
        Put<BoxCollider2D>("TrashLid", trash, 0, 1).gameObject.AddComponent<SpriteTouch>();
        Put<Transform>("TrashTarget", trash); Put<Transform>("TrashSet", trash);
        // Two Garbage objects at x = -4 and -2, y = -3, each with a CircleCollider2D child; those
        // colliders are the clip's targets that Trash drags to one after another.
        ctt.targets = new[] { -4f, -2f }.Select(x => (Collider2D)Put<CircleCollider2D>("Collider", Put<DisplaySpriteFrames>("Garbage", v, x, -3).transform)).ToArray();
        ctt.onHover.AddListener(gvc.OnClipToolHover);

        gvc.clothDisplay = Put<DisplaySpriteFrames>("Cloth", v);
        var cloth = Put<Toggle>("Cloth2", bar2);
        cloth.onValueChanged.AddListener(_ => gvc.OnSelectCloth(cloth.gameObject));
        var ok = Put<Button>("Confirm", bar2);
        ok.onClick.AddListener(gvc.OnConfirmCloth);
        // Confirm also shows the first bar again, which Cloth checks after the bugs.
        ok.onClick.AddListener(ui.ShowFirstBar);
        // Two bugs at x = -3 and 3, y = 3, each starting inactive, with a tap sent to OnBugClick;
        // Cloth expects both scaled to zero once done.
        gvc.bugs = new[] { -3f, 3f }.Select(x =>
        {
            var b = Put<CircleCollider2D>("Bug", v, x, 3).gameObject;
            b.AddComponent<SpriteTouch>().onClick.AddListener(() => gvc.OnBugClick(b));
            b.SetActive(false);
            return b.transform;
        }).ToArray();

        var g3 = gvc.tool3Group = Put<Transform>("Tool3", v);
        g3.gameObject.SetActive(false);
        gvc.flowers = Enumerable.Range(1, 5).Select(i =>
        {
            // x = 2i - 6 places flowers 1 to 5 at -4, -2, 0, 2 and 4 with y = 6. The shadows below
            // copy each flower's x at y = 8.
            var f = Put<SpriteRenderer>("Flower_" + i, g3, 2 * i - 6, 6).gameObject;
            Make<SpriteRenderer>("Leaf", f.transform);
            f.AddComponent<CircleCollider2D>();
            f.AddComponent<SpriteTouch>().onClick.AddListener(() => gvc.OnFlowerClick(f));
            return f.transform;
        }).ToList();
        gvc.flowerShadows = gvc.flowers.Select(f => Put<DisplaySpriteFrames>("Shadow", g3, f.localPosition.x, 8).transform).ToArray();
        gvc.basket = Put<Transform>("Basket", g3, 0, 4);
        gvc.basketSet = Put<Transform>("BasketSet", gvc.gaming, 5, 0);

        gvc.rope = Put<Transform>("Rope", v, 0, 9);
        gvc.rope.gameObject.SetActive(false);
        // Five rope flags at x = 0 to 4, all inactive; Flags expects every one active with a
        // sprite once the tool is done.
        gvc.flags = Enumerable.Range(0, 5).Select(i =>
        {
            var f = Put<SpriteRenderer>("Flag", gvc.rope, i, 0);
            f.gameObject.SetActive(false);
            return f.transform;
        }).ToArray();
        gvc.saladPos = Put<Transform>("SaladPos", v, 0, -5);
        cv.SetActive(true);
        // The page manager is made last, after the view and canvas are complete.
        Make<LevelPageManager>("LevelPageManager");
    }

    void Next() => Click(text.btnNext);

    // the start story told, the tool bar shown, the tools before `first` finished as SetToolDone marks them
    void Begin(int first)
    {
        // Loading must be gone once Build returns. The start story shows its line while the tool
        // bar is still hidden, and one Next plus Player.Run(2) brings up both the bar and the
        // gaming area.
        Build(first);
        Assert.Null(Loading.current);
        Assert.Equal("16", gvc.startStory.lv1_1.currentAnimation);
        Assert.Equal("Hi", text.bottomText.text);
        Assert.False(ui.firstBar.gameObject.activeSelf);
        Next();
        Player.Run(2);
        Assert.True(ui.firstBar.gameObject.activeSelf);
        Assert.True(gvc.gaming.gameObject.activeSelf);
        Assert.Contains("ModuleManager.EnterModule xxx True", Log);
        // Completing the first `first` tools by message leaves tools[first] as the one to play.
        foreach (var t in tools.Take(first)) t.gameObject.SendMessage("OnComplete");
    }

    void Trash()
    {
        // While trash is unfinished, clicking the cloth tool must not open its bar, because tools
        // are used in order.
        Click(tools[1]);
        Assert.False(ui.secondBars[0].gameObject.activeSelf);
        Click(tools[0]);
        Player.Run(1);
        var lid = gvc.trash.Find("TrashLid");
        Tap(lid.position);
        Player.Run(1);
        foreach (var c in tools[0].GetComponent<CollisionTriggerTool>().targets)
        {
            // Each garbage collider is reached by its own drag, with 3.4 of run time between
            // drags.
            Drag(tools[0], c.transform.position);
            Player.Run(3.4f);
        }
        Tap(lid.position);
        Done(tools, 0);
        Assert.All(tools[0].GetComponent<CollisionTriggerTool>().targets, c =>
        {
            // c is the collider, so its parent is the Garbage object, and that object's parent
            // must be TrashSet.
            Assert.Equal("TrashSet", c.transform.parent.parent.name);
            Assert.False(c.gameObject.activeInHierarchy);
        });
        Assert.False(gvc.trash.gameObject.activeSelf);
    }

    void Cloth()
    {
        Click(tools[1]);
        Player.Run(1);
        // Turning on Cloth2 and confirming leads clothDisplay to index 2, and the confirm leaves
        // the first bar showing.
        ui.secondBars[0].Find("Cloth2").GetComponent<Toggle>().isOn = true;
        Click(ui.secondBars[0].Find("Confirm"));
        Player.Run(2);
        foreach (var b in gvc.bugs) Tap(b.position);
        Done(tools, 1);
        Assert.Equal(2, gvc.clothDisplay.displayIndex);
        Assert.All(gvc.bugs, b => Assert.Equal(Vector3.zero, b.localScale));
        Assert.True(ui.firstBar.gameObject.activeSelf);
    }

    void Basket()
    {
        Click(tools[2]);
        Player.Run(2);
        // Iterates a copy because flowers is a list that the test expects to be empty at the end.
        foreach (var f in gvc.flowers.ToArray())
        {
            Tap(f.position);
            Player.Run(1.2f);
            var p = ui.GetComponentInChildren<FlowerPopup>();
            var o = p.other;
            // Only the first flower's popup has two pieces. Child 0 is Leaf_last and child 1 is
            // Leaf, so the final drag below aims at child 0, which is still Leaf_last.
            if (o.childCount > 1)
            {
                // the piece named "last" is cut only when it is the last one
                Drag(p.scissorsTool, o.GetChild(0).position);
                Player.Run(0.6f);
                Assert.NotNull(o.GetChild(0).GetComponent<CircleCollider2D>());
                Drag(p.scissorsTool, o.GetChild(1).position);
                Player.Run(1.6f);
            }
            Drag(p.scissorsTool, o.GetChild(0).position);
            Player.Run(3.2f);
        }
        Done(tools, 2);
        Assert.Empty(gvc.flowers);
        // Every flower shadow ends at frame 1, and the basket sits at local origin under
        // basketSet.
        Assert.All(gvc.flowerShadows, s => Assert.Equal(1, s.GetComponent<DisplaySpriteFrames>().displayIndex));
        Assert.Equal(gvc.basketSet, gvc.basket.parent);
        Assert.Equal(Vector3.zero, gvc.basket.localPosition);
        Assert.Null(ui.GetComponentInChildren<FlowerPopup>());
    }

    void Flags()
    {
        Click(tools[3]);
        Player.Run(2);
        var p = ui.GetComponentInChildren<FlagPopup>();
        // Left handle to LeftSet first, then right handle to RightCollider; every flag is then
        // clicked and the single colour toggle switched on for it before the popup is closed.
        Drag(p.ropeLeftHandle, p.leftSet.position);
        Player.Run(1);
        Drag(p.ropeRightHandle, p.rightCollider.position);
        Player.Run(1.5f);
        var colour = p.flagIconBar.GetChild(0).GetComponent<Toggle>();
        foreach (var f in p.flags)
        {
            Click(f);
            colour.isOn = true;
        }
        Click(p.closeBtn);
        Done(tools, 3);
        Assert.True(gvc.rope.gameObject.activeSelf);
        Assert.All(gvc.flags, f => Assert.True(f.gameObject.activeSelf && f.GetComponent<SpriteRenderer>().sprite != null));
        Assert.Null(ui.GetComponentInChildren<FlagPopup>());
    }

    void Salad()
    {
        Click(tools[4]);
        Player.Run(1);
        var p = ui.GetComponentInChildren<SaladPopup>();
        // Both ingredients are clicked before Done. The bowl ends as saladPos's first child at
        // local origin with x scale 0.4, compared to 3 decimals.
        foreach (var i in p.ingredients) Click(i.transform);
        Click(p.doneButton.transform);
        Done(tools, 4);
        var bowl = gvc.saladPos.GetChild(0);
        Assert.Equal(Vector3.zero, bowl.localPosition);
        Assert.Equal(0.4f, bowl.localScale.x, 3);
        Assert.Null(ui.GetComponentInChildren<SaladPopup>());
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2), InlineData(3), InlineData(4)]
    public void Picnic_tool_played_by_the_player_does_its_job_shows_its_star_and_enables_the_next(int i)
    {
        Begin(i);
        // Case i starts with i tools finished and plays tools[i]; for i below 4 the tool after it
        // must not yet be touchable.
        if (i < 4) Assert.False(tools[i + 1].touchEnable);
        new System.Action[] { Trash, Cloth, Basket, Flags, Salad }[i]();
    }

    [Fact]
    public void Picnic_fifth_tool_done_then_finish_story_and_level_complete()
    {
        // Set before the level is built. The unlocked map level stays 1 until Next on the finish
        // story and then becomes 2, both in UnlockManager and in sharedData, and the scene goes to
        // MapPage.
        PresentPopupController.AllPresentGot = true;
        Begin(4);
        Salad();
        Player.Run(4);
        Assert.Equal("20", gvc.finishStory.lv1_3.currentAnimation);
        Assert.Equal(1, UnlockManager.instance.GetUnlockMapLevel());
        Next();
        Player.Run(3);
        Assert.Equal(2, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(2, BasePageManager.sharedData["UnlockedMap"]);
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Assert.Equal("MapPage", Scene);
    }

    [Fact]
    public void Flags_popup_closed_before_every_flag_is_coloured_leaves_tool_undone()
    {
        // Closing straight away leaves the rope hidden and tools[3] not complete.
        Begin(3);
        Click(tools[3]);
        Player.Run(2);
        Click(ui.GetComponentInChildren<FlagPopup>().closeBtn);
        Player.Run(3);
        Assert.Null(ui.GetComponentInChildren<FlagPopup>());
        Assert.False(gvc.rope.gameObject.activeSelf);
        Assert.False(tools[3].Complete);
    }
}
