/*
 * Runs a two-step rope-and-flag activity inside a popup. On show, the rope assembly slides in and
 * the player drags the left handle onto its set point. The right handle is then freed and dragged
 * to its own point while a coroutine keeps the rope aimed at it. Once both ends are fixed, the
 * flags fade in; the player taps a flag and then picks a sprite for it. After five different flags
 * have sprites, the close button changes, and closing hands the chosen sprites to the game view
 * controller.
 */
using DG.Tweening;
using Level1;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlagPopup : BasePopUp
{
    /// <summary>
    /// Maps a flag index to the sprite chosen for it; its count of distinct keys is the completion
    /// test in OnFlagSelect.
    /// </summary>
    private Dictionary<int, Sprite> flagDic = new Dictionary<int, Sprite>();
    public Transform ropeLeftHandle;
    public Transform ropeRightHandle;
    public Transform rope;
    public Transform leftSet;
    public Transform rightSet;
    public Transform content;
    public Transform rightCollider;
    public Transform flag;
    public List<Transform> flags;
    public UITouchScale closeBtn;
    public RectTransform bottomUI;
    public RectTransform secondContent;
    public RectTransform flagIconBar;
    public Sprite[] flagSprites;
    public RectTransform shadow;
    public ToggleGroup toggleGroup;
    /// <summary>
    /// Copy of flags with painted ones removed, so the click tip can move to the first flag not yet
    /// painted.
    /// </summary>
    List<Transform> tempFlags;
    /// <summary>
    /// Stays -1 until the first flag tap; OnFlagSelect ignores selections until then.
    /// </summary>
    private int currentFlagIndex = -1;
    private bool isFinish = false;
    private Coroutine ropeFollowCoroutine;

    protected override void OnShow()
    {
        base.OnShow();

        tempFlags = new List<Transform>(flags);

        ropeLeftHandle.gameObject.SetActive(true);
        ropeRightHandle.gameObject.SetActive(true);
        rope.gameObject.SetActive(true);
        // Any drag on the left handle hides the hand tip.
        ropeLeftHandle.GetComponent<UGUIDrag>().OnDragAction += ToolStart;
        ropeRightHandle.GetComponent<CollisionTriggerTool>().SetDragEnable(false);

        // Nesting the rope under the left handle, and the right handle under the rope, makes the
        // whole assembly follow the left handle while the right handle's drag is disabled.
        rope.SetParent(ropeLeftHandle);
        ropeRightHandle.SetParent(rope);

        // The block layer is shown here and removed when the slide-in tween completes.
        BlockLayer.Show("BlockLayer2");
        ropeLeftHandle.GetComponent<RectTransform>().DOAnchorPosY(-350, 1).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BlockLayer.Remove();
            AudioManager.Instance.PlaySoundEffect("Vo/14");

            LevelPageManager.Instance.uiController.ShowHandTip(ropeLeftHandle.position, leftSet.position);
        });
    }

    private void ToolStart(UGUIDrag drager, UnityEngine.EventSystems.PointerEventData eventData)
    {
        LevelPageManager.Instance.uiController.HideHandTip();
    }

    /// <summary>
    /// Called when the left handle reaches its collider. It snaps the handle there, hides the
    /// collider's first child and then hands control to the right handle.
    /// </summary>
    public void OnLeftHandleHover(CollisionTriggerTool tool)
    {
        BlockLayer.Show("BlockLayer2");
        tool.SetDragEnable(false);
        tool.currentCollider.transform.GetChild(0).gameObject.SetActive(false);
        // SetRelative moves the tool by this difference, so its trigger point lands on the
        // collider. With the collider at (5,0) and the trigger at (4,1), the tool moves by (1,-1).
        tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.position, 0.3f).SetRelative().OnComplete(() =>
        {
            LevelPageManager.Instance.gameViewController.PlaySmallParticle(tool.transform.position);
            LevelPageManager.Instance.uiController.ShowHandTip(ropeRightHandle.position, rightSet.position);
            ropeRightHandle.GetComponent<UGUIDrag>().OnDragAction += ToolStart;
            // Moving the right handle out from under the rope lets it be dragged on its own, while
            // the rope stays attached to the left handle.
            ropeRightHandle.SetParent(content);
            ropeRightHandle.GetComponent<CollisionTriggerTool>().SetDragEnable(true);
            rightCollider.gameObject.SetActive(true);

            ropeFollowCoroutine = StartCoroutine(RopeFollow());
            BlockLayer.Remove();
        });
    }

    IEnumerator RopeFollow()
    {
        // The rope is detached before the first LookAt so it keeps its world pose while the handle
        // turns; after it is reattached, it turns with the handle.
        rope.SetParent(content);
        ropeLeftHandle.LookAt(ropeRightHandle);
        rope.SetParent(ropeLeftHandle);
        while (true)
        {
            // Re-aims the left handle, and so the rope, at the right handle every physics step
            // until OnRightCollider stops this coroutine.
            yield return new WaitForFixedUpdate();
            ropeLeftHandle.LookAt(ropeRightHandle);
        }
    }

    /// <summary>
    /// Same snapping as OnLeftHandleHover, for the right handle onto rightSet; it then stops the
    /// rope tracking and reveals the flags.
    /// </summary>
    public void OnRightCollider()
    {
        BlockLayer.Show("BlockLayer2");
        rightCollider.gameObject.SetActive(false);
        ropeRightHandle.GetComponent<CollisionTriggerTool>().SetDragEnable(false);
        rightSet.GetChild(0).gameObject.SetActive(false);
        ropeRightHandle.transform.DOMove(rightSet.position - ropeRightHandle.GetComponent<CollisionTriggerTool>().drager.triggerPos.position, 0.3f).SetRelative().OnComplete(() =>
        {
            LevelPageManager.Instance.gameViewController.PlaySmallParticle(ropeRightHandle.transform.position);
            if (ropeFollowCoroutine != null)
                StopCoroutine(ropeFollowCoroutine);
            ShowFlag();
            BlockLayer.Remove();
        });
    }

    private void ShowFlag()
    {
        flag.gameObject.SetActive(true);
        // This loop variable hides the flag field. Every Image under the flag, including its own
        // if present, starts transparent and fades to half alpha.
        foreach (Image flag in flag.GetComponentsInChildren<Image>())
        {
            flag.color = Color.clear;
            flag.DOFade(0.5f, 0.7f);
        }
        StartCoroutine(DelayFlagClickTip());
    }

    IEnumerator DelayFlagClickTip()
    {
        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(0.8f);
        AudioManager.Instance.PlaySoundEffect("Vo/15");

        // Points the click tip at the first flag in the list.
        LevelPageManager.Instance.uiController.handClickTip.transform.position = flags[0].position;
        LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
        LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
        BlockLayer.Remove();
    }

    public void OnFlagClick(GameObject go)
    {
        toggleGroup.SetAllTogglesOff();
        // Only the first tap slides up the bottom UI and the icon bar; later taps just move the
        // selection shadow.
        if (currentFlagIndex == -1)
        {
            BlockLayer.Show("BlockLayer2");
            bottomUI.gameObject.SetActive(true);
            bottomUI.DOAnchorPosY(-300, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                flagIconBar.DOAnchorPosX(0, 0.7f).SetDelay(0.1f).SetEase(Ease.Linear);
                BlockLayer.Remove();
            });
        }
        LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);

        // The characters of the object's name from index 4 onward must parse as a number, counted
        // from 1. A value of 3 selects flags[2].
        currentFlagIndex = int.Parse(go.name.Substring(4)) - 1;
        shadow.gameObject.SetActive(true);
        // Reparents the shadow to the tapped flag and resets its local transform so it overlays
        // that flag exactly.
        shadow.SetParent(flags[currentFlagIndex].transform);
        shadow.localScale = Vector3.one;
        shadow.localPosition = Vector3.zero;
        shadow.localEulerAngles = Vector3.zero;
    }

    public void OnFlagSelect(GameObject go)
    {
        if (currentFlagIndex == -1)
            return;
        Image currentFlag = flags[currentFlagIndex].GetComponent<Image>();
        // The picker's name from index 5 onward gives a sprite number counted from 1.
        currentFlag.sprite = flagSprites[int.Parse(go.name.Substring(5)) - 1];

        // Removing a flag that is already painted leaves the list unchanged, so repainting doesn't
        // move the tip.
        tempFlags.Remove(flags[currentFlagIndex]);
        if (tempFlags.Count > 0)
        {
            LevelPageManager.Instance.uiController.handClickTip.transform.position = tempFlags[0].position;
            LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
        }

        LevelPageManager.Instance.gameViewController.PlaySmallParticle(flags[currentFlagIndex].position);
        // A new index also sets the flag to opaque white; a repaint only replaces the stored
        // sprite, so the count grows once per flag.
        if (!flagDic.ContainsKey(currentFlagIndex))
        {
            currentFlag.color = Color.white;
            flagDic.Add(currentFlagIndex, currentFlag.sprite);
        }
        else
        {
            flagDic[currentFlagIndex] = currentFlag.sprite;
        }
        // Five distinct painted flags finish the task.
        if (flagDic.Count == 5)
        {
            LevelPageManager.Instance.PlayRandomSoundImmediately();
            ShowCompleteBtn();
        }
        else
        {
            LevelPageManager.Instance.PlayRandomSound();
        }
    }

    private void ShowCompleteBtn()
    {
        isFinish = true;
        // Switches the close button to its second sprite frame and plays its animation to mark
        // completion.
        closeBtn.GetComponent<DisplaySpriteFrames>().displayIndex = 1;
        closeBtn.Anim();
    }


    public override void Close()
    {
        LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
        LevelPageManager.Instance.uiController.HideHandTip();
        if (isFinish)
        {
            // When the task is finished, scaleCenter is set to the game view's rope before
            // base.Close runs.
            scaleCenter = LevelPageManager.Instance.gameViewController.rope;
        }
        base.Close();
    }

    protected override void OnClose()
    {
        // The chosen sprites are reported only when all five flags were painted.
        if (isFinish)
        {
            LevelPageManager.Instance.gameViewController.OnFlagDone(flagDic);
        }
    }

    protected override void OnUnlockContents()
    {
        // Passes every RectTransform under secondContent, secondContent included, to
        // UnlockToolIcons.
        foreach (RectTransform go in secondContent.GetComponentsInChildren<RectTransform>())
        {
            UnlockToolIcons(go);
        }
    }
}
