using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Full-screen transparent overlay that blocks input; Show/Remove are counted
public class BlockLayer : MonoBehaviour
{
    static BlockLayer m_layer;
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

    public static void Remove(float delay = 0f)
    {
        if (m_layer == null)
        {
            m_count = 0;
            return;
        }
        if (delay > 0f) m_layer.StartCoroutine(m_layer.RemoveLater(delay));
        else Release();
    }

    static void Release()
    {
        if (m_count > 0) m_count--;
        if (m_count == 0 && m_layer != null)
        {
            Destroy(m_layer.gameObject);
            m_layer = null;
        }
    }

    IEnumerator RemoveLater(float delay)
    {
        yield return new WaitForSeconds(delay);
        Release();
    }

    static BlockLayer Create(string prefabName)
    {
        var asset = Resources.Load<Object>(prefabName);
        GameObject go;
        if (asset is GameObject) go = Instantiate((GameObject)asset);
        else if (asset is Component) go = Instantiate(((Component)asset).gameObject);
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
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
        go.transform.localScale = Vector3.one;
        var layer = go.GetComponent<BlockLayer>();
        return layer != null ? layer : go.AddComponent<BlockLayer>();
    }
}
