using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// A handle turned by dragging around its pivot; completes after targetAngle degrees of turning.
public class UGUIRotater : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public float targetAngle = 720f;
    public string progressKey = "MachineCoffee";
    public UnityEvent onBeginDrag = new UnityEvent();
    public UnityEvent onEndDrag = new UnityEvent();
    public UnityEvent onComplete = new UnityEvent();

    private float m_lastAngle;
    private float m_turned;
    private bool m_done;

    private float PointerAngle(PointerEventData e)
    {
        Vector3 d = UGUIDrag.PointerWorld(e) - transform.position;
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
        if (delta > 180f) delta -= 360f;
        if (delta < -180f) delta += 360f;
        m_lastAngle = a;
        transform.localEulerAngles = transform.localEulerAngles + new Vector3(0f, 0f, delta);
        m_turned += Mathf.Abs(delta);
        Messenger.DispatchEvent<string, float>(ProgressIndicator.EVENT_SET_PROGRESS, progressKey, Mathf.Min(1f, m_turned / targetAngle));
        if (m_turned >= targetAngle)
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
