/*
 * Makes a button step a ScrollRect. Each click plays a sound and, if the ScrollRect is set and
 * enabled, tweens its normalized position by 0.1 over 0.4 seconds in the way that direction
 * selects.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScrollButtonController : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Direction direction;
    public enum Direction
    {
        LeftBtn,
        RightBtn,
        TopBtn,
        DownBtn,
    }
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickBtn);
    }
    /// <summary>
    /// LeftBtn and TopBtn lower the normalized value, while RightBtn and DownBtn raise it. A click
    /// is skipped once the value is at or past the end it moves toward, though a step from 0.95
    /// still aims at 1.05. The sound plays even when no scroll happens.
    /// </summary>
    void OnClickBtn()
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        if (scrollRect && scrollRect.enabled)
        {
            if (direction == Direction.LeftBtn)
            {
                if (scrollRect.horizontalNormalizedPosition > 0)
                {
                    scrollRect.DOHorizontalNormalizedPos(scrollRect.horizontalNormalizedPosition - 0.1f, 0.4f);
                }
            }
            else if (direction == Direction.RightBtn)
            {
                if (scrollRect.horizontalNormalizedPosition < 1)
                {
                    scrollRect.DOHorizontalNormalizedPos(scrollRect.horizontalNormalizedPosition + 0.1f, 0.4f);
                }
            }
            else if (direction == Direction.TopBtn)
            {
                if (scrollRect.verticalNormalizedPosition > 0)
                {
                    scrollRect.DOVerticalNormalizedPos(scrollRect.verticalNormalizedPosition - 0.1f, 0.4f);
                }
            }
            else if (direction == Direction.DownBtn)
            {
                if (scrollRect.verticalNormalizedPosition < 1)
                {
                    scrollRect.DOVerticalNormalizedPos(scrollRect.verticalNormalizedPosition + 0.1f, 0.4f);
                }
            }
        }
    }
}
