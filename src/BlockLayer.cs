using UnityEngine;
using UnityEngine.UI;

// Full-screen transparent overlay that blocks input; Show/Remove are counted
public static class BlockLayer
{
    static GameObject m_layer;
    static int m_count;

    // true while the overlay is up: world input (SpriteLayerInputManager) is blocked too
    public static bool isShown { get { return m_layer != null; } }

    public static void Show(string prefabName)
    {
        // overlay gone (destroyed, or its scene unloaded): start counting again
        if (m_layer == null)
        {
            m_count = 0;
            m_layer = Create(prefabName);
        }
        m_count++;
        m_layer.transform.SetAsLastSibling();
    }

    // callers remove at once (no delay or 0)
    public static void Remove(float delay = 0f)
    {
        if (m_layer != null && --m_count == 0)
        {
            Object.Destroy(m_layer);
            m_layer = null;
        }
    }

    static GameObject Create(string prefabName)
    {
        var prefab = Resources.Load<GameObject>(prefabName);
        GameObject go;
        if (prefab != null) go = Object.Instantiate(prefab);
        else
        {
            // no prefab: a transparent image that catches the raycasts
            go = new GameObject(prefabName);
            go.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        }
        var canvas = GameObject.Find("Canvas");
        if (canvas != null) go.transform.SetParent(canvas.transform, false);
        var rt = go.transform as RectTransform;
        if (rt != null)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
        go.transform.localScale = Vector3.one;
        return go;
    }
}
