/*
 * Drives a UI progress bar from a value clamped to 0..1. Each assignment tweens the bar's x
 * position and resizes the fill rect over 0.15 seconds, and restarts the lights sweep once it has
 * reached the right end.
 */
using DG.Tweening;
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    public RectTransform bar;

    public RectTransform lights;

    public RectTransform probar;

    private float m_Progress;

    public float progress
    {
        get { return m_Progress; }
        set
        {
            m_Progress = value;
            m_Progress = Mathf.Clamp01(m_Progress);

            // The sweep restarts only near its end (x at least 269). It snaps to -270 and then
            // moves to 270 over 0.5 seconds after a 1 second delay.
            if (lights.anchoredPosition.x >= Light_POS - 1)
            {
                lights.DOKill();
                lights.anchoredPosition = new Vector2(-Light_POS, lights.anchoredPosition.y);
                lights.DOAnchorPosX(Light_POS, 0.5f).SetDelay(1f);
            }

            bar.DOKill();
            bar.DOAnchorPosX(BAR_POS * m_Progress, 0.15f);

            // Below halfway, 15 is added to the width, and above halfway it is not. For example,
            // 0.5 gives 198.5, which becomes 183.5, and 0.04 gives 29.68, which is clamped to 30.
            float barRang = MAX_pro * m_Progress + (MIN_Pro / 2);
            
            if (barRang > MAX_pro / 2)
            {
                barRang = barRang - (MIN_Pro / 2);
            }
            
            Vector2 proSize = new Vector2(Mathf.Clamp(barRang, MIN_Pro, MAX_pro), probar.sizeDelta.y);
            probar.DOSizeDelta(proSize, 0.15f);
        }
    }

    private const float Light_POS = 270f;

    private const float BAR_POS = 335f;

    private const float MIN_Pro = 30f;

    private const float MAX_pro = 367f;
}
