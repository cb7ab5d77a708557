using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A lockable icon of the option bars: while locked its button does nothing and a tap offers the unlock.
public class ToolIconButton : MonoBehaviour, IPointerClickHandler
{
    public enum LockType
    {
        None,
        Video,
        IAP
    }

    public string id;
    public LockType lockType = LockType.None;
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Decora;
    public GameObject lockIcon;

    public bool IsLocked { get; private set; }

    void Start()
    {
        SetLocked(lockType != LockType.None && !UnlockManager.instance.GetSideIconUnlockStatus(this));
    }

    // save: keep a video unlock (24 h); the lock opens only when UnlockManager agrees
    public void Unlock(bool save)
    {
        if (save)
            UnlockManager.instance.SaveSideIconUnlock(this);
        if (lockType == LockType.None || UnlockManager.instance.GetSideIconUnlockStatus(this))
            SetLocked(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!IsLocked)
            return;
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        IapPopUp popUp = IapPopUp.Open(iapShopType, lockType == LockType.Video ? id : null, () => Unlock(true));
        if (popUp != null)
            popUp.onCloseEvent.AddListener(() => { if (this != null) Unlock(false); });
    }

    private void SetLocked(bool locked)
    {
        IsLocked = locked;
        if (lockIcon != null)
            lockIcon.SetActive(locked);
        Selectable button = GetComponent<Selectable>();
        if (button != null)
            button.interactable = !locked;
    }
}
