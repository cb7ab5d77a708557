using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// What a Unity scene or prefab would hold, built by hand for the tests, and a clean player per test.
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter m_out;

    /// <summary>
    /// Runs once when the test assembly loads, before any test or game code can read the variable,
    /// so every test's persistent data goes under one temp folder.
    /// </summary>
    [ModuleInitializer]
    internal static void Settings()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests"));
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so this constructor and Dispose bracket every
    /// test. The player is reset before anything is built, and console output is captured so tests
    /// can read it through Log.
    /// </summary>
    protected GameTest()
    {
        Player.Reset();
        m_out = Console.Out;
        Console.SetOut(log);
    }

    // the game's static state that outlives a scene is put back too
    public virtual void Dispose()
    {
        // Parallel runs are off, so tests run one after another over the same statics. A value
        // left changed here would carry into the next test, and finish tests set AllPresentGot
        // true.
        Player.Reset();
        Console.SetOut(m_out);
        PresentPopupController.AllPresentGot = false;
        BasePageManager.sharedData.Clear();
        UnlockManager.currentLv = 1;
    }

    protected string Log => log.ToString();
    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static T Find<T>() => GameObject.Find("Canvas").GetComponentInChildren<T>();
    /// <summary>
    /// A new texture and sprite on every call, so tests can tell sprites apart by reference.
    /// </summary>
    protected static Sprite Spr() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    protected static AudioClip Clip(string path, float len = 1)
    {
        // Mono at 44100 Hz, with len seconds of samples truncated to a whole count: len 1.5 gives
        // 66150 samples.
        var c = AudioClip.Create(path, (int)(44100 * len), 1, 44100, false);
        Resources.Add(path, c);
        return c;
    }

    // A scene object, optionally under a parent.
    protected static GameObject Make(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    protected static T Make<T>(string name, Transform parent = null) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    // A scene object holding a T, placed on its parent.
    protected static T Put<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component
    {
        var c = Make<T>(name, parent);
        // Set after parenting, so x and y are relative to the parent.
        c.transform.localPosition = new Vector3(x, y, 0);
        return c;
    }

    // A UI object made a dragged tool that reports over its targets.
    protected static CollisionTriggerTool Dragged(Component c)
    {
        c.gameObject.AddComponent<UGUIDrag>();
        return c.gameObject.AddComponent<CollisionTriggerTool>();
    }

    // What a scene wires into a component: every unset public GameObject or component field gets a child
    // object of that name holding it (arrays and lists are left to the test).
    protected static T Wire<T>(T c) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            // The value is compared as a UnityEngine.Object, so a field set before Wire keeps its
            // value; Story sets bottomText first for this reason. Fields of non-Object types come
            // out null here and pass through every branch below. Abstract types are skipped
            // because AddComponent cannot build them.
            if (f.GetValue(c) as UnityEngine.Object != null || t.IsAbstract) continue;
            // Transform is matched before Component because every GameObject already has one, so
            // the new object's own Transform is used instead of adding another.
            if (t == typeof(GameObject)) f.SetValue(c, Make(f.Name, c.transform));
            else if (t == typeof(Transform)) f.SetValue(c, Make(f.Name, c.transform).transform);
            else if (typeof(Component).IsAssignableFrom(t)) f.SetValue(c, Make(f.Name, c.transform).AddComponent(t));
        }
        return c;
    }

    // A prefab: built inactive (no messages run), then registered under its Resources path.
    protected static GameObject Prefab(string path, Action<GameObject> build)
    {
        var go = new GameObject(path);
        // Deactivated before the builder runs, so components it adds do not react while they are
        // only half wired.
        go.SetActive(false);
        build(go);
        Resources.Add(path, go);
        return go;
    }

    // Builds a scene's objects each time it is loaded.
    protected static void OnScene(string name, Action build)
    {
        // The handler is never removed, so it runs again on every later load of that scene during
        // the test.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == name) build(); };
    }

    // What a level scene holds besides its view: the page's particles and the tool star.
    protected static void LevelParts()
    {
        foreach (var n in new[] { "leveldone", "tooldone_fullscreen", "tool_small" }) Make<ParticleSystem>(n);
        Prefab("StarAnimImage", g => g.AddComponent<Image>());
    }

    // The scene lock and the shop it opens.
    protected static void LockPrefabs()
    {
        Prefab("ScenLocked", g => { g.AddComponent<RectTransform>(); Wire(g.AddComponent<ScenLockedController>()).lockBtn.gameObject.AddComponent<Button>(); });
        Prefab("MiniIapPopup", g => Wire(g.AddComponent<IapPopUp>()));
    }

    // A page canvas's BottomText.
    protected static BottomText Bottom(Transform canvas)
    {
        var b = Wire(Make<RectTransform>("BottomText", canvas).gameObject.AddComponent<BottomText>());
        b.btnNext.gameObject.AddComponent<Image>();
        Make<Image>("Fill", b.bgImage.transform);
        return b;
    }

    // A level's five tool icons on its bar, used in order from tools[first]; those in `drags` are dragged tools.
    protected static UIToolCompleteCheck[] Tools(Transform bar, int first, params int[] drags)
    {
        return Enumerable.Range(0, 5).Select(i =>
        {
            var g = Put<Image>("Tool" + i, bar, 2 * i - 4, -8);
            if (drags.Contains(i)) Dragged(g);
            var t = g.gameObject.AddComponent<UIToolCompleteCheck>();
            t.touchEnable = i == first;
            return t;
        }).ToArray();
    }

    // The scene lock's shop answered: paid, or a rewarded video.
    protected static void Unlock(bool video = false)
    {
        var shop = Find<IapPopUp>();
        if (video) { PluginManager.Instance.adsPlugin.rewarded = true; shop.OnClickVideo(); }
        else { PluginManager.Instance.iapPlugin.paid = true; shop.OnClickBuy(); }
    }

    // The mouse pressed on a point (screen units are world units here), moved to `to` if given, released.
    protected static void Tap(Vector3 at, Vector3? to = null)
    {
        Input.mousePosition = at;
        // Down, any move and up each get their own frame, so the game sees the press held between
        // them. Tap(p, p) adds one held frame in place.
        Player.MouseDown(); Player.Frame();
        if (to != null) { Input.mousePosition = to.Value; Player.Frame(); }
        Player.MouseUp(); Player.Frame();
    }

    // What the event system sends to a UI object tapped.
    protected static void Click(Component c)
    {
        // Down, up, then click, in the order of a real tap. Only handlers on the object itself
        // receive them, not its parents.
        var e = new PointerEventData { position = c.transform.position };
        foreach (var h in c.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
        foreach (var h in c.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
        foreach (var h in c.GetComponents<IPointerClickHandler>()) h.OnPointerClick(e);
    }

    // A shown UI tool dragged from where it is to a point, with `moves` drag updates there.
    protected static void Drag(Component c, Vector3 to, int moves = 1)
    {
        // A hidden tool fails the test here instead of silently ignoring the drag.
        Assert.True(c.gameObject.activeInHierarchy);
        var d = c.GetComponent<UGUIDrag>();
        var e = new PointerEventData { position = c.transform.position };
        d.OnPointerDown(e); d.OnBeginDrag(e);
        e.position = to;
        // Every update is sent at the target, so `moves` is how many drag events the tool counts
        // there.
        for (int i = 0; i < moves; i++) d.OnDrag(e);
        d.OnEndDrag(e); d.OnPointerUp(e);
    }

    // Frames until `done`, at most `seconds` of play.
    protected static void Until(Func<bool> done, float seconds = 10)
    {
        // Sixty frames per second of play, with done checked before each frame: the default allows
        // at most 600 frames, and the final assert fails on timeout.
        for (int i = 0; i < seconds * 60 && !done(); i++) Player.Frame();
        Assert.True(done());
    }

    // A level tool done: marked complete while its star flies, and the next tool (in order) enabled.
    protected static void Done(UIToolCompleteCheck[] tools, int i)
    {
        Until(() => tools[i].Complete);
        // Instantiating the StarAnimImage prefab registered by LevelParts names the copy with
        // "(Clone)".
        Assert.NotNull(GameObject.Find("StarAnimImage(Clone)"));
        // The fifth tool has no next one.
        if (i < 4) Assert.True(tools[i + 1].touchEnable);
    }
}
