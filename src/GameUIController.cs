/*
 * Drives the level page UI with DOTween. Awake records each top button's and bar's anchored Y,
 * lifts the top buttons by HideOffset and hides the bars; ShowUI later drops the buttons back one
 * after another and shows the first bar. The first bar and the second bars show one at a time,
 * each sliding up from HideOffset below its recorded Y and sliding back down before it is hidden.
 * A looping hand tip stops at the next tip, on hide, or when a drag starts. The unlock methods
 * call Unlock(false) on every tool icon or tool found, inactive ones included.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The level page UI on "Canvas": top buttons, tool bars, the hand tips and the unlocks.
public class GameUIController : MonoBehaviour
{
    public Transform handClickTip;
    public RectTransform[] topButtons;
    // the tool bar and the option bars; laid out where they show, hidden at start
    public RectTransform firstBar;
    public RectTransform[] secondBars;
    /// <summary>
    /// Offset in anchored units: a top button at y -50 starts at 250, and a bar at y 120 enters
    /// from -180.
    /// </summary>
    const float HideOffset = 300f;

    private float[] m_topY = new float[0];
    private float m_firstY;
    private float[] m_secondY = new float[0];
    private Sequence m_tipQue;
    private Image m_tipImage;

    // the hand's transform (Level 5 holds it as a GameObject)
    protected virtual Transform Hand
    {
        get { return handClickTip; }
    }

    private void Awake()
    {
        // Goes through Hand, so a subclass's hand is also hidden at start.
        if (Hand != null) Hand.gameObject.SetActive(false);
        if (topButtons != null)
        {
            m_topY = new float[topButtons.Length];
            for (int i = 0; i < topButtons.Length; i++)
            {
                m_topY[i] = topButtons[i].anchoredPosition.y;
                // Top buttons stay active but start HideOffset above their place.
                SetY(topButtons[i], m_topY[i] + HideOffset);
            }
        }
        if (firstBar != null)
        {
            m_firstY = firstBar.anchoredPosition.y;
            firstBar.gameObject.SetActive(false);
        }
        if (secondBars != null)
        {
            m_secondY = new float[secondBars.Length];
            for (int i = 0; i < secondBars.Length; i++)
            {
                m_secondY[i] = secondBars[i].anchoredPosition.y;
                secondBars[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        UGUIDrag.DragStarted += OnToolDrag;
    }

    private void OnDisable()
    {
        UGUIDrag.DragStarted -= OnToolDrag;
    }

    public IEnumerator ShowUI(float delay = 0f)
    {
        // Nothing moves until the delay plus a further 0.25 s has passed.
        yield return new WaitForSeconds(delay);
        yield return new WaitForSeconds(0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        for (int i = 0; i < m_topY.Length; i++)
        {
            // Each drop starts 0.1 s after the one before: with 3 buttons, at 0, 0.1 and 0.2 s.
            topButtons[i].DOAnchorPosY(m_topY[i], 0.2f).SetDelay(0.1f * i).SetEase(Ease.OutBack);
        }
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
        ShowFirstBar();
    }

    public void ShowFirstBar()
    {
        for (int i = 0; i < m_secondY.Length; i++) HideBar(secondBars[i], m_secondY[i]);
        ShowBar(firstBar, m_firstY);
    }

    public void HideFirstBar()
    {
        HideBar(firstBar, m_firstY);
    }

    public void ShowSecondBar(int index = 0)
    {
        HideBar(firstBar, m_firstY);
        for (int i = 0; i < m_secondY.Length; i++)
        {
            if (i == index) ShowBar(secondBars[i], m_secondY[i]);
            else HideBar(secondBars[i], m_secondY[i]);
        }
    }

    private void ShowBar(RectTransform bar, float y)
    {
        if (bar == null) return;
        // Kills a running hide so its OnComplete cannot deactivate the bar after it has been
        // shown.
        bar.DOKill();
        // Only a hidden bar is first placed below its spot; a bar still on screen slides from
        // where it is.
        if (!bar.gameObject.activeSelf)
        {
            SetY(bar, y - HideOffset);
            bar.gameObject.SetActive(true);
        }
        bar.DOAnchorPosY(y, 0.5f).SetEase(Ease.OutBack);
    }

    private void HideBar(RectTransform bar, float y)
    {
        // An already hidden bar is left as it is, so hiding it twice does not replay the tween.
        if (bar == null || !bar.gameObject.activeSelf) return;
        bar.DOKill();
        bar.DOAnchorPosY(y - HideOffset, 0.3f).SetEase(Ease.InBack).OnComplete(() => bar.gameObject.SetActive(false));
    }

    private static void SetY(RectTransform t, float y)
    {
        Vector2 p = t.anchoredPosition;
        p.y = y;
        t.anchoredPosition = p;
    }

    // looping drag hint: the hand moves from -> to; it stops at the next Show/Hide call or when a tool is dragged
    public void ShowHandTip(Vector3 from, Vector3 to, float during = 1f)
    {
        Transform hand = Hand;
        if (hand == null) return;
        StopTip();
        hand.gameObject.SetActive(true);
        hand.position = from;
        hand.SetAsLastSibling();
        // The image is kept so StopTip can reset its fade after the loop has been killed.
        Image img = m_tipImage = hand.GetComponentInChildren<Image>();
        m_tipQue = DOTween.Sequence();
        if (img != null)
        {
            img.color = Color.white;
            m_tipQue.Append(img.DOFade(1f, 0.2f));
        }
        m_tipQue.Append(hand.DOMove(to, during).SetEase(Ease.OutSine));
        if (img != null) m_tipQue.Append(img.DOFade(0f, 0.2f));
        m_tipQue.AppendInterval(0.2f);
        // -1 loops forever, and each loop restarts at from. With an image and during 1, a loop is
        // 0.2 s fade in, 1 s move, 0.2 s fade out and 0.2 s pause: 1.6 s.
        m_tipQue.SetLoops(-1, LoopType.Restart);
    }

    public void HideHandTip()
    {
        StopTip();
        if (Hand != null) Hand.gameObject.SetActive(false);
    }

    // hint from a tool toward the middle of the screen
    public void ShowDragToolHandTip(Vector3 toolPosition)
    {
        Camera cam = Camera.main;
        // The camera's x and y serve as the screen middle; without a main camera the hint points
        // at the world origin.
        Vector3 centre = cam != null ? cam.transform.position : Vector3.zero;
        // Keeps the tool's depth, so the hand moves in the tool's plane.
        centre.z = toolPosition.z;
        ShowHandTip(toolPosition, centre, 1f);
    }

    // ends the loop and leaves the hand opaque for a later tap tip
    private void StopTip()
    {
        if (m_tipQue == null) return;
        m_tipQue.Kill();
        m_tipQue = null;
        if (m_tipImage != null) m_tipImage.color = Color.white;
    }

    private void OnToolDrag()
    {
        // Acts only while a tip loop runs, so a drag does not hide a hand shown any other way.
        if (m_tipQue != null) HideHandTip();
    }

    public void UnlockToolsAndDecoras()
    {
        foreach (ToolIconButton icon in GetComponentsInChildren<ToolIconButton>(true))
        {
            icon.Unlock(false);
        }
    }

    // level locks (tools, sprites, icons) live on this canvas and on the level's "GameView"
    public void UnlockLevels()
    {
        GameObject view = GameObject.Find("GameView");
        // "GameView" is looked up at each call; if it is missing, only this canvas is searched.
        foreach (Transform root in new[] { transform, view != null ? view.transform : null })
        {
            if (root == null) continue;
            // Includes inactive tools. Unlock(false) saves nothing and opens each lock only where
            // its unlock already holds.
            foreach (BaseTool tool in root.GetComponentsInChildren<BaseTool>(true)) tool.Unlock(false);
        }
    }
}
