/*
 * Plays a logo voice clip and a hit sound on click, and squashes then stretches the transform
 * around the base scale m_sc before restoring it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class LogoController : MonoBehaviour, IPointerClickHandler {
    float m_sc;

    void Start () {
        m_sc = 1;
    }

    public void OnPointerClick (PointerEventData eventData) {
        // Disabling the behaviour stops the event system from delivering more clicks until
        // OnComplete re-enables it, so repeated taps cannot stack tweens.
        enabled = false;
        AudioManager.Instance.PlayMusic ("Home/femalelogo0011", 1f, false, true);

        Sequence seq = DOTween.Sequence ();
        seq.Append (transform.DOScale (new Vector3 (m_sc + 0.05f, m_sc - 0.05f, 1), 0.15f));
        seq.Append (transform.DOScale (new Vector3 (m_sc - 0.05f, m_sc + 0.05f, 1), 0.2f));
        seq.Append (transform.DOScale (new Vector3 (m_sc, m_sc, 1), 0.15f));
        seq.Play ();
        seq.OnComplete (() => {
            enabled = true;
        });
        AudioManager.Instance.PlaySoundEffect ("Home/logohit", 1, 0f);
    }
}
