/*
 * Base for popups. Show instantiates a Resources prefab under "Canvas" and records the transform
 * to grow from. Start loads the Texture2D assets into the popup's own map, calls OnStart, then
 * fades the mask in and moves and scales the panel from the scale center to its own place, calling
 * OnShow when the scale ends. Close runs once: it reverses the animation, then calls OnClose and
 * the close event and destroys the popup. The unlock-content message is heard from Start until
 * destruction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Base of the popups: opened from a Resources prefab under "Canvas", grows out of scaleCenter and shrinks back into it.
public class BasePopUp : MonoBehaviour
{
    // optional dim background and animated panel (the popup itself when empty)
    public Image mask;
    public Transform container;

    [HideInInspector]
    public Transform scaleCenter;

    public UnityEvent onCloseEvent = new UnityEvent();

    public BasePageManager.Asset[] preLoadTextures = new BasePageManager.Asset[0];

    protected Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();

    private bool m_closing;
    private Vector3 m_scale = Vector3.one;
    private float m_maskAlpha;

    /// <summary>
    /// Returns null when the prefab is missing, or when the prefab has no T component; in that
    /// second case the instance stays in the scene.
    /// </summary>
    public static T Show<T>(string prefabName, Transform scaleCenter = null) where T : BasePopUp
    {
        Transform prefab = Resources.Load<Transform>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("BasePopUp: no prefab " + prefabName);
            return null;
        }
        Transform t = Instantiate(prefab);
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null)
            t.SetParent(canvas.transform);
        // Reset after parenting, because SetParent keeps world position and scale by default.
        t.localScale = Vector3.one;
        t.localPosition = Vector3.zero;
        T popUp = t.GetComponent<T>();
        if (popUp != null)
            popUp.scaleCenter = scaleCenter;
        return popUp;
    }

    private Transform Panel
    {
        get { return container != null ? container : transform; }
    }

    protected virtual IEnumerator Start()
    {
        Messenger.AddListener("event_unlock_content", OnUnlockContents);

        // popups keep textures only
        foreach (var asset in preLoadTextures)
            if (asset.type == BasePageManager.AssetType.Texture2D)
                yield return BasePageManager.LoadAsset(asset, loadedTexture2D, null);
        // A Close during loading ends Start here, so OnStart, the open animation and OnShow never
        // run.
        if (m_closing)
            yield break;

        OnStart();

        // open: fade the mask in, grow the panel from scaleCenter
        Transform panel = Panel;
        // The panel's current scale and position are the targets the open animation returns it to.
        m_scale = panel.localScale;
        Vector3 home = panel.position;
        if (scaleCenter != null)
            panel.position = scaleCenter.position;
        panel.localScale = Vector3.zero;
        if (mask != null)
        {
            // The mask's alpha from the prefab is the value it fades back up to.
            m_maskAlpha = mask.color.a;
            Color c = mask.color;
            c.a = 0;
            mask.color = c;
            mask.DOFade(m_maskAlpha, 0.25f);
        }
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
        panel.DOMove(home, 0.5f).SetEase(Ease.OutQuart);
        // Only the scale tween is awaited; the move also takes 0.5 s, so both end together.
        yield return panel.DOScale(m_scale, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();

        // A Close during the open animation skips OnShow.
        if (!m_closing)
            OnShow();
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnShow()
    {
    }

    public virtual void Close()
    {
        if (m_closing)
            return;
        m_closing = true;
        enabled = false;

        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
        Transform panel = Panel;
        // Kills the open tweens on the panel so they cannot run against the close tweens.
        panel.DOKill();
        if (mask != null)
            mask.DOFade(0, 0.4f);
        if (scaleCenter != null)
            panel.DOMove(scaleCenter.position, 0.4f).SetEase(Ease.InQuart);
        // Destruction waits for the 0.4 s shrink, then follows OnClose and the close event.
        panel.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            OnClose();
            onCloseEvent.Invoke();
            Destroy(gameObject);
        });
    }

    protected virtual void OnClose()
    {
    }

    protected virtual void OnUnlockContents()
    {
    }

    protected void UnlockToolIcons(Transform root)
    {
        // Includes icons under inactive objects.
        foreach (var icon in root.GetComponentsInChildren<ToolIconButton>(true))
            icon.Unlock(false);
    }

    protected virtual void OnDestroy()
    {
        // Pairs with the AddListener in Start.
        Messenger.RemoveListener("event_unlock_content", OnUnlockContents);
        // the textures read here from StreamingAssets go with the popup (Resources assets stay)
        foreach (var asset in preLoadTextures)
            if (asset.path != null && loadedTexture2D.ContainsKey(asset.path) && !preLoadTextures.Any(a => a.path == asset.path && a.folder == BasePageManager.AssetPath.Resources))
                Destroy(loadedTexture2D[asset.path]);
    }
}
