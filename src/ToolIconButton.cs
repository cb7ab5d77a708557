using UnityEngine.UI;

// A lockable icon of the option bars: while locked its button does nothing and a tap offers the unlock.
public class ToolIconButton : BaseTool
{
    protected override bool IsUnlocked()
    {
        return UnlockManager.instance.GetSideIconUnlockStatus(this);
    }

    protected override void SaveUnlock()
    {
        UnlockManager.instance.SaveSideIconUnlock(this);
    }

    protected override void OnLocked(bool locked)
    {
        Selectable button = GetComponent<Selectable>();
        if (button != null)
            button.interactable = !locked;
    }
}
