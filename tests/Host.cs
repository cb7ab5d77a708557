using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// What a Unity scene or prefab would hold, built by hand for the tests, and a clean player per test.
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter m_out;

    [ModuleInitializer]
    internal static void Settings()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests"));
    }

    protected GameTest()
    {
        Player.Reset();
        m_out = Console.Out;
        Console.SetOut(log);
    }

    public virtual void Dispose()
    {
        Player.Reset();
        Console.SetOut(m_out);
    }

    protected string Log => log.ToString();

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

    // What a scene wires into a component: every unset public GameObject or component field gets a child
    // object of that name holding it (arrays and lists are left to the test).
    protected static T Wire<T>(T c) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) as UnityEngine.Object != null || t.IsAbstract) continue;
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
        go.SetActive(false);
        build(go);
        Resources.Add(path, go);
        return go;
    }

    // Builds a scene's objects each time it is loaded.
    protected static void OnScene(string name, Action build)
    {
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == name) build(); };
    }
}
