/*
 * Shows one progress bar on behalf of several named tasks, driven mainly through Messenger events
 * registered in Awake. Each key keeps its last target percent in progressDic, and only
 * m_currentProgressKey is drawn. A new key snaps the bar to its stored value. A higher value for
 * the current key is queued in m_tempAddPercent and fed into the fill a fixed step per frame by
 * Update, which moves the optional mark along with it. When the fill nears 1, the bar hides itself
 * and forgets the key.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressIndicator : MonoBehaviour
{
    public const string EVENT_SHOW_PROGRESS = "event_show_progress_indicator";

    public const string EVENT_HIDE_PROGRESS = "event_hide_progress_indicator";

    public const string EVENT_SET_PROGRESS = "event_set_progress_indicator_progress";

    public const string EVENT_RESET_PROGRESS = "event_reset_progress_indicator_progress";

    public Image background;

    public Image progress;

    public GameObject mark;

    /// <summary>
    /// Part of the latest raise not yet added to the fill; Update drains it in m_speed steps.
    /// </summary>
    private float m_tempAddPercent = 0f;

    private Vector2 markStartPos;

    /// <summary>
    /// Width of the fill image, used to turn a fill fraction into a mark offset in anchored units.
    /// </summary>
    private float barWidth;

    private RectTransform markRectTransform;

    /// <summary>
    /// Fill added per frame, so the animation speed depends on frame rate.
    /// </summary>
    private float m_speed = 0.008f;

    private Dictionary<string, float> progressDic = new Dictionary<string, float>();

    /// <summary>
    /// Empty means nothing is being tracked, which makes Update idle.
    /// </summary>
    private string m_currentProgressKey = string.Empty;

    private void Start()
    {
        if (mark != null)
        {
            mark.gameObject.SetActive(false);
            markRectTransform = mark.GetComponent<RectTransform>();
            markStartPos = mark.GetComponent<RectTransform>().anchoredPosition;
        }

        barWidth = progress.preferredWidth;
    }

    /// <summary>
    /// Clears the display and the current key but leaves progressDic untouched.
    /// </summary>
    private void resetProgress()
    {
        progress.fillAmount = 0;
        m_tempAddPercent = 0f;
        m_currentProgressKey = string.Empty;
        if (markRectTransform != null)
        {
            markRectTransform.anchoredPosition = markStartPos;
        }
    }

    public void resetProgress(string key)
    {
        removeProgressKey(key);
        resetProgress();
    }

    /// <summary>
    /// Unknown keys start at 0. The background pops in from zero scale, and DOKill first cancels
    /// any running hide so its completion cannot deactivate the bar again.
    /// </summary>
    public void showProgress(string key)
    {
        gameObject.SetActive(true);
        if (!progressDic.ContainsKey(key))
        {
            addProgressKey(key);
        }

        float percent = progressDic[key];
        if (m_currentProgressKey != key)
        {
            swithProgress(key, percent);
        }

        background.gameObject.SetActive(true);
        background.transform.DOKill();
        background.transform.localScale = Vector3.zero;
        background.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).OnComplete(delegate { if (mark != null) { mark.gameObject.SetActive(true); } });
    }

    private void swithProgress(string key, float percent)
    {
        m_currentProgressKey = key;
        progress.fillAmount = percent;
        m_tempAddPercent = 0;
        if (mark != null)
        {
            markRectTransform.anchoredPosition = markStartPos;
            // A zero-duration relative tween places the mark percent * barWidth to the right of
            // its start; for example, 0.5 on a 300-wide bar gives +150.
            markRectTransform.DOAnchorPosX(percent * barWidth, 0).SetRelative();
        }
    }

    private void addProgressKey(string key)
    {
        if (key == string.Empty)
        {
            return;
        }
        progressDic.Add(key, 0); ;
    }

    private void removeProgressKey(string key)
    {
        if (key == string.Empty)
        {
            Debug.Log("this was something wrong with the key: " + key);
            return;
        }
        progressDic.Remove(key);
    }

    public void hideProgress()
    {
        background.transform.DOKill();
        background.transform.localScale = Vector3.one;
        background.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(delegate { if (mark != null) { mark.gameObject.SetActive(false); } background.gameObject.SetActive(false); gameObject.SetActive(false); });
    }

    /// <summary>
    /// Ignores keys that were never shown. For a different key the bar jumps straight to the value.
    /// For the current key only an increase counts, stored as the gap for Update to animate; for
    /// example, fill 0.2 and percent 0.5 queue 0.3.
    /// </summary>
    public void setProgress(string key, float percent)
    {
        if (!progressDic.ContainsKey(key))
        {
            return;
        }
        if (m_currentProgressKey != key)
        {
            swithProgress(key, percent);
            progressDic[key] = percent;
        }
        else
        {
            if (percent > progress.fillAmount)
            {
                m_tempAddPercent = percent - progress.fillAmount;
                progressDic[key] = percent;
            }
        }

    }

    /// <summary>
    /// The listeners are added here and removed only in OnDestroy, so they keep working while
    /// hideProgress has the object deactivated, and a show event can reactivate it.
    /// </summary>
    private void Awake()
    {
        Messenger.AddListener<string>(EVENT_SHOW_PROGRESS, showProgress);
        Messenger.AddListener(EVENT_HIDE_PROGRESS, hideProgress);
        Messenger.AddListener<string, float>(EVENT_SET_PROGRESS, setProgress);
        Messenger.AddListener<string>(EVENT_RESET_PROGRESS, resetProgress);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener<string>(EVENT_SHOW_PROGRESS, showProgress);
        Messenger.RemoveListener(EVENT_HIDE_PROGRESS, hideProgress);
        Messenger.RemoveListener<string, float>(EVENT_SET_PROGRESS, setProgress);
        Messenger.RemoveListener<string>(EVENT_RESET_PROGRESS, resetProgress);
    }

    private void Update()
    {
        if (m_currentProgressKey == string.Empty)
        {
            return;
        }
        // A step is taken only while a full m_speed remains queued, and a leftover smaller than
        // one step is never applied. From fill 0.2, a queued 0.3 runs 37 steps and stops at 0.496.
        float temp = m_tempAddPercent - m_speed;
        if (temp >= 0)
        {
            m_tempAddPercent = temp;
            progress.fillAmount += m_speed;
            if (markRectTransform != null)
            {
                Vector2 anchor = markRectTransform.anchoredPosition;
                anchor.x += barWidth * m_speed;
                markRectTransform.anchoredPosition = anchor;
            }
            // Being within 0.01 of full counts as done, since the fixed steps may never land
            // exactly on 1.
            if (Math.Abs(progress.fillAmount - 1) < 0.01f)
            {
                hideProgress();
                removeProgressKey(m_currentProgressKey);
            }
        }
    }

    /// <summary>
    /// Returns the stored target, which can be ahead of the animated fill; unknown keys give 0.
    /// </summary>
    public float GetProgress(string key)
    {
        if (!progressDic.ContainsKey(key))
        {
            return 0;
        }
        return progressDic[key];
    }
}
