using System;
using System.Linq;
using Bone2D;
using Level5;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using UI5 = Level5.GameUIController;

// Level 5 (first aid) played through its scene: lock bought, start story skipped, the five tools, finish story, level complete.
public class Level5Tests : GameTest
{
    GameViewController gvc;
    UI5 ui;
    BottomText bt;
    Transform[] pieces = new Transform[2];
    Transform[] wounds = new Transform[2];
    Button[,] opts = new Button[3, 2];
    Button[] confirm = new Button[3];

    public override void Dispose()
    {
        PresentPopupController.AllPresentGot = false;
        base.Dispose();
    }

    static Sprite Spr() => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
    static TextAsset Csv(int n) => new TextAsset("timeLine,path,text\n" + string.Concat(Enumerable.Range(1, n).Select(i => "0,Vo/s" + i + ",Line " + i + "\n")));
    static T At<T>(T c, float x, float y, float z = 0) where T : Component { c.transform.localPosition = new Vector3(x, y, z); return c; }
    static GameObject Off(GameObject g) { g.SetActive(false); return g; }
    T Touch<T>(string n, Transform p, Action<GameObject> h) where T : Component
    {
        var c = Make<T>(n, p);
        c.gameObject.AddComponent<BoxCollider2D>();
        c.gameObject.AddComponent<SpriteTouch>().onClick.AddListener(() => h(c.gameObject));
        return c;
    }

    // The Level5 scene with the tool `first` usable; the lock bought through the MiniIapPopup, the start story skipped.
    void Play(int first)
    {
        foreach (var n in new[] { "leveldone", "tooldone_fullscreen", "tool_small" }) Make<ParticleSystem>(n);
        Prefab("StarAnimImage", g => { });
        Prefab("MiniIapPopup", g => g.AddComponent<IapPopUp>());
        Prefab("PresentPopup", g => Wire(g.AddComponent<PresentPopupController>()));
        Prefab("ScenLocked", g =>
        {
            g.AddComponent<RectTransform>();
            var s = g.AddComponent<ScenLockedController>();
            s.mask = Make<Image>("mask", g.transform);
            s.lockBtn = Make<Button>("lock", g.transform).transform;
        });

        gvc = Make<GameViewController>("GameView");
        gvc.useToolInOrder = true;
        var gaming = gvc.gaming = Off(Make("gaming", gvc.transform)).transform;
        var canvas = Off(Make("Canvas"));
        ui = canvas.AddComponent<UI5>();
        ui.handClickTip = Make("hand", canvas.transform);
        ui.firstBar = Make("bar", canvas.transform).AddComponent<RectTransform>();
        ui.secondBars = new RectTransform[3];
        Action<GameObject>[] select = { gvc.OnPatchSelect, gvc.OnOinmentSelect, gvc.OnBandSelect };
        Action[] ok = { gvc.OnPatchConfrim, gvc.OnOinmentConfirm, gvc.OnBandConfirm };
        for (int i = 0; i < 3; i++)
        {
            var bar = ui.secondBars[i] = Make("bar" + i, canvas.transform).AddComponent<RectTransform>();
            for (int j = 0; j < 2; j++)
            {
                var b = opts[i, j] = Make<Button>(new[] { "Patch", "Cream", "Plast" }[i] + (j + 1), bar);
                var h = select[i];
                b.onClick.AddListener(() => h(b.gameObject));
            }
            confirm[i] = Make<Button>("ok", bar);
            confirm[i].onClick.AddListener(new UnityEngine.Events.UnityAction(ok[i]));
            confirm[i].onClick.AddListener(ui.ShowFirstBar);
        }
        gvc.progress = Make<ProgressIndicator>("progress", canvas.transform);
        gvc.progress.mark = Make<Image>("mark", gvc.progress.transform).gameObject;
        Off(Wire(gvc.progress).background.gameObject);
        bt = Make("BottomText", canvas.transform).AddComponent<RectTransform>().gameObject.AddComponent<BottomText>();
        bt.btnNext = Make<Image>("next", bt.transform).gameObject.AddComponent<UITouchScale>();
        Make<Image>("c", Wire(bt).bgImage.transform);

        Action<CollisionTriggerTool>[] hover = { gvc.OnClipToolHover, gvc.OnTowelToolHover, gvc.OnNeedleToolHover, gvc.OnOnimentToolHover, gvc.OnBandToolHover };
        gvc.tools = new UIToolCompleteCheck[5];
        CollisionTriggerTool Tool(string n, int i, Action<CollisionTriggerTool> h)
        {
            var g = At(Make<Image>(n, ui.firstBar), -4 + 2 * i, -4).gameObject;
            g.AddComponent<UGUIDrag>();
            Make<Armature>("arm", g.transform);
            var c = g.AddComponent<CollisionTriggerTool>();
            c.onHover.AddListener(new UnityEngine.Events.UnityAction<CollisionTriggerTool>(h));
            return c;
        }
        var ctt = new CollisionTriggerTool[5];
        for (int i = 0; i < 5; i++)
        {
            ctt[i] = Tool("Tool" + i, i, hover[i]);
            var t = gvc.tools[i] = ctt[i].gameObject.AddComponent<UIToolCompleteCheck>();
            t.touchEnable = i == first;
        }
        gvc.tools[0].onClick.AddListener(gvc.ShowTrash);
        ctt[1].progressKey = "TowelTool";
        ctt[1].progress = gvc.progress;
        var swab = Tool("Swab", 1, gvc.OnSwabToolHover);
        swab.progressKey = "SwabTool";
        swab.progress = gvc.progress;
        gvc.swabTool = Off(swab.gameObject).transform;

        var trash = gvc.trash = At(Make("trash", gaming).transform, 6, 0);
        At(Make<SpriteTouch>("TrashLid", trash), 0, 0.858f, 3).gameObject.AddComponent<BoxCollider2D>();
        At(Make("TrashTarget", trash).transform, 0, 1);
        Off(Make<SpriteRenderer>("Garbage", trash).gameObject);
        Make("TrashSet", trash);
        Off(trash.gameObject);
        gvc.clipItem = Make<SpriteRenderer>("clipItem", gaming).transform;
        for (int k = 0; k < 2; k++)
        {
            pieces[k] = Make("Piece" + k, gaming).transform;
            Make<SpriteRenderer>("sprite", pieces[k]).sprite = Spr();
            Make<BoxCollider2D>("col", pieces[k]);
            At(pieces[k], -3 + 1.5f * k, 3);
        }
        ctt[0].targets = pieces.Select(p => p.GetComponentInChildren<Collider2D>(true)).ToArray();

        gvc.patchSprites = new[] { Spr(), Spr() };
        gvc.plastSprites = new[] { Spr(), Spr() };
        var cols = new Collider2D[5][];
        for (int i = 0; i < 5; i++) cols[i] = new Collider2D[2];
        for (int k = 0; k < 2; k++)
        {
            var w = wounds[k] = Make("Wound" + k, gaming).transform;
            cols[1][k] = Make<BoxCollider2D>("towel", Make<Slot>("dirt", w).transform);
            Make<SpriteRenderer>("wound", w);
            Make("angle", w).transform.eulerAngles = new Vector3(0, 0, 30);
            cols[0][k] = Make<BoxCollider2D>("swab", Make<Slot>("germ", w).transform);
            var patch = At(Touch<BoxCollider2D>("patch", w, gvc.OnPatchTouch), 0, 0, -1).transform;
            Make<SpriteRenderer>("p0", patch);
            Make<SpriteRenderer>("p1", patch);
            Off(At(Touch<SpriteRenderer>("plast", w, gvc.OnBandTouch), 0, 0, -2).gameObject);
            for (int i = 2; i < 5; i++) cols[i][k] = Make<BoxCollider2D>("col" + i, w);
            At(w, -2 + 4 * k, 1);
        }
        for (int i = 1; i < 5; i++) ctt[i].targets = cols[i];
        swab.targets = cols[0];
        gvc.wounds = wounds;
        gvc.oinmentTouch = Off(At(Touch<Transform>("oinmentTouch", gaming, g => gvc.OnOnimentTouch()), 0, -1.5f).gameObject).transform;
        gvc.oinmentSlot = Make<Slot>("slot", gaming);
        gvc.oinmentArmature = Make<Armature>("oinment", gaming);
        gvc.shell = Make<Armature>("shell", gaming);

        gvc.startStory = Make<LevelStartStory>("StartStory", gvc.transform);
        gvc.finishStory = Make<LevelFinishStory>("FinishStory", gvc.transform);
        gvc.finishStory.enabled = false;
        foreach (var s in new LevelStoryBase[] { gvc.startStory, gvc.finishStory })
        {
            s.bottomText = bt;
            s.headIcons = new[] { Spr() };
            s.csv = Csv(s is LevelStartStory ? 7 : 6);
        }
        gvc.startStory.lv5 = Off(Make("lv5", gvc.startStory.transform)).AddComponent<SkeletonAnimation>();
        gvc.finishStory.lv5 = Off(Make("lv5", gvc.finishStory.transform)).AddComponent<SkeletonAnimation>();
        canvas.SetActive(true);
        Make<LevelPageManager>("LevelPageManager");

        Player.Run(1.5f);
        PluginManager.Instance.iapPlugin.paid = true;
        canvas.GetComponentInChildren<IapPopUp>().OnClickBuy();
        Player.Run(1f);
        Assert.True(gvc.startStory.lv5.gameObject.activeSelf);
        gvc.startStory.SkipAll();
        Player.Run(2f);
        Assert.True(ui.firstBar.gameObject.activeSelf && gaming.gameObject.activeSelf);
    }

    static void Click(Vector3 p)
    {
        Input.mousePosition = p;
        Player.MouseDown();
        Player.Frame();
        Player.MouseUp();
        Player.Frame();
    }

    // a drag from the tool to `to`, held there for `frames` frames
    static void Drag(Component tool, Vector3 to, int frames = 1)
    {
        var d = tool.GetComponent<UGUIDrag>();
        Assert.True(d.gameObject.activeInHierarchy);
        var e = new PointerEventData { position = d.transform.position };
        d.OnPointerDown(e);
        d.OnBeginDrag(e);
        for (int i = 0; i < frames; i++)
        {
            e.position = (Vector2)to + new Vector2(0, i % 2 * 0.1f);
            d.OnDrag(e);
            Player.Frame();
        }
        d.OnEndDrag(e);
        d.OnPointerUp(e);
    }

    static void Press(Button b)
    {
        Assert.True(b.gameObject.activeInHierarchy);
        b.onClick.Invoke();
    }

    static bool RunUntil(Func<bool> done, float seconds = 10f)
    {
        for (int f = 0; f < seconds * 60 && !done(); f++) Player.Frame();
        return done();
    }

    // the tool's star flies, then it is marked complete
    void Done(int i)
    {
        bool star = false;
        Assert.True(RunUntil(() => (star |= GameObject.Find("StarAnimImage(Clone)") != null) && gvc.tools[i].Complete));
    }

    void Trash()
    {
        var lid = gvc.trash.Find("TrashLid");
        gvc.tools[0].OnPointerClick(new PointerEventData());
        Player.Run(1f);
        Assert.True(ui.handClickTip.activeSelf);
        Click(lid.position);
        Player.Run(1f);
        foreach (var p in pieces)
        {
            Drag(gvc.tools[0], p.position);
            Player.Run(4f);
        }
        Assert.True(ui.handClickTip.activeSelf);
        Click(lid.position);
    }

    void Towel(Action afterFirst = null)
    {
        foreach (var w in wounds)
        {
            Drag(gvc.tools[1], w.position, 100);
            afterFirst?.Invoke();
            afterFirst = null;
            Player.Run(0.6f);
        }
        Player.Run(1f);
        foreach (var w in wounds)
        {
            Drag(gvc.swabTool, w.position, 100);
            Player.Run(0.6f);
        }
    }

    void Needle()
    {
        foreach (var w in wounds)
        {
            Drag(gvc.tools[2], w.position);
            Player.Run(0.5f);
            Press(opts[0, 1]);
            Press(confirm[0]);
            Player.Run(3.5f);
        }
        foreach (var w in wounds)
        {
            Click(w.Find("patch").position);
            Player.Run(1.2f);
        }
    }

    void Ointment()
    {
        foreach (var w in wounds)
        {
            Drag(gvc.tools[3], w.position);
            Player.Run(1.5f);
            Press(opts[1, 1]);
            Press(confirm[1]);
            Click(gvc.oinmentTouch.position);
            Player.Run(4f);
        }
    }

    void Band()
    {
        foreach (var w in wounds)
        {
            Drag(gvc.tools[4], w.position);
            Player.Run(0.5f);
            Press(opts[2, 1]);
            Press(confirm[2]);
            Player.Run(1f);
        }
        foreach (var w in wounds)
        {
            Click(w.Find("plast").position);
            Player.Run(1.2f);
        }
    }

    [Fact]
    public void Trash_clip_moves_each_piece_into_the_trash_then_enables_the_towel()
    {
        Play(0);
        Trash();
        Done(0);
        Assert.All(pieces, p => Assert.Null(p.GetComponentInChildren<SpriteRenderer>().sprite));
        Assert.False(gvc.trash.gameObject.activeSelf);
        Assert.True(gvc.tools[1].touchEnable);
    }

    [Fact]
    public void Towel_then_swab_clean_each_wound_with_progress_shown()
    {
        Play(1);
        Towel(() => Assert.True(gvc.progress.background.gameObject.activeSelf && gvc.progress.GetProgress("TowelTool") > 0.1f));
        Done(1);
        Assert.All(wounds, w => Assert.All(w.GetComponentsInChildren<Slot>(), s => Assert.Equal(0f, s.color.a)));
        Assert.False(gvc.swabTool.gameObject.activeSelf);
    }

    [Fact]
    public void Needle_sews_the_chosen_patch_on_each_wound_then_each_patch_is_placed()
    {
        Play(2);
        Needle();
        Done(2);
        Assert.All(wounds, w => Assert.Same(gvc.patchSprites[1], w.Find("patch/p0").GetComponent<SpriteRenderer>().sprite));
        Assert.All(wounds, w => Assert.False(w.Find("patch").gameObject.activeSelf));
    }

    [Fact]
    public void Ointment_chosen_is_rubbed_on_each_wound()
    {
        Play(3);
        Ointment();
        Done(3);
        Assert.Equal(1, gvc.oinmentSlot.displayIndex);
        Assert.All(wounds, w => Assert.Equal(0f, w.Find("wound").GetComponent<SpriteRenderer>().color.a));
    }

    [Fact]
    public void Band_aid_chosen_is_put_on_each_wound_then_each_is_placed()
    {
        Play(4);
        Band();
        Done(4);
        Assert.Same(gvc.plastSprites[1], gvc.tools[4].GetComponent<Image>().sprite);
        Assert.All(wounds, w => Assert.Same(gvc.plastSprites[1], w.Find("plast").GetComponent<SpriteRenderer>().sprite));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Five_tools_done_play_the_finish_story_then_the_present_or_the_map(bool allPresentsGot)
    {
        PresentPopupController.AllPresentGot = allPresentsGot;
        Play(0);
        Trash(); Done(0);
        Towel(); Done(1);
        Needle(); Done(2);
        Ointment(); Done(3);
        Band(); Done(4);
        Assert.True(RunUntil(() => gvc.finishStory.lv5.gameObject.activeSelf, 4f));
        Assert.All(wounds, w => Assert.False(w.gameObject.activeSelf));
        for (int i = 0; i < 6; i++)
        {
            Player.Run(2.5f);
            bt.btnNext.OnPointerClick(new PointerEventData());
        }
        if (allPresentsGot)
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MapPage", 4f));
        else
            Assert.True(RunUntil(() => GameObject.Find("Canvas")?.GetComponentInChildren<PresentPopupController>() != null, 4f));
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
    }
}
