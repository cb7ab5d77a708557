using UnityEngine;
using UnityEngine.EventSystems;

// A lockable tool: its click offers the unlock while it is locked (full version, all levels or a 24 h video).
// ToolIconButton and SpriteTouchLock check, save and lock their own way.
public class BaseTool : MonoBehaviour, IPointerClickHandler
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
        SetLocked(lockType != LockType.None && !IsUnlocked());
    }

    protected virtual bool IsUnlocked()
    {
        return UnlockManager.instance.GetToolUnlockStatus(this);
    }

    protected virtual void SaveUnlock()
    {
        UnlockManager.instance.SaveToolUnlock(this);
    }

    // what else the lock turns off
    protected virtual void OnLocked(bool locked)
    {
    }

    // save: keep a video unlock (24 h); the lock opens only when UnlockManager agrees
    public void Unlock(bool save)
    {
        if (save)
            SaveUnlock();
        if (lockType == LockType.None || IsUnlocked())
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
        OnLocked(locked);
    }
}
