/*
 * Turns this object about its own position while the pointer is dragged around it, adding up the
 * signed angle swept. Each drag step sends the absolute total divided by 720 degrees as the
 * "MachineCoffee" progress. Reaching 720 fires onComplete once, and every later drag call returns
 * at once.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// A handle turned by dragging around its pivot; completes after two turns, filling the "MachineCoffee" bar.
public class UGUIRotater : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    const float TargetAngle = 720f;
    public UnityEvent onBeginDrag = new UnityEvent();
    public UnityEvent onEndDrag = new UnityEvent();
    public UnityEvent onComplete = new UnityEvent();

    private float m_lastAngle;
    private float m_turned;
    private bool m_done;

    private float PointerAngle(PointerEventData e)
    {
        Vector3 d = UGUIDrag.PointerWorld(e.position) - transform.position;
        return (float)(Math.Atan2(d.y, d.x) * 180.0 / Math.PI);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_done) return;
        m_lastAngle = PointerAngle(eventData);
        onBeginDrag.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (m_done) return;
        float a = PointerAngle(eventData);
        float delta = a - m_lastAngle;
        // Wraps the step into the range -180 to 180 so that crossing the atan2 seam counts as a
        // small turn: going from 170 to -170 gives a raw -340, which becomes +20.
        if (delta > 180f) delta -= 360f;
        if (delta < -180f) delta += 360f;
        m_lastAngle = a;
        transform.localEulerAngles = transform.localEulerAngles + new Vector3(0f, 0f, delta);
        m_turned += delta;
        // Progress uses the absolute total, so turning either way fills the bar and turning back
        // empties it. For example, 360 then -180 gives 180 / 720 = 0.25.
        Messenger.DispatchEvent<string, float>(ProgressIndicator.EVENT_SET_PROGRESS, "MachineCoffee", Mathf.Min(1f, Mathf.Abs(m_turned) / TargetAngle));
        if (Mathf.Abs(m_turned) >= TargetAngle)
        {
            m_done = true;
            onComplete.Invoke();
        }
    }

    // after completion the end of the drag is not reported (onComplete takes over)
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!m_done) onEndDrag.Invoke();
    }
}
