using System;
using System.Linq;
using Bone2D;
using Level5;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using UI5 = Level5.GameUIController;

// Level 5 (first aid) played through its scene: lock bought, start story skipped, each tool, then the finish story and level complete.
public class Level5Tests : GameTest
{
    GameViewController gvc;
    UI5 ui;
    BottomText bt;
    Transform[] pieces = new Transform[2];
    Transform[] wounds = new Transform[2];
    Button[,] opts = new Button[3, 2];
    Button[] confirm = new Button[3];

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

    // The Level5 scene, tools used in order from `first` (the earlier ones finished); the lock bought through the MiniIapPopup, the start story skipped.
    void Play(int first)
    {
        LevelParts();
        LockPrefabs();
        Prefab("PresentPopup", g => Wire(g.AddComponent<PresentPopupController>()));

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
            confirm[i].onClick.AddListener(new UnityAction(ok[i]));
            confirm[i].onClick.AddListener(ui.ShowFirstBar);
        }
        gvc.progress = Make<ProgressIndicator>("progress", canvas.transform);
        gvc.progress.mark = Make<Image>("mark", gvc.progress.transform).gameObject;
        Off(Wire(gvc.progress).background.gameObject);
        bt = Bottom(canvas.transform);

        UnityAction<CollisionTriggerTool>[] hover = { gvc.OnClipToolHover, gvc.OnTowelToolHover, gvc.OnNeedleToolHover, gvc.OnOnimentToolHover, gvc.OnBandToolHover, gvc.OnSwabToolHover };
        gvc.tools = Tools(ui.firstBar, first, 0, 1, 2, 3, 4);
        var swab = Put<Image>("Swab", ui.firstBar, -2, -8);
        var ctt = gvc.tools.Select(t => t.GetComponent<CollisionTriggerTool>()).Append(Dragged(swab)).ToArray();
        for (int i = 0; i < 6; i++)
        {
            Make<Armature>("arm", ctt[i].transform);
            ctt[i].onHover.AddListener(hover[i]);
        }
        gvc.tools[0].onClick.AddListener(gvc.ShowTrash);
        (ctt[1].progressKey, ctt[5].progressKey) = ("TowelTool", "SwabTool");
        ctt[1].progress = ctt[5].progress = gvc.progress;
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
        ctt[5].targets = cols[0];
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
        Unlock();
        Player.Run(1f);
        Assert.True(gvc.startStory.lv5.gameObject.activeSelf);
        gvc.startStory.SkipAll();
        Player.Run(2f);
        Assert.True(ui.firstBar.gameObject.activeSelf && gaming.gameObject.activeSelf);
        for (int i = 0; i < first; i++) gvc.tools[i].gameObject.SendMessage("OnComplete");
    }

    static void Press(Button b)
    {
        Assert.True(b.gameObject.activeInHierarchy);
        b.onClick.Invoke();
    }

    void Trash()
    {
        var lid = gvc.trash.Find("TrashLid");
        Click(gvc.tools[0]);
        Player.Run(1f);
        Assert.True(ui.handClickTip.activeSelf);
        Tap(lid.position);
        Player.Run(1f);
        foreach (var p in pieces)
        {
            Drag(gvc.tools[0], p.position);
            Player.Run(4f);
        }
        Assert.True(ui.handClickTip.activeSelf);
        Tap(lid.position);
        Done(gvc.tools, 0);
        Assert.All(pieces, p => Assert.Null(p.GetComponentInChildren<SpriteRenderer>().sprite));
        Assert.False(gvc.trash.gameObject.activeSelf);
    }

    void Towel()
    {
        foreach (var w in wounds)
        {
            Drag(gvc.tools[1], w.position, 100);
            Assert.True(gvc.progress.background.gameObject.activeSelf && gvc.progress.GetProgress("TowelTool") > 0.1f);
            Player.Run(0.6f);
        }
        Player.Run(1f);
        foreach (var w in wounds)
        {
            Drag(gvc.swabTool, w.position, 100);
            Player.Run(0.6f);
        }
        Done(gvc.tools, 1);
        Assert.All(wounds, w => Assert.All(w.GetComponentsInChildren<Slot>(), s => Assert.Equal(0f, s.color.a)));
        Assert.False(gvc.swabTool.gameObject.activeSelf);
    }

    // each wound treated with the second choice of the tool's bar, then each wound tapped where `tap` is
    void Treat(int tool, string tap = null)
    {
        foreach (var w in wounds)
        {
            Drag(gvc.tools[tool], w.position);
            Player.Run(new[] { 0.5f, 1.5f, 0.5f }[tool - 2]);
            Press(opts[tool - 2, 1]);
            Press(confirm[tool - 2]);
            if (tool == 3) Tap(gvc.oinmentTouch.position);
            Player.Run(new[] { 3.5f, 4f, 1f }[tool - 2]);
        }
        if (tap != null)
            foreach (var w in wounds)
            {
                Tap(w.Find(tap).position);
                Player.Run(1.2f);
            }
        Done(gvc.tools, tool);
    }

    // the tool's job by the player's actions, its star, Complete and the next tool enabled
    void Use(int tool)
    {
        switch (tool)
        {
            case 0: Trash(); break;
            case 1: Towel(); break;
            case 2:
                Treat(2, "patch");
                Assert.All(wounds, w => Assert.Same(gvc.patchSprites[1], w.Find("patch/p0").GetComponent<SpriteRenderer>().sprite));
                Assert.All(wounds, w => Assert.False(w.Find("patch").gameObject.activeSelf));
                break;
            case 3:
                Treat(3);
                Assert.Equal(1, gvc.oinmentSlot.displayIndex);
                Assert.All(wounds, w => Assert.Equal(0f, w.Find("wound").GetComponent<SpriteRenderer>().color.a));
                break;
            default:
                Treat(4, "plast");
                Assert.Same(gvc.plastSprites[1], gvc.tools[4].GetComponent<Image>().sprite);
                Assert.All(wounds, w => Assert.Same(gvc.plastSprites[1], w.Find("plast").GetComponent<SpriteRenderer>().sprite));
                break;
        }
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void Each_tool_does_its_job_then_shows_its_star_and_enables_the_next(int tool)
    {
        Play(tool);
        Use(tool);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Band_aids_last_close_the_shell_then_the_finish_story_then_the_present_or_the_map(bool allPresentsGot)
    {
        PresentPopupController.AllPresentGot = allPresentsGot;
        Play(4);
        Use(4);
        Assert.Equal("2close", gvc.shell.currentAnimation);
        Assert.All(wounds, w => Assert.False(w.gameObject.activeSelf));
        Until(() => gvc.finishStory.lv5.gameObject.activeSelf, 4f);
        for (int i = 0; i < 6; i++)
        {
            Player.Run(2.5f);
            Click(bt.btnNext);
        }
        if (allPresentsGot) Until(() => Scene == "MapPage", 4f);
        else Until(() => GameObject.Find("Canvas")?.GetComponentInChildren<PresentPopupController>() != null, 4f);
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
    }
}
