using System;
using System.Linq;
using DG.Tweening;
using Level2;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Level 2 (café): each tool played by the player's actions, then the finish story and the level's end.
public class Level2Tests : GameTest
{
    public override void Dispose()
    {
        PresentPopupController.AllPresentGot = false;
        BasePageManager.sharedData.Remove("UnlockedMap");
        base.Dispose();
    }

    static Sprite Spr() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

    static Transform Go(string name, Transform parent, float x = 0, float y = 0)
    {
        var t = Make(name, parent).transform;
        t.localPosition = new Vector3(x, y);
        return t;
    }

    static Collider2D Col(Transform t, float x = 0, float y = 0)
    {
        t.localPosition = new Vector3(x, y);
        return t.gameObject.AddComponent<BoxCollider2D>();
    }

    static void Tap(Component c)
    {
        var d = c.GetComponent<UGUIDrag>();
        var e = new PointerEventData();
        d.OnPointerDown(e);
        d.OnPointerUp(e);
    }

    // the event system reaches only shown objects
    static void Drag(Component c, Vector3 to, int moves = 1)
    {
        Assert.True(c.gameObject.activeInHierarchy);
        var d = c.GetComponent<UGUIDrag>();
        var e = new PointerEventData { position = c.transform.position };
        d.OnPointerDown(e);
        d.OnBeginDrag(e);
        e.position = to;
        for (int i = 0; i < moves; i++) d.OnDrag(e);
        d.OnEndDrag(e);
        d.OnPointerUp(e);
    }

    // mouse pressed at one point, held while moved to another, released there
    static void Press(Vector3 at, Vector3 to)
    {
        Input.mousePosition = at;
        Player.MouseDown();
        Player.Frame();
        Input.mousePosition = to;
        Player.Frame();
        Player.MouseUp();
        Player.Frame();
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 1500 && !done(); i++) Player.Frame();
        Assert.True(done());
    }

    static T Popup<T>() => GameObject.Find("Canvas").GetComponentInChildren<T>();

    // the tool's star flies, it is marked complete, and (in order) the next one is enabled
    static void Done(GameViewController g, int i)
    {
        Until(() => GameObject.Find("StarAnimImage(Clone)") != null);
        Until(() => g.tools[i].Complete);
        int c = g.tools.Count(t => t.Complete);
        if (c < 5) Assert.True(g.tools[c].touchEnable);
    }

    // the café scene past the scene lock (bought, or one video), start story skipped, tool bar shown; only tools[first] usable
    GameViewController Level(int first, bool video = false)
    {
        var frames = new[] { Spr(), Spr(), Spr(), Spr() };
        foreach (var n in new[] { "leveldone", "tooldone_fullscreen", "tool_small" }) Make<ParticleSystem>(n);
        var canvas = Make("Canvas");
        var view = Make("GameView");
        canvas.SetActive(false);
        view.SetActive(false);
        var ui = Wire(canvas.AddComponent<GameUIController>());
        ui.secondBars = new[] { Make("Bar2", canvas.transform).AddComponent<RectTransform>() };
        Make("Teas_2", ui.secondBars[0]);
        var bt = Wire(Make<Image>("BottomText", canvas.transform).gameObject.AddComponent<BottomText>());
        Make<Image>("c", bt.bgImage.transform);
        bt.btnNext.gameObject.AddComponent<Image>();

        var g = Wire(view.AddComponent<GameViewController>());
        g.useToolInOrder = true;
        g.menuMaterial = new Material();
        foreach (LevelStoryBase s in new LevelStoryBase[] { g.startStory, g.finishStory })
        {
            s.bottomText = bt;
            s.csv = new TextAsset("timeLine,path,text\n0,Vo/61,Hello\n");
            Wire(s);
        }
        Wire(g.progress).mark.AddComponent<RectTransform>();
        Make("closeeye4", Make("slots", g.mainArmature.transform).transform);

        CollisionTriggerTool Tool(Component c, UnityAction<CollisionTriggerTool> hover, Collider2D target, string key = null)
        {
            if (!c.GetComponent<Image>()) c.gameObject.AddComponent<Image>();
            c.gameObject.AddComponent<UGUIDrag>();
            var t = c.gameObject.AddComponent<CollisionTriggerTool>();
            t.targets = new[] { target };
            t.progressKey = key;
            t.progress = g.progress;
            if (hover != null) t.onHover.AddListener(hover);
            return t;
        }
        void Heater(Transform h, UnityAction click)
        {
            Make("up", h);
            Make<SpriteRenderer>("heating", h);
            Make<ParticleSystem>("mix", h);
            var off = Make<SpriteTouch>("off", h);
            off.gameObject.AddComponent<BoxCollider2D>();
            off.onClick.AddListener(click);
        }

        // menu board
        var board = Col(g.menu, -5);
        Make("diban", g.menu).SetActive(false);
        Make("MenuText", g.menu).SetActive(false);
        g.tools = new UIToolCompleteCheck[5];
        for (int i = 0; i < 5; i++)
        {
            var t = Tool(Go("Tool" + i, ui.firstBar, i, -8), i == 0 ? g.OnMenuHoverTarget : (UnityAction<CollisionTriggerTool>)null, i == 0 ? board : null);
            g.tools[i] = t.gameObject.AddComponent<UIToolCompleteCheck>();
            g.tools[i].touchEnable = i == first;
        }
        g.tools[1].GetComponent<CollisionTriggerTool>().onClick.AddListener(g.OnRollingToolClick);
        g.tools[2].GetComponent<CollisionTriggerTool>().onClick.AddListener(g.OnCoffeeToolClick);
        g.tools[3].onClick.AddListener(g.OnTeaToolClick);
        g.tools[4].GetComponent<CollisionTriggerTool>().onClick.AddListener(g.OnCreamToolClick);

        // pizza
        g.doughParent.localPosition = new Vector3(5, 0);
        g.doughes = new[] { 0, 1, 2 }.Select(i => Make<SpriteRenderer>("dough" + i, g.doughParent)).ToArray();
        g.doughes[1].color = g.doughes[2].color = g.ketchup.color = g.cheeses.color = Color.clear;
        var pizza = Col(Go("Pizza", g.doughParent));
        Make("Pose", pizza.transform);
        Make<ParticleSystem>("KetchupParticle", g.doughParent);
        Make("Audio", g.doughParent);
        Make<DisplaySpriteFrames>("food", g.roastPizza).frames = frames;
        Tool(g.rollingTool, g.OnRollingToolHover, pizza, "RollingTool");
        Tool(g.ketchupTool, g.OnKetchupToolHover, pizza);
        Tool(g.cheesesTool, g.OnCheesesToolHover, pizza);

        // coffee
        var bowl = Go("Bowl", Go("Machine", g.tool3Group, 10));
        Make("Set", bowl);
        var bag = Col(Go("BagTarget", bowl));
        foreach (var n in new[] { "CoffeeAudio", "MachineAudio", "PotAudio" }) Make(n, g.tool3Group);
        foreach (var l in new[] { g.greenLight, g.redLight }) { Make("0", l); Make("1", l); }
        g.tip.gameObject.AddComponent<DOTweenAnimation>();
        g.pot.SetParent(g.tool3Group);
        g.pot.localPosition = new Vector3(12, 0);
        foreach (var n in new[] { "potColliderPos", "Set", "potLid" }) Make(n, g.pot);
        var potTarget = Col(Go("PotTarget", g.pot));
        g.heater.localPosition = new Vector3(0, 6);
        Heater(g.heater, g.OnPotButtonClick);
        g.coffeeCup.localPosition = new Vector3(3, -3);
        Make("Particle", g.coffeeCup);
        Make("Set", g.coffeeCup);
        Make<SpriteRenderer>("coffee", g.coffeeCup).color = Color.clear;
        Make<Image>("c", g.coffeeBoxTool);
        Make<Image>("coffee", g.coffeePotTool);
        Tool(g.coffeeBagTool, g.OnCoffeeBagHover, bag);
        Tool(g.coffeeBoxTool, g.OnCoffeeBoxHover, potTarget);
        Tool(g.potLidTool, g.OnPotLidHover, potTarget);
        Tool(g.coffeePotTool, g.OnCoffeePotHover, Col(Go("CupTarget", g.coffeeCup)));

        // flower tea
        Make("PotAudio", g.tool4Group);
        g.teaHeater.SetParent(g.tool4Group);
        g.teaHeater.localPosition = new Vector3(0, -6);
        Heater(g.teaHeater, g.OnTeaPotButtonClick);
        g.teaHeater.Find("off").GetComponent<Collider2D>().enabled = false;
        var teaPot = Go("TeaPot", g.tool4Group);
        Make<SpriteRenderer>("waterold", teaPot);
        foreach (var d in new[] { g.teaPotFramesInStage, g.waterPotFramesInStage, g.teaCupFrames }) d.gameObject.AddComponent<SpriteRenderer>();
        g.teaPotFramesInStage.transform.SetParent(teaPot);
        g.waterPotFramesInStage.transform.SetParent(teaPot);
        g.teaCupFrames.transform.SetParent(g.teaCup);
        g.teaCupFrames.frames = frames;
        g.teaCupFrames.GetComponent<SpriteRenderer>().color = Color.clear;
        Make("Set", g.teaCup);
        Make("Particle", g.teaCup);
        Tool(g.teaPotTool, g.OnTeaToolHover, Col(Go("TeaTarget", g.teaCup)));
        g.teaCup.localPosition = new Vector3(-3, -3);

        // ice cream
        Make("Cream1", g.tool5Group);
        Make("Cream2", g.tool5Group);
        g.creams = new[] { 0, 1, 2 }.Select(i => Make<SpriteRenderer>("cream" + i, g.iceCup).gameObject.AddComponent<DisplaySpriteFrames>()).ToArray();
        var cup = Col(g.cupCollider, -8, -3);
        g.spoonTool.anchoredPosition3D = new Vector3(600, -218, 0);
        g.chocolate.color = Color.clear;
        Tool(g.spoonTool, g.OnSpoonToolHover, cup);
        Tool(g.chocolateTool, g.OnChocolateToolHover, cup, "ChocolateTool");

        // what the code shows later is hidden in the scene
        foreach (Component c in new Component[] { g.stage2, g.gaming, g.roastPizza, g.tool2Group, g.tool3Group, g.tool4Group, g.tool5Group,
            g.rollingTool, g.ketchupTool, g.cheesesTool, g.coffeeBagTool, g.handleRotater, g.pot, g.coffeeBoxTool, g.potLidTool, g.heater,
            g.coffeeCup, g.coffeePotTool, g.teaCup, g.teaPotTool, g.iceCup, g.spoonTool, g.chocolateTool, g.cupCollider })
            c.gameObject.SetActive(false);

        Prefab("ScenLocked", go =>
        {
            go.AddComponent<Image>();
            Wire(go.AddComponent<ScenLockedController>()).lockBtn.gameObject.AddComponent<Button>();
        });
        Prefab("MiniIapPopup", go => go.AddComponent<IapPopUp>());
        Prefab("StarAnimImage", go => { });
        Prefab("PizzaPopup", go => Wire(go.AddComponent<PizzaPopup>()).food.frames = frames);
        Prefab("MakeMenuPopup", go =>
        {
            var m = Wire(go.AddComponent<MakeMenuPopupController>());
            m.patterns = frames;
            m.menuPaint.gameObject.AddComponent<BoxCollider2D>();
            m.menuContainer.localPosition = new Vector3(0, -2);
            Make("Stickers", m.menuContainer);
            var s = Make<SpriteRenderer>("Sticker", go.transform).gameObject;
            s.AddComponent<BoxCollider2D>();
            s.AddComponent<SpriteDrag>();
            s.SetActive(false);
        });

        canvas.SetActive(true);
        view.SetActive(true);
        Make<Level2.LevelPageManager>("LevelPage");
        Player.Run(1.5f);
        Assert.False(g.gaming.gameObject.activeSelf);
        var shop = Popup<IapPopUp>();
        if (video) { PluginManager.Instance.adsPlugin.rewarded = true; shop.OnClickVideo(); }
        else { PluginManager.Instance.iapPlugin.paid = true; shop.OnClickBuy(); }
        Player.Run(1.5f);
        Assert.Equal("61", g.startStory.lv2_1.currentAnimation);
        g.startStory.SkipAll();
        Player.Run(1.5f);
        Assert.True(g.gaming.gameObject.activeSelf && ui.firstBar.gameObject.activeSelf);
        return g;
    }

    static void Menu(GameViewController g)
    {
        Drag(g.tools[0], g.menu.position);
        Player.Run(1.2f);
        Assert.True(g.menu.Find("diban").gameObject.activeSelf && g.menu.Find("MenuText").gameObject.activeSelf);
        var p = Popup<MakeMenuPopupController>();
        Press(p.menuPaint.transform.position, p.menuPaint.transform.position);
        p.OnPatternSelect(1);
        p.OnStickerSelect(p.transform.Find("Sticker").gameObject);
        var s = p.menuContainer.Find("Stickers").GetChild(0);
        Press(s.position, s.position + new Vector3(0.5f, 0));
        var painted = p.menuPaint.canvasMat.mainTexture;
        Assert.True(p.menuPaint.isPainted);
        p.OnClickDone();
        Done(g, 0);
        Assert.Same(painted, g.menuPainter.canvasMat.mainTexture);
        Assert.Same(p.patterns[1], g.menuPattern.sprite);
        var copy = g.menuContainer.GetChild(0).GetChild(0);
        Assert.Equal(0.5f, copy.localPosition.x, 3);
        Assert.Null(copy.GetComponent<Collider2D>());
    }

    static void Pizza(GameViewController g, bool finish)
    {
        Tap(g.tools[1]);
        Player.Run(2.5f);
        var dough = g.doughParent.position;
        Drag(g.rollingTool, dough, 100);
        Player.Run(0.6f);
        Assert.True(g.progress.GetProgress("RollingTool") > 0 && g.doughes[1].color.a > 0);
        Drag(g.rollingTool, dough, 200);
        Assert.Equal(1f, g.doughes[2].color.a, 2);
        Player.Run(2.5f);
        Drag(g.ketchupTool, dough);
        Player.Run(4);
        Assert.Equal(1f, g.ketchup.color.a);
        Drag(g.cheesesTool, dough);
        Player.Run(4);
        var p = Popup<PizzaPopup>();
        if (!finish)
        {
            p.Close();
            Player.Run(2.5f);
            Assert.True(g.tools[1].clickTool && !g.tools[1].Complete && !g.tool2Group.gameObject.activeSelf);
            Assert.Equal(new[] { 1f, 0, 0, 0 }, new[] { g.doughes[0].color.a, g.doughes[2].color.a, g.ketchup.color.a, g.cheeses.color.a });
            Tap(g.tools[1]);
            Player.Run(2.5f);
            Assert.True(g.rollingTool.gameObject.activeSelf);
            return;
        }
        p.OnToppingClick(2);
        p.OnToppingClick(3);
        p.OnClickDone();
        Done(g, 1);
        Assert.True(g.roastPizza.gameObject.activeSelf);
        Assert.Equal(3, g.roastPizza.Find("food1").GetComponent<DisplaySpriteFrames>().displayIndex);
    }

    static void Coffee(GameViewController g)
    {
        Tap(g.tools[2]);
        Player.Run(2.5f);
        Drag(g.coffeeBagTool, g.tool3Group.Find("Machine/Bowl/BagTarget").position);
        Player.Run(3);
        var r = g.handleRotater;
        Assert.True(r.gameObject.activeInHierarchy);
        var e = new PointerEventData();
        for (int i = 0; i <= 26; i++)
        {
            e.position = r.transform.position + new Vector3((float)Math.Cos(i * Math.PI / 6), (float)Math.Sin(i * Math.PI / 6));
            if (i == 0) r.OnBeginDrag(e); else r.OnDrag(e);
            if (i == 12) Assert.Equal(0.5f, g.progress.GetProgress("MachineCoffee"), 2);
        }
        r.OnEndDrag(e);
        Player.Run(3.5f);
        Drag(g.coffeeBoxTool, g.pot.Find("PotTarget").position);
        Player.Run(3);
        Drag(g.potLidTool, g.pot.Find("PotTarget").position);
        Player.Run(3);
        var off = g.heater.Find("off").position;
        Press(off, off);
        Player.Run(7);
        Drag(g.coffeePotTool, g.coffeeCup.Find("CupTarget").position);
        Done(g, 2);
        Assert.Equal(1f, g.coffeeCup.Find("coffee").GetComponent<SpriteRenderer>().color.a);
    }

    static void Tea(GameViewController g)
    {
        g.tools[3].OnPointerClick(new PointerEventData());
        Player.Run(2);
        g.OnTeaSelect(GameObject.Find("Teas_2"));
        var off = g.teaHeater.Find("off").position;
        Press(off, off);
        Assert.True(g.teaHeater.Find("off").gameObject.activeSelf);
        g.OnTeaConfirm();
        Press(off, off);
        Player.Run(8);
        Drag(g.teaPotTool, g.teaCup.Find("TeaTarget").position);
        Done(g, 3);
        var cup = g.teaCupFrames.GetComponent<SpriteRenderer>();
        Assert.True(cup.sprite == g.teaCupFrames.frames[2] && cup.color.a == 1);
    }

    static void Cream(GameViewController g)
    {
        Tap(g.tools[4]);
        Player.Run(3.5f);
        foreach (var n in new[] { 1, 2, 1 })
        {
            g.OnSelectCream(GameObject.Find("Cream" + n));
            Player.Run(1.5f);
            Drag(g.spoonTool, g.cupCollider.position);
            Player.Run(2);
        }
        Assert.Equal(new[] { 1, 2, 1 }, g.creams.Select(c => c.displayIndex));
        Drag(g.chocolateTool, g.cupCollider.position, 150);
        Done(g, 4);
        Assert.True(g.chocolate.color.a >= 1 && g.iceCup.parent == g.stage1);
    }

    [Fact]
    public void Menu_dragged_painted_and_done_shows_menu_in_cafe() => Menu(Level(0));

    [Fact]
    public void Pizza_rolled_sauced_and_topped_is_roasted_with_toppings() => Pizza(Level(1), true);

    [Fact]
    public void Pizza_popup_closed_unfinished_resets_pizza_tool() => Pizza(Level(1), false);

    [Fact]
    public void Coffee_bag_handle_box_lid_heater_then_pot_fills_cup() => Coffee(Level(2));

    [Fact]
    public void Tea_chosen_confirmed_heated_then_poured() => Tea(Level(3));

    [Fact]
    public void IceCream_three_spoons_and_chocolate_spread() => Cream(Level(4));

    [Fact]
    public void Fifth_tool_done_plays_finish_story_then_level_completes()
    {
        PresentPopupController.AllPresentGot = true;
        var g = Level(0, true);
        Menu(g);
        Pizza(g, true);
        Coffee(g);
        Tea(g);
        Cream(g);
        Player.Run(5);
        Assert.Equal("eat1", g.mainArmature.currentAnimation);
        Assert.Equal("61", g.finishStory.lv2_3.currentAnimation);
        Player.Run(2.5f);
        g.finishStory.bottomText.btnNext.OnPointerClick(new PointerEventData());
        Player.Frame();
        Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(3, BasePageManager.sharedData["UnlockedMap"]);
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Player.Run(3);
        Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
    }
}
