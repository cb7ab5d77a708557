/*
 * Runs a three-herb cutting task inside a popup. A looping hand hint shows the player where to go,
 * and each herb that arrives is moved to a set point. A knife then slides in, and a button click
 * plays the cut and sends the pieces into a bowl. Control passes from OnShow to OnHerbHover, then
 * ShowKnife, then OnKnifeClick, with each stage started from a DOTween or armature completion
 * callback. currentHerb and herbCount are the shared state: currentHerb holds off a second herb
 * while one is in progress, and herbCount reaching 3 starts OnFinished, which closes the popup and
 * reports completion.
 */
using Bone2D;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HerbPopup : BasePopUp
{
    public Armature cutArmature;

    public Slot[] cutSlots;

    public Transform[] pos;

    [Space()]
    public RectTransform knifeTool;

    public Button knifeButton;

    [Space()]
    public Transform bowl;

    public Transform[] bowlHerbs;

    public Transform knife;

    public Image[] herbStyle;

    [Space()]
    public Transform handTip;

    public Transform clickTip;

    public Transform startTarget;

    public Transform endTarget;

    public ParticleSystem toolParticle;

    public GameObject tip;
    [Space()]
    public Transform target;

    /// <summary>
    /// Kept so that each show or hide can kill the running hint loop before starting a new one or
    /// hiding the hint.
    /// </summary>
    Sequence m_HandTipQue;

    Transform currentHerb;

    int herbCount;
    /// <summary>
    /// Set after the first knife entry, so the voice line plays only once across all herbs.
    /// </summary>
    bool knifeAudio;
    /// <summary>
    /// Set only by OnFinished; Close checks it to decide whether to report completion.
    /// </summary>
    bool finished;
    public void OnHerbHover(CollisionTriggerTool tool)
    {
        // Ignores further herbs while one is being cut. After OnKnifeClick destroys the herb,
        // Unity makes the destroyed reference compare equal to null, which opens this gate for the
        // next herb.
        if (currentHerb != null)
        {
            return;
        }

        tip.gameObject.SetActive(false);
        BlockLayer.Show("BlockLayer2");
        // The sprite is stored before the count rises, so the first herb fills slot 0, the second
        // slot 1, and so on.
        herbStyle[herbCount].sprite = tool.GetComponent<Image>().sprite;
        herbStyle[herbCount].SetNativeSize();
        herbCount++;
        // The hint is only needed until the first herb arrives.
        if(herbCount == 1)
        {
            HideHandTip();
        }



        currentHerb = tool.transform;
        tool.SetDragEnable(false);
        tool.drager.releaseAutoBack = false;
        // The herb number is parsed from the object's name starting at its ninth character and
        // made zero-based. A name ending in "2" gives index 1, which picks the move target, the
        // cut-slot display and later the bowl herb.
        int herbIndex = int.Parse(currentHerb.gameObject.name.Substring(8)) - 1;
        tool.transform.DOMove(pos[herbIndex].position, 0.3f).OnComplete(() =>
        {
            BlockLayer.Remove(0);
            // All three cut slots show the same herb's pieces.
            cutSlots[0].displayIndex = herbIndex;
            cutSlots[1].displayIndex = herbIndex;
            cutSlots[2].displayIndex = herbIndex;
            ShowKnife();
        });
    }

    public void OnKnifeClick()
    {
        BlockLayer.Show("BlockLayer2");
        clickTip.gameObject.SetActive(false);
        knifeButton.gameObject.SetActive(false);
        AudioManager.Instance.PlaySoundEffect("Sounds/LV3/cut");
        AudioManager.Instance.PlaySoundEffect("Sounds/LV3/cut", 1, 0.5f);
        // Animation 1 is the cut; everything inside runs only when it completes.
        cutArmature.PlayAnimationByIndex(1, delegate
        {
            knife.gameObject.SetActive(false);
            // Read again from the name before Destroy is requested on the herb.
            int herbIndex = int.Parse(currentHerb.gameObject.name.Substring(8)) - 1;
            GameObject.Destroy(currentHerb.gameObject);
            knifeTool.gameObject.SetActive(true);
            knifeTool.GetComponent<Image>().DOFade(0, 1f);
            knifeTool.DOAnchorPosX(460, 1f).OnComplete(() =>
            {
                knifeTool.gameObject.SetActive(false);
            });
            cutSlots[0].transform.GetChild(herbIndex).DOScale(Vector3.one * 0.001f, 1f);
            cutSlots[1].transform.GetChild(herbIndex).DOScale(Vector3.one * 0.001f, 1f);
            cutSlots[2].transform.GetChild(herbIndex).DOScale(Vector3.one * 0.001f, 1f);
            cutSlots[0].transform.GetChild(herbIndex).DOJump(bowl.position, 1, 1, 1);
            cutSlots[1].transform.GetChild(herbIndex).DOJump(bowl.position, 1, 1, 1);
            // Only the third jump has a callback; all three use the same 1 s duration, so they
            // land together.
            cutSlots[2].transform.GetChild(herbIndex).DOJump(bowl.position, 1, 1, 1).OnComplete(() =>
            {
                bowlHerbs[herbIndex].gameObject.SetActive(true);
                cutSlots[0].transform.GetChild(herbIndex).gameObject.SetActive(false);
                cutSlots[1].transform.GetChild(herbIndex).gameObject.SetActive(false);
                cutSlots[2].transform.GetChild(herbIndex).gameObject.SetActive(false);
                toolParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                BlockLayer.Remove(0);
                // Returns the armature to animation 0 and then shrinks it to zero, undoing the
                // 100x scale set in ShowKnife.
                cutArmature.PlayAnimationByIndex(0, delegate
                  {
                      cutArmature.transform.localScale = Vector3.zero;
                  }, 0);
                if (herbCount == 3)
                {
                    tip.gameObject.SetActive(false);
                    StartCoroutine(OnFinished());
                }
                });
        });
    }

    void ShowKnife()
    {
        BlockLayer.Show("BlockLayer2");
        knifeTool.gameObject.SetActive(true);
        knifeTool.GetComponent<Image>().DOFade(1, 1f);
        // Slides to x 129 while fading in over the same second; the knife button appears only
        // after this finishes.
        knifeTool.DOAnchorPosX(129, 1f).OnComplete(() =>
        {
            if (!knifeAudio)
            {
                AudioManager.Instance.PlaySoundEffect("Vo/62");
            }
            knifeAudio = true;
            // Scaling from zero to 100 makes the cut armature visible; the dragged herb is hidden
            // because the armature's slots now show it.
            cutArmature.transform.localScale = Vector3.one * 100f;
            knife.gameObject.SetActive(true);
            knifeTool.gameObject.SetActive(false);
            currentHerb.gameObject.SetActive(false);
            knifeButton.gameObject.SetActive(true);
            clickTip.gameObject.SetActive(true);
            BlockLayer.Remove();
        });
    }
    public void HideHandTip()
    {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(false);
    }


    public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
    {
        m_HandTipQue.Kill(false);
        handTip.gameObject.SetActive(true);
        handTip.GetComponentInChildren<Image>().color = Color.white;
        handTip.position = startPos;
        // Moved last among its siblings so it draws over the other UI.
        handTip.transform.SetAsLastSibling();
        m_HandTipQue = DOTween.Sequence();
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
        m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
        m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
        m_HandTipQue.AppendInterval(0.2f);
        // Loops forever (-1). One cycle lasts 0.2 + during + 0.2 + 0.2 s, for example 2.6 s with
        // the 2 s that OnShow passes.
        m_HandTipQue.SetLoops(-1);
        m_HandTipQue.Play();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        ShowHandTip(startTarget.position, endTarget.position, 2);
        AudioManager.Instance.PlaySoundEffect("Vo/61");
    }

    IEnumerator OnFinished()
    {
        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(1.5f);
        // Set before Close so the override sees it and reports the herb step as done.
        finished = true;
        Close();
        BlockLayer.Remove();
    }

    public override void Close()
    {
        scaleCenter = null;
        base.Close();
        // Closing before all three herbs are cut skips the report.
        if (finished)
        {
            Level3.LevelPageManager.Instance.gameViewController.OnHerbDone(this);
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
    }

}
