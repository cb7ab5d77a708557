/*
 * While enabled, listens on the Messenger event named by unlockEventName and, when it fires, calls
 * Unlock(false) on each direct child that has a SpriteTouchLock; deeper descendants are not
 * visited, and a disabled list misses events.
 */
using UnityEngine;

public class UnlockSpriteLockList : MonoBehaviour
{
    public string unlockEventName = "event_unlock_level";

    void Start()
    {

    }

    void OnEnable()
    {
        Messenger.AddListener(unlockEventName, OnUnlockEvent);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(unlockEventName, OnUnlockEvent);
    }
    void OnUnlockEvent()
    {
        for (int index = 0; index < transform.childCount; index++)
        {
            Transform t = transform.GetChild(index);
            SpriteTouchLock icon = t.GetComponent<SpriteTouchLock>();
            if (icon != null)
            {
                icon.Unlock(false);
            }
        }
    }
}
