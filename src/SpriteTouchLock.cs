// A lock on a world sprite (with a Collider2D): while locked its SpriteTouch is off and a tap offers the unlock.
public class SpriteTouchLock : BaseTool
{
    protected override bool IsUnlocked()
    {
        return UnlockManager.instance.GetSpriteUnlockStatus(this);
    }

    protected override void SaveUnlock()
    {
        UnlockManager.instance.SaveSpriteIconUnlock(this);
    }

    protected override void OnLocked(bool locked)
    {
        SpriteTouch touch = GetComponent<SpriteTouch>();
        if (touch != null)
            touch.enabled = !locked;
    }

    void OnMouseUpAsButton()
    {
        OnPointerClick(null);
    }
}
