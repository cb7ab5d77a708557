/*
 * Pressing tweens the local scale to 90% of a base scale captured on first use, and releasing
 * tweens it back to that base. A tap raises onTouchClick unless UGUIDrag ignores the pointer, and
 * this still happens when animable is false.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// A UI button that shrinks while pressed and raises onTouchClick when tapped.
public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public bool animable = true;
    public UnityEvent onTouchClick = new UnityEvent();

    private Vector3 m_scale;
    private bool m_cached;

    private Vector3 BaseScale
    {
        get
        {
            if (!m_cached)
            {
                // A zero scale on first read is taken as one, so the base can never be zero, which
                // would keep the press and bounce tweens invisible.
                m_scale = transform.localScale == Vector3.zero ? Vector3.one : transform.localScale;
                m_cached = true;
            }
            return m_scale;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!animable) return;
        transform.DOKill();
        transform.DOScale(BaseScale * 0.9f, 0.1f);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!animable) return;
        transform.DOKill();
        transform.DOScale(BaseScale, 0.1f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!UGUIDrag.IgnoresPointer(this)) onTouchClick.Invoke();
    }

    // attention bounce
    public void Anim()
    {
        Vector3 s = BaseScale;
        transform.DOKill();
        transform.localScale = s;
        Sequence q = DOTween.Sequence();
        q.Append(transform.DOScale(s * 1.2f, 0.2f).SetEase(Ease.OutSine));
        q.Append(transform.DOScale(s, 0.3f).SetEase(Ease.OutBack));
        // Two loops of 0.2 + 0.3 s make the bounce last one second. SetTarget ties the sequence to
        // the transform, so a later DOKill on the transform also stops the bounce.
        q.SetLoops(2, LoopType.Restart);
        q.SetTarget(transform);
    }
}
