/*
 * Plays the café level tool by tool. Level builds the café scene in code with canvas and view
 * inactive, sets up the menu, pizza, coffee, tea and ice-cream parts and registers the pizza and
 * menu popups as prefabs. It then switches both on, gets past the scene lock and skips the start
 * story, returning the GameViewController with the earlier tools completed. The static helpers
 * Menu, Pizza, Coffee, Tea and Cream each take that controller, play one tool through drags, taps
 * and direct handler calls, and check what it left. The last test chains Cream into the finish
 * story and the level's end.
 */
using System;
using System.Linq;
using DG.Tweening;
using Level2;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Level 2 (café): each tool played alone by the player's actions, then the last one, the finish story and the level's end.
public class Level2Tests : GameTest
{
    /// <summary>
    /// Moves t to local (x, y) and returns a new BoxCollider2D on it, used as a drag target.
    /// </summary>
    static Collider2D Col(Transform t, float x = 0, float y = 0)
    {
        t.localPosition = new Vector3(x, y);
        return t.gameObject.AddComponent<BoxCollider2D>();
    }

    // the café scene past the scene lock (bought, or one video), start story skipped, tool bar shown;
    // tools before `first` finished as the game marks them, only tools[first] usable
    GameViewController Level(int first, bool video = false)
    {
        // Four sprites shared by the roast pizza food, the tea cup frames and both popups. Tea
        // expects frames[2] on the cup and Menu expects patterns[1] as the menu pattern.
        var frames = new[] { Spr(), Spr(), Spr(), Spr() };
        LevelParts();
        LockPrefabs();
        var canvas = Make("Canvas");
        var view = Make("GameView");
        canvas.SetActive(false);
        view.SetActive(false);
        var ui = Wire(canvas.AddComponent<GameUIController>());
        ui.secondBars = new[] { Make("Bar2", canvas.transform).AddComponent<RectTransform>() };
        Make("Teas_2", ui.secondBars[0]);
        var bt = Bottom(canvas.transform);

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

        // Adds an Image only when missing, then gives the tool exactly one target, an optional
        // progress key and the shared g.progress. The key is set only for the rolling and
        // chocolate tools; Pizza reads "RollingTool" back.
        CollisionTriggerTool Tool(Component c, UnityAction<CollisionTriggerTool> hover, Collider2D target, string key = null)
        {
            if (!c.GetComponent<Image>()) c.gameObject.AddComponent<Image>();
            var t = Dragged(c);
            t.targets = new[] { target };
            t.progressKey = key;
            t.progress = g.progress;
            t.onHover.AddListener(hover);
            return t;
        }
        // Gives a heater its up, heating, mix and off children. Only off is tappable: a
        // SpriteTouch with a BoxCollider2D that calls the given handler.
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
        g.tools = Tools(ui.firstBar, first, 0, 1, 2, 3, 4);
        var menu = g.tools[0].GetComponent<CollisionTriggerTool>();
        menu.targets = new[] { board };
        menu.onHover.AddListener(g.OnMenuHoverTarget);
        g.tools[1].GetComponent<CollisionTriggerTool>().onClick.AddListener(g.OnRollingToolClick);
        g.tools[2].GetComponent<CollisionTriggerTool>().onClick.AddListener(g.OnCoffeeToolClick);
        g.tools[3].onClick.AddListener(g.OnTeaToolClick);
        g.tools[4].GetComponent<CollisionTriggerTool>().onClick.AddListener(g.OnCreamToolClick);

        // pizza
        g.doughParent.localPosition = new Vector3(5, 0);
        g.doughes = new[] { 0, 1, 2 }.Select(i => Make<SpriteRenderer>("dough" + i, g.doughParent)).ToArray();
        // Dough layers 1 and 2, ketchup and cheese start transparent. Pizza checks their alpha
        // rising as tools are used, and falling back to 0 when the popup closes unfinished.
        g.doughes[1].color = g.doughes[2].color = g.ketchup.color = g.cheeses.color = Color.clear;
        var pizza = Col(Put<Transform>("Pizza", g.doughParent));
        Make("Pose", pizza.transform);
        Make<ParticleSystem>("KetchupParticle", g.doughParent);
        Make("Audio", g.doughParent);
        Make<DisplaySpriteFrames>("food", g.roastPizza).frames = frames;
        Tool(g.rollingTool, g.OnRollingToolHover, pizza, "RollingTool");
        Tool(g.ketchupTool, g.OnKetchupToolHover, pizza);
        Tool(g.cheesesTool, g.OnCheesesToolHover, pizza);

        // coffee
        var bowl = Put<Transform>("Bowl", Put<Transform>("Machine", g.tool3Group, 10));
        Make("Set", bowl);
        var bag = Col(Put<Transform>("BagTarget", bowl));
        foreach (var n in new[] { "CoffeeAudio", "MachineAudio", "PotAudio" }) Make(n, g.tool3Group);
        foreach (var l in new[] { g.greenLight, g.redLight }) { Make("0", l); Make("1", l); }
        g.tip.gameObject.AddComponent<DOTweenAnimation>();
        g.pot.SetParent(g.tool3Group);
        g.pot.localPosition = new Vector3(12, 0);
        foreach (var n in new[] { "potColliderPos", "Set", "potLid" }) Make(n, g.pot);
        var potTarget = Col(Put<Transform>("PotTarget", g.pot));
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
        Tool(g.coffeePotTool, g.OnCoffeePotHover, Col(Put<Transform>("CupTarget", g.coffeeCup)));

        // flower tea
        Make("PotAudio", g.tool4Group);
        g.teaHeater.SetParent(g.tool4Group);
        g.teaHeater.localPosition = new Vector3(0, -6);
        Heater(g.teaHeater, g.OnTeaPotButtonClick);
        // The tea heater's off collider starts disabled, unlike the coffee heater's.
        g.teaHeater.Find("off").GetComponent<Collider2D>().enabled = false;
        var teaPot = Put<Transform>("TeaPot", g.tool4Group);
        Make<SpriteRenderer>("waterold", teaPot);
        foreach (var d in new[] { g.teaPotFramesInStage, g.waterPotFramesInStage, g.teaCupFrames }) d.gameObject.AddComponent<SpriteRenderer>();
        g.teaPotFramesInStage.transform.SetParent(teaPot);
        g.waterPotFramesInStage.transform.SetParent(teaPot);
        g.teaCupFrames.transform.SetParent(g.teaCup);
        g.teaCupFrames.frames = frames;
        g.teaCupFrames.GetComponent<SpriteRenderer>().color = Color.clear;
        Make("Set", g.teaCup);
        Make("Particle", g.teaCup);
        Tool(g.teaPotTool, g.OnTeaToolHover, Col(Put<Transform>("TeaTarget", g.teaCup)));
        g.teaCup.localPosition = new Vector3(-3, -3);

        // ice cream
        Make("Cream1", g.tool5Group);
        Make("Cream2", g.tool5Group);
        // Three cream layers in the ice cup; Cream expects their display indices to follow the
        // flavours chosen.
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
        // After the first run, gaming is still hidden until the lock is passed.
        Assert.False(g.gaming.gameObject.activeSelf);
        Unlock(video);
        Player.Run(1.5f);
        Assert.Equal("61", g.startStory.lv2_1.currentAnimation);
        g.startStory.SkipAll();
        Player.Run(1.5f);
        Assert.True(g.gaming.gameObject.activeSelf && ui.firstBar.gameObject.activeSelf);
        // Every tool after tools[first] must have an Image colour other than white.
        Assert.All(g.tools.Skip(first + 1), t => Assert.NotEqual(Color.white, t.GetComponent<Image>().color));
        for (int i = 0; i < first; i++) g.tools[i].gameObject.SendMessage("OnComplete");
        return g;
    }

    static void Menu(GameViewController g)
    {
        // Dropping the menu tool on the board shows diban and MenuText, and the
        // MakeMenuPopupController then opens.
        Drag(g.tools[0], g.menu.position);
        Player.Run(1.2f);
        Assert.True(g.menu.Find("diban").gameObject.activeSelf && g.menu.Find("MenuText").gameObject.activeSelf);
        var p = Find<MakeMenuPopupController>();
        Tap(p.menuPaint.transform.position, p.menuPaint.transform.position);
        p.OnPatternSelect(1);
        p.OnStickerSelect(p.transform.Find("Sticker").gameObject);
        var s = p.menuContainer.Find("Stickers").GetChild(0);
        // The sticker is dragged 0.5 to the right, and that offset must carry over to the copy on
        // the game's menu.
        Tap(s.position, s.position + new Vector3(0.5f, 0));
        var painted = p.menuPaint.canvasMat.mainTexture;
        Assert.True(p.menuPaint.isPainted);
        p.OnClickDone();
        Done(g.tools, 0);
        // The game's painter must hold the same painted texture, with the brush colour at pixel
        // (256, 256).
        Assert.Same(painted, g.menuPainter.canvasMat.mainTexture);
        Assert.Equal(p.menuPaint.brushColor, ((Texture2D)painted).GetPixel(256, 256));
        Assert.Same(p.patterns[1], g.menuPattern.sprite);
        var copy = g.menuContainer.GetChild(0).GetChild(0);
        Assert.Equal(0.5f, copy.localPosition.x, 3);
        // The copied sticker keeps x = 0.5 but has no collider.
        Assert.Null(copy.GetComponent<Collider2D>());
    }

    static void Pizza(GameViewController g, bool finish)
    {
        Click(g.tools[1]);
        Player.Run(2.5f);
        var dough = g.doughParent.position;
        // Rolling takes two drags (100, then 200). After the first, RollingTool progress is above
        // 0 and dough layer 1 is showing; after the second, layer 2 is fully opaque.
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
        var p = Find<PizzaPopup>();
        // With finish false, closing the popup must reset the tool: clickable, not complete, group
        // hidden and alphas back to 1, 0, 0, 0. Clicking again brings the rolling tool back.
        if (!finish)
        {
            p.Close();
            Player.Run(2.5f);
            Assert.True(g.tools[1].clickTool && !g.tools[1].Complete && !g.tool2Group.gameObject.activeSelf);
            Assert.Equal(new[] { 1f, 0, 0, 0 }, new[] { g.doughes[0].color.a, g.doughes[2].color.a, g.ketchup.color.a, g.cheeses.color.a });
            Click(g.tools[1]);
            Player.Run(2.5f);
            Assert.True(g.rollingTool.gameObject.activeSelf);
            return;
        }
        // Toppings 2 and 3 are chosen before done, and the roast pizza's food1 then shows frame 3.
        p.OnToppingClick(2);
        p.OnToppingClick(3);
        p.OnClickDone();
        Done(g.tools, 1);
        Assert.True(g.roastPizza.gameObject.activeSelf);
        Assert.Equal(3, g.roastPizza.Find("food1").GetComponent<DisplaySpriteFrames>().displayIndex);
    }

    static void Coffee(GameViewController g)
    {
        Click(g.tools[2]);
        Player.Run(2.5f);
        Drag(g.coffeeBagTool, g.tool3Group.Find("Machine/Bowl/BagTarget").position);
        Player.Run(3);
        var r = g.handleRotater;
        Assert.True(r.gameObject.activeInHierarchy);
        var e = new PointerEventData();
        // Points move round a unit circle in π/6 (30°) steps for i = 0 to 26, 27 points over 780°.
        // At i = 12, one full turn, MachineCoffee progress must read 0.5.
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
        // The coffee heater is tapped off after bag, grinding, box and lid, and then given 7 of
        // run time before the pour.
        Tap(off, off);
        Player.Run(7);
        Drag(g.coffeePotTool, g.coffeeCup.Find("CupTarget").position);
        Done(g.tools, 2);
        Assert.Equal(1f, g.coffeeCup.Find("coffee").GetComponent<SpriteRenderer>().color.a);
    }

    static void Tea(GameViewController g)
    {
        Click(g.tools[3]);
        Player.Run(2);
        g.OnTeaSelect(GameObject.Find("Teas_2"));
        var off = g.teaHeater.Find("off").position;
        // The first tap on off comes before OnTeaConfirm and leaves off active; after confirming,
        // the same spot is tapped again before the pot is dragged to the cup.
        Tap(off, off);
        Assert.True(g.teaHeater.Find("off").gameObject.activeSelf);
        g.OnTeaConfirm();
        Tap(off, off);
        Player.Run(8);
        Drag(g.teaPotTool, g.teaCup.Find("TeaTarget").position);
        Done(g.tools, 3);
        var cup = g.teaCupFrames.GetComponent<SpriteRenderer>();
        // The cup must end on frames[2] at full opacity.
        Assert.True(cup.sprite == g.teaCupFrames.frames[2] && cup.color.a == 1);
    }

    static void Cream(GameViewController g)
    {
        Click(g.tools[4]);
        Player.Run(3.5f);
        // Flavours 1, 2 and 1 in turn, each followed by a spoon drag, so the three cream layers
        // show indices 1, 2 and 1.
        foreach (var n in new[] { 1, 2, 1 })
        {
            g.OnSelectCream(GameObject.Find("Cream" + n));
            Player.Run(1.5f);
            Drag(g.spoonTool, g.cupCollider.position);
            Player.Run(2);
        }
        Assert.Equal(new[] { 1, 2, 1 }, g.creams.Select(c => c.displayIndex));
        Drag(g.chocolateTool, g.cupCollider.position, 150);
        Done(g.tools, 4);
        // Chocolate ends fully opaque and the ice cup is moved under stage1.
        Assert.True(g.chocolate.color.a >= 1 && g.iceCup.parent == g.stage1);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void Tool_played_does_its_job_shows_its_star_and_enables_the_next(int tool) =>
        new Action<GameViewController>[] { Menu, g => Pizza(g, true), Coffee, Tea, Cream }[tool](Level(tool));

    [Fact]
    public void Pizza_popup_closed_unfinished_resets_pizza_tool() => Pizza(Level(1), false);

    [Fact]
    public void Cafe_after_a_video_last_tool_done_plays_finish_story_then_level_completes()
    {
        PresentPopupController.AllPresentGot = true;
        // The lock is passed by a video this time. After cream, the main armature plays eat1 and
        // the finish story its line; one Next raises the unlocked map level to 3 with one level
        // completed, and a later run reaches MapPage.
        var g = Level(4, true);
        Cream(g);
        Player.Run(5);
        Assert.Equal("eat1", g.mainArmature.currentAnimation);
        Assert.Equal("61", g.finishStory.lv2_3.currentAnimation);
        Player.Run(2.5f);
        Click(g.finishStory.bottomText.btnNext);
        Player.Frame();
        Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(3, BasePageManager.sharedData["UnlockedMap"]);
        Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
        Player.Run(3);
        Assert.Equal("MapPage", Scene);
    }
}
