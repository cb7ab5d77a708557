/*
 * Runs a trimming activity in a popup: scissors slide in, and each piece under `other` that the
 * scissors touch spins, falls, fades and is destroyed. When no pieces remain, the scissors slide
 * out and the popup closes. Closing moves mainFlower back under the scene Canvas and reports it
 * with flowerIndex to the game view controller.
 */
using DG.Tweening;
using Level1;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FlowerPopup : BasePopUp
{
    public RectTransform scissorsTool;
    public Transform other;
    public Transform mainFlower;
    /// <summary>
    /// Set for one second after each cut, so overlapping hovers don't cut several pieces at once.
    /// </summary>
    private bool disable;
    [HideInInspector]
    public int flowerIndex;

    protected override void OnShow()
    {
        base.OnShow();

        BlockLayer.Show("BlockLayer2");
        scissorsTool.gameObject.SetActive(true);

        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
        scissorsTool.DOAnchorPosX(180, 0.6f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            // The shared audio13Once flag on the game view controller limits this voice line to
            // the first time any such popup opens.
            if (!LevelPageManager.Instance.gameViewController.audio13Once)
            {
                LevelPageManager.Instance.gameViewController.audio13Once = true;
                AudioManager.Instance.PlaySoundEffect("Vo/13");
            }

            LevelPageManager.Instance.uiController.ShowHandTip(scissorsTool.transform.position, other.transform.GetChild(0).position, 0.7f);
            scissorsTool.GetComponent<UGUIDrag>().OnDragAction += ToolStart;
            BlockLayer.Remove();
        });
    }

    private void ToolStart(UGUIDrag drager, UnityEngine.EventSystems.PointerEventData eventData)
    {
        LevelPageManager.Instance.uiController.HideHandTip();
    }

    public void OnScissorsToolHover(CollisionTriggerTool tool)
    {
        // A piece whose collider name contains "last" can't be cut while other pieces, including
        // ones still falling, remain under `other`.
        if (disable||tool.currentCollider.name.Contains("last")&&other.childCount>1)
            return;
        disable = true;
        StartCoroutine(DelayEnable());

        Transform currentOther = tool.currentCollider.transform;
        // Removing the collider stops this piece from firing the hover again while it animates.
        Destroy(currentOther.gameObject.GetComponent<CircleCollider2D>());

        LevelPageManager.Instance.gameViewController.PlaySmallParticle(currentOther.position);

        currentOther.DOLocalRotate(new Vector3(0, 0, 720), 1, RotateMode.FastBeyond360);
        currentOther.GetComponent<RectTransform>().DOAnchorPosY(-600, 1.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            // Detaching the piece before Destroy lowers other.childCount right away, so the check
            // below sees the true count.
            currentOther.SetParent(null);
            Destroy(currentOther.gameObject);
            if (other.childCount == 0)
            {
                BlockLayer.Show("BlockLayer2");
                LevelPageManager.Instance.PlayRandomSoundImmediately();
                scissorsTool.GetComponent<CollisionTriggerTool>().SetDragEnable(false);
                scissorsTool.GetComponent<CollisionTriggerTool>().StopSounds();
                AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
                scissorsTool.DOAnchorPosX(600, 0.6f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    Close();
                    scissorsTool.gameObject.SetActive(false);
                    BlockLayer.Remove();
                });
            }
        });
        // The fade starts halfway through the 1.5 s fall.
        currentOther.GetComponent<Image>().DOFade(0.3f, 1f).SetDelay(0.5f);
    }

    IEnumerator DelayEnable()
    {
        yield return new WaitForSeconds(1);
        disable = false;
    }

    public override void Close()
    {
        base.Close();
        // The flower is moved out from under the popup before the game view controller receives
        // it.
        mainFlower.SetParent(GameObject.Find("Canvas").transform);
        LevelPageManager.Instance.gameViewController.OnFlowerTrimDone(mainFlower, flowerIndex);
    }
}
