/*
 * Covers a locked scene with a darkened mask and a pulsing lock button, and offers an in-app
 * purchase popup that can unlock it by video. Start plays the intro, opens the popup and then
 * listens for event_unlock_level. Either that event or the popup's video callback ends in Remove,
 * which fades the overlay out, fires removed and destroys the object.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScenLockedController : MonoBehaviour
{
    public static ScenLockedController Instance;
    
    private Tween m_yoyoTween;

    public Image mask;

    public Transform lockBtn;

    [HideInInspector]
    public string unlockId;

    public System.Action removed;

    private Vector3 m_LockSc;

    /// <summary>
    /// Zero offsets stretch the overlay to fill its parent. The button stays disabled until the
    /// intro and the first popup are done.
    /// </summary>
    private IEnumerator Start()
    {
        (transform as RectTransform).offsetMin = new Vector2(0, 0);
        (transform as RectTransform).offsetMax = new Vector2(0, 0);

        Instance = this;
        m_LockSc = lockBtn.localScale;
        mask.color = new Color(0f, 0f, 0f, 0f);
        lockBtn.localScale = Vector3.zero;
        lockBtn.GetComponent<Button>().enabled = false;
        yield return mask.DOFade(0.7f, 0.25f).WaitForCompletion();
        yield return lockBtn.DOScale(m_LockSc, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
        // Kept so Remove can stop it; once it is non-null, OnClickLock also treats the intro as
        // finished.
        m_yoyoTween = lockBtn.transform.DOScale(m_LockSc * 1.1f, 1f).SetLoops(-1, LoopType.Yoyo);
        yield return new WaitForSeconds(0.25f);

        ShowVideoAlert();
        lockBtn.GetComponent<Button>().enabled = true;

        Messenger.AddListener("event_unlock_level", Remove);
    }

    private void ShowVideoAlert()
    {
        var prefebPath = "MiniIapPopup";
        // The popup is parented beside this overlay rather than under it, so destroying the
        // overlay does not take the popup with it.
        var PopupInstance = Instantiate(Resources.Load<Transform>(prefebPath));

        PopupInstance.SetParent(transform.parent);

        // To prevent offset by Instantiate(),
        // we reset the scale and position values
        // of the copy of Prefeb object.
        PopupInstance.localScale = Vector3.one;
        PopupInstance.localPosition = Vector3.zero;
        IapPopUp _iapPopup = PopupInstance.GetComponent<IapPopUp>();
        _iapPopup.shopType = IapPopUp.IapShopType.Full_Level;
        _iapPopup.SetVideoUnlockCallback(unlockId, () => { OnUnlock(); });
    }

    private void OnUnlock()
    {
        // Saves the unlock before the overlay goes away.
        UnlockManager.instance.SaveMapSceneUnlocked(unlockId);
        Remove();
    }

    public void OnClickMap()
    {
        Loading.Create("MapPage");
    }

    public void OnClickLock()
    {
        if (enabled && m_yoyoTween != null)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            ShowVideoAlert();
        }
    }

    /// <summary>
    /// Disabling the component makes later OnClickLock calls do nothing. The lock shrinks while the
    /// mask fade waits 0.3 seconds, and only after that fade is removed invoked and the object
    /// destroyed.
    /// </summary>
    public void Remove()
    {
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");

        Messenger.RemoveListener("event_unlock_level", Remove);
        enabled = false;
        m_yoyoTween.Kill(false);
        m_yoyoTween = null;
        lockBtn.GetComponent<Button>().interactable = false;
        lockBtn.DOScale(0, 0.4f).SetEase(Ease.InBack);
        mask.DOFade(0f, 0.25f).SetDelay(0.3f).OnComplete(() =>
        {
            if (removed != null) removed();
            Destroy(gameObject);
            Instance = null;
        });
    }
    
}
