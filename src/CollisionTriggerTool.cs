/*
 * Tracks a dragged tool against a list of target colliders. OnDragMove tests the drag's trigger
 * point against the remaining targets; on a hit it records the first match as currentCollider,
 * starts the looping drag sound once and raises onHover, and on a miss it stops the sound. Callers
 * remove finished targets with RemoveCurrentCollider and get a callback when none remain. The drag
 * sound is played as music by path and is stopped by that path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class CollisionTriggerToolEvent : UnityEvent<CollisionTriggerTool> { }

// A dragged tool (on a UGUIDrag) that reports while its trigger point is over one of its target colliders.
public class CollisionTriggerTool : MonoBehaviour
{
    public Collider2D[] targets;
    // looped while the tool is over a target
    public string dragSound;
    // progress bar shown when a drag starts (on progress when set, else on the indicator under "Canvas")
    public string progressKey;
    public ProgressIndicator progress;
    public CollisionTriggerToolEvent onHover = new CollisionTriggerToolEvent();
    public CollisionTriggerToolEvent onClick = new CollisionTriggerToolEvent();
    [HideInInspector]
    public Collider2D currentCollider;

    private UGUIDrag m_drager;
    private List<Collider2D> m_targets;
    private bool m_soundOn;

    public UGUIDrag drager
    {
        get
        {
            if (m_drager == null) m_drager = GetComponent<UGUIDrag>();
            return m_drager;
        }
    }

    // targets not removed yet (destroyed colliders drop out)
    private List<Collider2D> Remaining
    {
        get
        {
            // The list is built from targets on first use, so later changes to targets are not
            // seen.
            if (m_targets == null) m_targets = new List<Collider2D>(targets ?? new Collider2D[0]);
            // Destroyed colliders compare equal to null in Unity, so they drop out on every read.
            m_targets.RemoveAll(c => c == null);
            return m_targets;
        }
    }

    public int targetColliderCount
    {
        get { return Remaining.Count; }
    }

    public void SetDragEnable(bool enable = true)
    {
        drager.canDrag = enable;
        if (!enable)
        {
            // Turning dragging off also cancels the drag in progress and silences the drag sound.
            drager.Cancel();
            StopSounds();
        }
    }

    public void RemoveCurrentCollider(Action onAllRemoved = null, bool disableCollider = false)
    {
        if (currentCollider == null) return;
        if (disableCollider) currentCollider.enabled = false;
        // The callback fires only on the removal that empties the list; nothing fires if the
        // collider had already been removed.
        if (Remaining.Remove(currentCollider) && m_targets.Count == 0 && onAllRemoved != null)
            onAllRemoved();
    }

    public void StopSounds()
    {
        if (!m_soundOn) return;
        m_soundOn = false;
        AudioManager.Instance.StopMusicByPath(dragSound);
    }

    internal void OnTap()
    {
        UIToolCompleteCheck check = GetComponent<UIToolCompleteCheck>();
        if (check != null && !check.CanClick) return;
        onClick.Invoke(this);
    }

    internal void OnDragBegin()
    {
        if (string.IsNullOrEmpty(progressKey)) return;
        if (progress == null)
        {
            GameObject canvas = GameObject.Find("Canvas");
            // Searches inactive children too, and keeps the indicator it finds for later drags.
            if (canvas != null) progress = canvas.GetComponentInChildren<ProgressIndicator>(true);
        }
        if (progress != null) progress.showProgress(progressKey);
    }

    internal void OnDragMove()
    {
        Vector2 p = drager.triggerPos.position;
        Collider2D hit = null;
        foreach (Collider2D c in Remaining)
        {
            // Disabled or inactive targets never match; when targets overlap, the first one in
            // list order wins.
            if (c.enabled && c.gameObject.activeInHierarchy && c.OverlapPoint(p))
            {
                hit = c;
                break;
            }
        }
        if (hit == null)
        {
            StopSounds();
            return;
        }
        // currentCollider keeps the last hit after the tool leaves every target.
        currentCollider = hit;
        // m_soundOn keeps the sound from restarting on each move, since PlayMusic restarts its
        // source.
        if (!m_soundOn && !string.IsNullOrEmpty(dragSound))
        {
            m_soundOn = true;
            AudioManager.Instance.PlayMusic(dragSound);
        }
        onHover.Invoke(this);
    }

    void OnDisable()
    {
        // Disabling the tool stops a drag sound that is still looping.
        StopSounds();
    }
}
