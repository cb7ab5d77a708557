using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AlertPopUpController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it points to the most recently awakened popup
    /// until that popup is destroyed.
    /// </summary>
    public static AlertPopUpController instance;

    public Image mask;

    public RectTransform container;

    public Text txtInfo;

    private bool m_result;

    void Awake()
    {
        instance = this;

        // The mask starts fully transparent and the container at zero scale, so Show can fade and
        // grow them in.
        Color _color = mask.color;
        _color.a = 0;
        mask.color = _color;

        container.localScale = Vector3.zero;
    }

    public void Show(string info, Action<bool> callBack)
    {
        if (!string.IsNullOrEmpty(info))
        {
            txtInfo.text = info;
        }

        Messenger.DispatchEvent("event_popup");
        Messenger.DispatchEvent(Director.EVENT_PAUSE);

        container.localScale = Vector3.zero;

        // Handlers stack with += until Close calls them once with the chosen result and then
        // clears the event.
        OnCallBack += callBack;

        mask.DOFade(0.5f, 0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_open",1,0.5F);
        // The scale-in waits 0.5 s and then runs for 0.7 s, so the dialog is fully shown 1.2 s
        // after Show.
        container.DOScale(Vector3.one, 0.7f).SetDelay(0.5f).SetEase(Ease.OutQuart);
    }

    public event Action<bool> OnCallBack;

    public void OnClickYES()
    {
        // Close sets enabled to false, so any click after the first is ignored and the callback
        // runs only once.
        if (this.enabled)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 1, 0);
            m_result = true;
            Close();
        }
    }

    public void OnClickNO()
    {
        if (this.enabled)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 1, 0);
            m_result = false;
            Close();
        }
    }

    private void Close()
    {
        this.enabled = false;
        foreach (var _btn in GetComponentsInChildren<Button>())
        {
            _btn.enabled = false;
        }

        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close",1,0.5F);
        // The container shrinks from 0.5 s to 1.2 s, and the mask fades from 1.0 s to 1.3 s.
        // Resume, the callback and Destroy run only when the fade ends.
        container.DOScale(0f, 0.7f).SetDelay(0.5f).SetEase(Ease.InQuart);
        mask.DOFade(0f, 0.3f).SetDelay(1.0f).OnComplete(() =>
        {
            Messenger.DispatchEvent(Director.EVENT_RESUME);
            if (OnCallBack != null)
                OnCallBack(m_result);
            OnCallBack = null;
            Destroy(gameObject);
        });
    }

    public static AlertPopUpController Create(string prefabName = "AlertPopUp")
    {
        // Returns null when no prefab with this name is found in a Resources folder.
        RectTransform rectTransform = Resources.Load<RectTransform>(prefabName);
        if (rectTransform != null)
        {
            RectTransform _t =
                Instantiate(rectTransform);
            // Parents the popup to the root Canvas, then resets its scale and position so it
            // appears centered at full size.
            _t.SetParent(GameObject.Find("/Canvas").transform);
            _t.localScale = Vector3.one;
            _t.localPosition = Vector3.zero;
            return _t.GetComponent<AlertPopUpController>();
        }
        return null;
    }

    void OnDestroy()
    {
        instance = null;
    }
}
