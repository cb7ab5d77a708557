/*
 * Lets a UI tool follow the pointer in world space and then returns it to its place. Each accepted
 * drag first records the tool's parent and its local position, scale and rotation, and keeps the
 * grab offset while moving. On release, if releaseAutoBack is set, BackPosition reparents the tool
 * and tweens it back over backDuring seconds, refusing new drags until the move finishes. A press
 * released without any drag attempt counts as a tap on the CollisionTriggerTool, which also
 * receives drag begin and drag move calls.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Drags a UI tool with the pointer; BackPosition tweens it back to where the drag began.
public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public Transform triggerPos;
    public bool canDrag = true;
    public bool releaseAutoBack = true;
    public float backDuring = 0.5f;

    public event Action<UGUIDrag, PointerEventData> OnDragAction;
    public event Action<UGUIDrag> OnTweenOverAction;
    // raised whenever a tool starts being dragged (hides the drag hints)
    internal static event Action DragStarted;

    private Transform m_parent;
    private Vector3 m_pos, m_scale, m_euler, m_offset;
    private bool m_cached, m_pressed, m_moved, m_dragging;
    /// <summary>
    /// Time before which OnBeginDrag refuses to start a drag; -1 when no return tween is running.
    /// </summary>
    private float m_backUntil = -1f;
    private Tween m_backMove, m_backScale, m_backRotate;

    void Awake()
    {
        if (triggerPos == null) triggerPos = transform;
    }

    void Start()
    {
        if (!m_cached) Cache();
    }

    private void Cache()
    {
        m_parent = transform.parent;
        m_pos = transform.localPosition;
        m_scale = transform.localScale;
        m_euler = transform.localEulerAngles;
        m_cached = true;
    }

    // the event system skips graphics that are not raycast targets
    internal static bool IgnoresPointer(Component c)
    {
        Graphic g = c.GetComponent<Graphic>();
        return g != null && !g.raycastTarget;
    }

    // a screen point in the world (through the main camera, if any)
    internal static Vector3 PointerWorld(Vector3 p)
    {
        Camera cam = Camera.main;
        return cam != null ? cam.ScreenToWorldPoint(p) : p;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A graphic that is not a raycast target never counts as pressed, so it never produces a
        // tap.
        m_pressed = !IgnoresPointer(this);
        m_moved = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (m_pressed && !m_moved)
        {
            CollisionTriggerTool ctt = GetComponent<CollisionTriggerTool>();
            if (ctt != null) ctt.OnTap();
        }
        m_pressed = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Set before the checks, so a refused drag still cancels the tap on release.
        m_moved = true;
        UIToolCompleteCheck check = GetComponent<UIToolCompleteCheck>();
        if (!canDrag || Time.time < m_backUntil || IgnoresPointer(this) || (check != null && !check.touchEnable))
            return;
        // Recorded on every accepted drag, so BackPosition returns the tool to where this drag
        // began.
        Cache();
        m_offset = transform.position - PointerWorld(eventData.position);
        m_dragging = true;
        if (DragStarted != null) DragStarted();
        CollisionTriggerTool ctt = GetComponent<CollisionTriggerTool>();
        if (ctt != null) ctt.OnDragBegin();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!m_dragging) return;
        Vector3 p = PointerWorld(eventData.position) + m_offset;
        p.z = transform.position.z;
        transform.position = p;
        if (OnDragAction != null) OnDragAction(this, eventData);
        CollisionTriggerTool ctt = GetComponent<CollisionTriggerTool>();
        if (ctt != null && m_dragging) ctt.OnDragMove();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        CollisionTriggerTool ctt = GetComponent<CollisionTriggerTool>();
        // Sounds are stopped even when this drag was refused.
        if (ctt != null) ctt.StopSounds();
        if (!m_dragging) return;
        m_dragging = false;
        if (releaseAutoBack) BackPosition();
    }

    // stops following the pointer until the next drag (no going back on release)
    internal void Cancel()
    {
        // With the flag cleared, OnEndDrag returns before calling BackPosition.
        m_dragging = false;
    }

    public void BackPosition()
    {
        m_dragging = false;
        if (!m_cached) Cache();
        // Killing the running tweens keeps a second return from fighting the first.
        m_backMove.Kill();
        m_backScale.Kill();
        m_backRotate.Kill();
        // Keeps the world position while reparenting, so the tweens start where the tool is and
        // move it in the original parent's local space.
        transform.SetParent(m_parent, true);
        // For example, at 10 s with backDuring 0.5, new drags are refused until 10.5 s, or until
        // the move tween completes.
        m_backUntil = Time.time + backDuring;
        m_backScale = transform.DOScale(m_scale, backDuring);
        m_backRotate = transform.DOLocalRotate(m_euler, backDuring);
        m_backMove = transform.DOLocalMove(m_pos, backDuring).OnComplete(() =>
        {
            m_backUntil = -1f;
            if (OnTweenOverAction != null) OnTweenOverAction(this);
        });
    }
}
