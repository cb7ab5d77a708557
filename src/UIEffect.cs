using DG.Tweening;
using UnityEngine;

// Entrance animation of a UI element: shows it and pops it in from zero scale.
public class UIEffect : MonoBehaviour
{
    private Vector3 m_scale;
    private bool m_cached;

    public void show()
    {
        if (!m_cached)
        {
            m_scale = transform.localScale == Vector3.zero ? Vector3.one : transform.localScale;
            m_cached = true;
        }
        gameObject.SetActive(true);
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(m_scale, 0.5f).SetEase(Ease.OutBack);
    }
}
