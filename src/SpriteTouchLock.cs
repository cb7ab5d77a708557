using UnityEngine;

// A lock on a world sprite (with a Collider2D): while locked its SpriteTouch is off and a tap offers the unlock.
public class SpriteTouchLock : MonoBehaviour
{
    public enum LockType
    {
        None,
        Video,
        IAP
    }

    public string id;
    public LockType lockType = LockType.None;
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Level;
    public GameObject lockIcon;

    public bool IsLocked { get; private set; }

    void Start()
    {
        SetLocked(lockType != LockType.None && !UnlockManager.instance.GetSpriteUnlockStatus(this));
    }

    // save: keep a video unlock (24 h); the lock opens only when UnlockManager agrees
    public void Unlock(bool save)
    {
        if (save)
            UnlockManager.instance.SaveSpriteIconUnlock(this);
        if (lockType == LockType.None || UnlockManager.instance.GetSpriteUnlockStatus(this))
            SetLocked(false);
    }

    void OnMouseUpAsButton()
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
        SpriteTouch touch = GetComponent<SpriteTouch>();
        if (touch != null)
            touch.enabled = !locked;
    }
}
