/*
 * While enabled, subscribes to event_unlock_content and calls Unlock(false) on each direct child
 * carrying a ToolIconButton; children without one are skipped and deeper descendants are not
 * visited.
 */
using UnityEngine;

public class UnlockToolIconList : MonoBehaviour
{
    void Start()
    {

    }

    void OnEnable()
    {
        Messenger.AddListener("event_unlock_content", OnUnlockContents);
    }
    void OnDisable()
    {
        Messenger.RemoveListener("event_unlock_content", OnUnlockContents);
    }
    void OnUnlockContents()
    {
        for (int index = 0; index < transform.childCount; index++)
        {
            Transform t = transform.GetChild(index);
            ToolIconButton icon = t.GetComponent<ToolIconButton>();
            if (icon != null)
            {
                icon.Unlock(false);
            }
        }
    }
}
