/*
 * Shows dialogue text in a bottom panel, typing it in with DOTween and revealing a next button
 * once typing ends. ShowText sets the facing side, brings the panel in by sliding or scaling,
 * slides the optional head icon in, and types the text in chunks of at most 100 characters, each
 * chunk started from the previous one's completion callback. HideText and HideTextDelay reverse
 * those tweens and disable the button. Messenger events registered while the component is enabled
 * also drive show and hide, and a button click hides the panel, broadcasts a skip event and raises
 * OnNextClick.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class BottomText : MonoBehaviour
{
    /// <summary>
    /// 显示文本事件ID
    /// </summary>
    public static string EVENT_SHOW_TIMELINE_TEXT = "EVENT_SHOW_TIMELINE_TEXT";
    /// <summary>
    /// 隐藏文本事件ID
    /// </summary>
    public static string EVENT_HIDE_TIMELINE_TEXT = "EVENT_HIDE_TIMELINE_TEXT";
    /// <summary>
    /// 立即隐藏事件ID
    /// </summary>
    public static string EVENT_HIDE_TIMELINE_TEXT_DELAY = "EVENT_HIDE_TIMELINE_TEXT_DELAY";
    /// <summary>
    /// 跳过Talk标签的事件ID
    /// </summary>
    public static string EVENT_SKIP_TEXT = "EVENT_SKIP_TEXT";
    /// <summary>
    /// 显示的文本
    /// </summary>
    public Text bottomText;
    /// <summary>
    /// 背景图片
    /// </summary>
    public Image bgImage;
    /// <summary>
    /// 跳过按钮
    /// </summary>
    public UITouchScale btnNext;
    /// <summary>
    /// Optional; when assigned, Start moves it off to the side and recolours the text, and each
    /// show slides it back in.
    /// </summary>
    public Image headIcon;
    /// <summary>
    /// Only touched in SCALE mode, where it is scaled between zero and one.
    /// </summary>
    public RectTransform content;

    /// <summary>
    /// Image of btnNext; stays null when btnNext is not assigned, which is why show and hide check
    /// it before use.
    /// </summary>
    private Image _btnNextImage;
    /// <summary>
    /// Only set in MOVE mode, where it is the panel slid up and down.
    /// </summary>
    private RectTransform _curRectTransform;

    /// <summary>
    /// Must be chosen before Start: MOVE slides this object between anchored y -250 (hidden) and 50
    /// (shown), SCALE scales content between zero and one.
    /// </summary>
    public AppearAniamtion appearAnimation = AppearAniamtion.MOVE;
    public enum AppearAniamtion
    {
        MOVE,
        SCALE
    }

    public event Action OnNextClick;

    /// <summary>
    /// Set from the right argument of the public overloads; true leaves the background unflipped
    /// and brings the head icon in from x -470 to -240, false mirrors both.
    /// </summary>
    private bool _defaultDirection = true;
    /// <summary>
    /// Text past the current 100-character chunk, typed after that chunk finishes; empty when
    /// nothing is queued.
    /// </summary>
    private string _cacheText = string.Empty;

    /// <summary>
    /// First child of bgImage, faded in and out together with it.
    /// </summary>
    Image bgImageChild;

    void Start()
    {
        if (appearAnimation == AppearAniamtion.MOVE)
        {
            _curRectTransform = this.gameObject.GetComponent<RectTransform>();
            // Zero-duration tween, so the panel starts hidden below.
            _curRectTransform.DOAnchorPosY(-250, 0);
        }
        else if (appearAnimation == AppearAniamtion.SCALE)
        {
            content.localScale = Vector3.zero;
        }
        if (btnNext != null)
        {
			btnNext.animable = false;
            btnNext.onTouchClick.AddListener(NextClick);
            _btnNextImage = btnNext.GetComponent<Image>();
            // The button stays invisible until the last chunk of text has been typed.
            _btnNextImage.rectTransform.localScale = Vector3.zero;
        }
        if (headIcon != null)
        {
            Vector2 tmpPosition = headIcon.rectTransform.anchoredPosition;
            tmpPosition.x = -470;
            headIcon.rectTransform.anchoredPosition = tmpPosition;

            bottomText.color = new Color32(96, 27, 15, 255);
        }

        bgImageChild = bgImage.transform.GetChild(0).GetComponent<Image>();
    }

    void NextClick()
    {
        // Blocks further clicks until a later ShowText finishes and makes the button clickable
        // again.
        _btnNextImage.raycastTarget = false;
        HideText();
        Messenger.DispatchEvent(EVENT_SKIP_TEXT);
        OnNextClick();
    }

    public void ShowText(string text, float time)
    {
        float animationTime = 0f;
        // Long text is split and the time shared per character: with 250 characters and time 5,
        // the first 100 are typed in 5 / 250 * 100 = 2 s, the completion callback then passes the
        // other 150 with 3 s (again 2 s for 100), and the last 50 get 1 s.
        if (text.Length > 100)
        {
            _cacheText = text.Substring(100, text.Length - 100);
            animationTime = time / text.Length * 100;
            text = text.Substring(0, 100);
        }else
        {
            animationTime = time;
        }
        float directionFactor = _defaultDirection ? 1 : -1;
        // A negative x scale mirrors the background for the other side.
        bgImage.rectTransform.DOScaleX(directionFactor, 0);
        float localMoveX = _defaultDirection ? -470 : 470;
        float moveX = _defaultDirection ? 230 : -230;

        if (headIcon != null)
        {
            // Stops a running slide before jumping to the start x, so the relative 230 move always
            // ends at the same place.
            headIcon.rectTransform.DOKill();
            headIcon.rectTransform.DOAnchorPosX(localMoveX, 0);
            headIcon.rectTransform.DOAnchorPosX(moveX, 0.5f).SetRelative().SetEase(Ease.OutBack).SetDelay(0.5f);
        }
        
        bottomText.text = string.Empty;
        bgImage.DOFade(1, 0.3f);
        bgImageChild.DOFade(1, 0.3f);
        
        if (appearAnimation == AppearAniamtion.MOVE)
        {
            _curRectTransform.DOAnchorPosY(50, 0.3f);
        }
        else if (appearAnimation == AppearAniamtion.SCALE)
        {
            // Completes any running shrink from a hide first, so it cannot fight the scale-up.
            content.DOKill(true);
            content.DOScale(Vector3.one, 0.3f); 
        }

        // Stops an earlier typing tween without running its completion, so an interrupted show
        // neither queues its chunk nor reveals the button.
        bottomText.DOKill();
        bottomText.DOText(text, animationTime).SetRelative().SetEase(Ease.Linear).SetDelay(0.2f).OnComplete(() =>
        {
            // Only after the final chunk does the button scale in, and only when that scale ends
            // does it accept clicks.
            if (_cacheText.Length != 0)
            {
                string nextText = _cacheText;
                _cacheText = string.Empty;
                // The remainder gets whatever time the first chunk did not use.
                ShowText(nextText, time - animationTime);
            }
            else if (_btnNextImage != null)
            {
                _btnNextImage.rectTransform.DOKill();
                _btnNextImage.rectTransform.localScale = Vector3.zero;
                _btnNextImage.rectTransform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() =>
                {
                    _btnNextImage.raycastTarget = true;
                });
            }
        });
    }

     /// <param name="animationTime">输出文本动画的时间</param>
    public void ShowText(string text, float animationTime, bool right = true)
    {   
        // Clears the queue so leftover text from an interrupted show is not typed after the new
        // text.
        _defaultDirection = right;
        _cacheText = string.Empty;
        ShowText(text, animationTime);       
    }

    /// <summary>
    /// Same flow as the two-argument overload except that the button appears delay seconds later;
    /// later chunks continue through the two-argument overload.
    /// </summary>
    public void ShowText(string text, float time, float delay)
    {
        float animationTime = 0f;
        if (text.Length > 100)
        {
            _cacheText = text.Substring(100, text.Length - 100);
            animationTime = time / text.Length * 100;
            text = text.Substring(0, 100);
        }
        else
        {
            animationTime = time;
        }
        float directionFactor = _defaultDirection ? 1 : -1;
        bgImage.rectTransform.DOScaleX(directionFactor, 0);
        float localMoveX = _defaultDirection ? -470 : 470;
        float moveX = _defaultDirection ? 230 : -230;

        if (headIcon != null)
        {
            headIcon.rectTransform.DOKill();
            headIcon.rectTransform.DOAnchorPosX(localMoveX, 0);
            headIcon.rectTransform.DOAnchorPosX(moveX, 0.5f).SetRelative().SetEase(Ease.OutBack).SetDelay(0.5f);
        }

        bottomText.text = string.Empty;
        bgImage.DOFade(1, 0.3f);
        bgImageChild.DOFade(1, 0.3f);

        if (appearAnimation == AppearAniamtion.MOVE)
        {
            _curRectTransform.DOAnchorPosY(50, 0.3f);
        }
        else if (appearAnimation == AppearAniamtion.SCALE)
        {
            content.DOKill(true);
            content.DOScale(Vector3.one, 0.3f);
        }

        bottomText.DOKill();
        bottomText.DOText(text, animationTime).SetRelative().SetEase(Ease.Linear).SetDelay(0.2f).OnComplete(() =>
        {
            if (_cacheText.Length != 0)
            {
                string nextText = _cacheText;
                _cacheText = string.Empty;
                ShowText(nextText, time - animationTime);
            }
            else if (_btnNextImage != null)
            {
                _btnNextImage.rectTransform.DOKill();
                _btnNextImage.rectTransform.localScale = Vector3.zero;
                _btnNextImage.rectTransform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack).SetDelay(0.5f+delay).OnComplete(() =>
                {
                    _btnNextImage.raycastTarget = true;
                });
            }
        });
    }

    public void ShowText(string text, float animationTime, float delay, bool right = true)
    {
        // Same reset of side and queue as the other direction-taking overload.
        _defaultDirection = right;
        _cacheText = string.Empty;
        ShowText(text, animationTime, delay);
    }

    /// <summary>
    /// 隐藏文本框
    /// </summary>
    public void HideText()
    {
        HideTextDelay(0);
    }

    /// <summary>
    /// 在delay秒后隐藏文本框（对话人物头像与对话框同时退出）
    /// </summary>
    public void HideTextDelay(float delay)
    {
        // Disabled first so the button cannot be clicked during the exit.
        if (_btnNextImage != null)
        {
            _btnNextImage.raycastTarget = false;
        }

        float moveX = _defaultDirection ? -470 : 470;

        // The head icon leaves at once over 0.2 s, back to the off-screen x of the current side.
        if (headIcon != null)
        {
            headIcon.rectTransform.DOKill();
            headIcon.rectTransform.DOAnchorPosX(moveX, 0.2f).SetEase(Ease.InBack);
        }

        // Killing the typing tween drops its completion callback, so no further chunk or button
        // reveal follows a hide.
        bottomText.DOKill();
        bgImage.DOKill();
        bgImage.DOFade(0, 0.1f).SetDelay(delay);
        bgImageChild.DOKill();
        bgImageChild.DOFade(0, 0.1f).SetDelay(delay);
        if (appearAnimation == AppearAniamtion.MOVE)
        {
            // Text is cleared only after the slide down finishes, so it stays visible while the
            // panel leaves.
            _curRectTransform.DOAnchorPosY(-250, 0.2f).OnComplete(() =>
            {
                bottomText.text = "";
            }).SetDelay(delay); 
        }
        else if(appearAnimation == AppearAniamtion.SCALE)
        {
            content.DOScale(Vector3.zero, 0.2f);
        }

        if (_btnNextImage != null)
        {
            _btnNextImage.rectTransform.DOKill();
            _btnNextImage.rectTransform.localScale = Vector3.zero;
        }
    }

    void OnEnable()
    {
        // The method group resolves to the two-argument ShowText, so event-driven shows keep the
        // last side and queue.
        Messenger.AddListener<string, float>(EVENT_SHOW_TIMELINE_TEXT, ShowText);
        Messenger.AddListener(EVENT_HIDE_TIMELINE_TEXT, HideText);
        Messenger.AddListener<float>(EVENT_HIDE_TIMELINE_TEXT_DELAY, HideTextDelay);
    }

    void OnDisable()
    {
        Messenger.RemoveListener<string, float>(EVENT_SHOW_TIMELINE_TEXT, ShowText);
        Messenger.RemoveListener(EVENT_HIDE_TIMELINE_TEXT, HideText);
        Messenger.RemoveListener<float>(EVENT_HIDE_TIMELINE_TEXT_DELAY, HideTextDelay);
    }
}
