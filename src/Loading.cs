using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// Moves from one page to the next: waits, loads the scene, waits for the new page to preload, then hands over
public class Loading : MonoBehaviour
{
    public static Loading current;

    public bool isLaunchLoading;
    // extra hold once the next page is ready
    public float nextDelay;

    public event Action<Loading> OnLoadStart;

    private string m_sceneName;
    private float m_delay;

    public static Loading Create(string sceneName, float delay = 0f)
    {
        var go = new GameObject("Loading");
        DontDestroyOnLoad(go);
        var loading = go.AddComponent<Loading>();
        loading.m_sceneName = sceneName;
        loading.m_delay = delay;
        current = loading;
        return loading;
    }

    IEnumerator Start()
    {
        if (m_delay > 0) yield return new WaitForSeconds(m_delay);
        if (OnLoadStart != null) OnLoadStart(this);

        yield return SceneManager.LoadSceneAsync(m_sceneName);

        // the page of the new scene registers itself as it is enabled
        var page = GamePageManager.gamePageInstance;
        while (page != null && !page.isPreLoaded)
        {
            yield return null;
        }
        if (nextDelay > 0) yield return new WaitForSeconds(nextDelay);

        if (current == this) current = null;
        Destroy(gameObject);
        if (page != null) page.LoadingRemoved();
    }
}
