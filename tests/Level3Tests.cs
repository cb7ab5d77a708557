using System.Linq;
using Bone2D;
using Level3;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Level 3 (the potion): past the scene lock, the start story skipped, each tool by the player's own actions.
public class Level3Tests : GameTest
{
    GameViewController v;
    GameUIController ui;
    BottomText bt;
    GameObject canvas;
    Button confirm;
    Transform[] plants, slots;
    Transform mortar, cauldron, pot;

    static Collider2D Col(Transform t) => t.Find("Col").GetComponent<Collider2D>();

    // a scene sprite with a target collider and a "SetPos" child
    Transform Target<T>(string name, float x, float y) where T : Component
    {
        var t = Make<T>(name, v.transform).transform;
        Make<BoxCollider2D>("Col", t);
        Make("SetPos", t);
        t.position = new Vector3(x, y);
        return t;
    }

    static void HerbPrefab(GameObject g)
    {
        var p = g.AddComponent<HerbPopup>();
        p.handTip = Make<Image>("Hand", g.transform).transform;
        p.target = Make<Armature>("Herbs", g.transform).transform;
        Wire(p).knifeTool.gameObject.AddComponent<Image>();
        p.knifeButton.onClick.AddListener(p.OnKnifeClick);
        var board = Make<BoxCollider2D>("Board", g.transform);
        board.transform.position = new Vector3(0, -1);
        p.cutSlots = new Slot[3]; p.pos = new Transform[3]; p.bowlHerbs = new Transform[3]; p.herbStyle = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            p.cutSlots[i] = Make<Slot>("Cut" + i, g.transform);
            for (int j = 0; j < 3; j++) Make("Piece" + j, p.cutSlots[i].transform);
            p.pos[i] = Make("Pos" + i, g.transform).transform;
            p.bowlHerbs[i] = Make("InBowl" + i, p.bowl).transform;
            p.bowlHerbs[i].gameObject.SetActive(false);
            p.herbStyle[i] = Make<Image>("Style" + i, g.transform);
            var h = Make<Image>("herbTool" + (i + 1), g.transform);
            var c = Dragged(h);
            c.targets = new Collider2D[] { board };
            c.onHover.AddListener(p.OnHerbHover);
            h.transform.position = new Vector3(i - 3, 3);
        }
    }

    // the Level3 scene, tools used in order from `first`, those before it done; the lock passed by purchase or video
    void Build(int first, bool video = false)
    {
        Make<Camera>("Main Camera");
        LevelParts();
        LockPrefabs();
        Prefab("HerbPopup", HerbPrefab);
        Prefab("PresentPopup", g =>
        {
            var p = Wire(g.AddComponent<PresentPopupController>());
            Make<Image>("Gift", p.content);
            p.datas = new[] { new PresentPopupController.Data { id = "g1", img = "g1" }, new PresentPopupController.Data { id = "g2", img = "g2" } };
        });

        canvas = Make("Canvas");
        canvas.SetActive(false);
        ui = Wire(canvas.AddComponent<GameUIController>());
        ui.secondBars = new[] { Make<RectTransform>("WaterBar", canvas.transform) };
        bt = Bottom(canvas.transform);

        var view = Make("GameView");
        view.SetActive(false);
        v = view.AddComponent<GameViewController>();
        v.progress = Make<ProgressIndicator>("Progress", canvas.transform);
        v.progress.mark = Make<RectTransform>("Mark", v.progress.transform).gameObject;
        Wire(v.progress);
        Wire(v);
        var csv = new TextAsset("i,path,text\n0,Vo/a,A\n0,Vo/b,B\n0,Vo/c,C");
        foreach (LevelStoryBase s in new LevelStoryBase[] { v.startStory, v.finishStory })
        {
            s.bottomText = bt;
            s.csv = csv;
            s.headIcons = new Sprite[1];
        }
        v.startStory.lv3_1 = v.lv3_1;
        v.startStory.lv3_1Sk = v.lv3_1Sk;
        Wire(v.finishStory).enabled = false;
        v.bowlFall.gameObject.SetActive(first == 2); // out once the herbs are in, gone once pounded
        foreach (Component c in new Component[] { v.fire, v.magic, v.clicker, v.legDrag, v.spoonTool, v.mixParticle, v.woodMask })
            c.gameObject.SetActive(false);

        v.useToolInOrder = true;
        v.tools = Tools(ui.firstBar, first, 0, 2, 4);
        var can = v.tools[0].GetComponent<CollisionTriggerTool>();
        can.onClick.AddListener(v.OnSprinkToolClick);
        can.onHover.AddListener(v.OnSprinkToolHover);
        can.progressKey = "SprinkTool";
        plants = new[] { Target<SpriteRenderer>("Plant1", -4, 0), Target<SpriteRenderer>("Plant2", -2, 0) };
        can.targets = plants.Select(Col).ToArray();
        v.tools[1].onClick.AddListener(v.OnHerbClick);
        var pestle = v.tools[2].GetComponent<CollisionTriggerTool>();
        pestle.onHover.AddListener(v.OnStickToolHover);
        pestle.progressKey = "StickTool";
        mortar = Target<Slot>("Mortar", 0, 2);
        mortar.GetComponent<Slot>().color = Color.clear;
        pestle.targets = new[] { Col(mortar) };
        v.tools[3].onClick.AddListener(v.ShowWoodTool);
        v.woodTools = new Transform[4];
        v.woodTargetPos = new Transform[4];
        slots = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            slots[i] = Target<SpriteRenderer>("Wood" + i, 2 * i - 4, -3);
            Make("Glow", Col(slots[i]).transform);
            var w = Make<Image>("WoodTool" + i, v.transform);
            var c = Dragged(w);
            c.onHover.AddListener(v.OnWoodHover);
            c.targets = new[] { Col(slots[i]) };
            w.transform.position = new Vector3(6, -3);
            w.transform.localScale = Vector3.zero;
            w.gameObject.SetActive(false);
            v.woodTools[i] = w.transform;
            v.woodTargetPos[i] = Make("Pile" + i, v.transform).transform;
        }
        var water = v.tools[4].GetComponent<CollisionTriggerTool>();
        water.onHover.AddListener(v.OnWaterToolHover);
        cauldron = Target<Transform>("Cauldron", 3, 0);
        water.targets = new[] { Col(cauldron) };
        confirm = Make<Button>("Confirm", ui.secondBars[0]);
        confirm.onClick.AddListener(v.OnWaterConfirm);
        confirm.onClick.AddListener(ui.ShowFirstBar);
        var spoon = Dragged(v.spoonTool);
        Make<Armature>("SpoonWater", v.spoonTool);
        pot = Target<Transform>("Pot", 3, 3);
        spoon.targets = new[] { Col(pot) };
        spoon.onHover.AddListener(v.OnSpoonToolHover);
        v.legDrag.gameObject.AddComponent<BoxCollider2D>();
        Wire(v.legDrag).transform.position = new Vector3(6, 5);
        v.legDrag.targetPosY = 3;

        canvas.SetActive(true);
        view.SetActive(true);
        Make<LevelPageManager>("LevelPage");
        Player.Run(1.5f);
        Unlock(video);
        Player.Run(1f);
        v.startStory.SkipAll();
        Player.Run(1.5f);
        foreach (var t in v.tools.Take(first)) t.gameObject.SendMessage("OnComplete");
    }

    void Sprink()
    {
        Click(v.tools[0]);
        Player.Run(1f);
        foreach (var p in plants)
        {
            Drag(v.tools[0], p.position, 100);
            Player.Run(0.6f);
        }
        Done(v.tools, 0);
        Assert.All(plants, p => Assert.True(p.GetComponent<SpriteRenderer>().color.a <= 0.1f));
        Assert.Equal(0.5f, v.progress.progress.fillAmount, 1);
    }

    void Herbs()
    {
        Click(v.tools[1]);
        Player.Run(1f);
        var p = canvas.GetComponentInChildren<HerbPopup>();
        for (int i = 1; i <= 3; i++)
        {
            Drag(p.transform.Find("herbTool" + i), new Vector3(0, -1));
            Player.Run(1.5f);
            p.knifeButton.onClick.Invoke();
            Player.Run(2.5f);
        }
        Done(v.tools, 1);
        Player.Run(3f);
        Assert.Null(canvas.GetComponentInChildren<HerbPopup>());
        Assert.Equal("Herbs", v.herbDonePos.GetChild(0).name);
        Assert.False(v.herbBasket.gameObject.activeSelf);
        Assert.True(v.bowlFall.gameObject.activeSelf);
    }

    void Pestle()
    {
        v.progress.gameObject.SetActive(false); // as the can's bar leaves it once filled
        Drag(v.tools[2], mortar.position, 210);
        Assert.True(v.progress.gameObject.activeSelf);
        Player.Run(2.5f);
        v.clicker.onClick.Invoke();
        Done(v.tools, 2);
        Player.Run(2f);
        Assert.True(v.progress.progress.fillAmount > 0.98f);
        Assert.False(v.progress.gameObject.activeSelf);
        Assert.True(v.bowl1.gameObject.activeSelf && !v.herbDonePos.gameObject.activeSelf);
        Assert.Equal("animation", v.boiler.currentAnimation);
        Assert.False(v.bowlFall.gameObject.activeSelf);
    }

    void Wood()
    {
        Click(v.tools[3]);
        Player.Run(1f);
        for (int i = 0; i < 4; i++)
        {
            Drag(v.woodTools[i], slots[i].position);
            Player.Run(2.1f);
        }
        Done(v.tools, 3);
        Player.Run(1f);
        Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(v.woodTargetPos[i].position, slots[i].position));
        Assert.True(v.fire.gameObject.activeSelf);
        Assert.False(v.woodMask.gameObject.activeSelf);
    }

    void Water()
    {
        Drag(v.tools[4], cauldron.position);
        Player.Run(1f);
        v.OnWaterSelect(Make("Water2", ui.secondBars[0]));
        confirm.onClick.Invoke();
        Done(v.tools, 4);
        Player.Run(1f);
        Assert.Equal(1, v.waterSlot.displayIndex);
        Assert.Equal("3_fall", v.waterArmature.currentAnimation);
        Assert.True(v.mixParticle.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void Each_potion_tool_does_its_job_shows_its_star_and_enables_the_next(int tool)
    {
        Build(tool);
        new System.Action[] { Sprink, Herbs, Pestle, Wood, Water }[tool]();
    }

    [Fact]
    public void Tools_not_yet_enabled_ignore_taps_and_drags()
    {
        Build(0);
        Click(v.tools[1]);
        Drag(v.tools[2], mortar.position, 10);
        Player.Run(1f);
        Assert.Null(canvas.GetComponentInChildren<HerbPopup>());
        Assert.Equal(0f, mortar.GetComponent<Slot>().color.a);
    }

    [Theory]
    [InlineData(false, 6)]
    [InlineData(true, 4)]
    public void Water_last_then_spoon_bottle_and_leg_end_in_finish_story_and_level_complete(bool video, int mapLevel)
    {
        Build(4, video);
        Water();
        Player.Run(3f);
        Drag(v.spoonTool, pot.position);
        Player.Run(9f);
        Assert.Equal("changestandby", v.lv3_1Sk.AnimationState.GetCurrent(0).animationName);
        v.clicker.onClick.Invoke();
        Player.Run(7.5f);
        Input.mousePosition = v.legDrag.transform.position;
        Player.MouseDown();
        for (int i = 0; i < 30; i++)
        {
            Player.Frame();
            Input.mousePosition -= new Vector3(0, 0.1f);
        }
        Player.MouseUp();
        Assert.True(v.legDrag == null && v.magic.gameObject.activeSelf);
        Player.Run(6f);
        Assert.False(v.gaming.gameObject.activeSelf);
        for (int i = 0; i < 3; i++)
        {
            bt.btnNext.onTouchClick.Invoke();
            Player.Run(0.5f);
        }
        Assert.Null(canvas.GetComponentInChildren<PresentPopupController>());
        Player.Run(2f);
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Assert.Equal(mapLevel, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(video, BasePageManager.sharedData.ContainsKey("UnlockedMap"));
        Assert.NotNull(canvas.GetComponentInChildren<PresentPopupController>());
    }
}
