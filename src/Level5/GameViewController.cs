/*
 * Runs a five-tool wound-care minigame: a start story, then tools dragged onto targets, each hover
 * callback animating its effect with DOTween. BlockLayer.Show and BlockLayer.Remove bracket each
 * animation so other input waits until it ends. The needle, ointment and band tools open a choice
 * bar with ShowSecondBar. They then go through hover, select, confirm and, for patches and
 * plasters, touch, sharing the target through currentPatch, currentWound and currentPlast, so
 * those calls must come in that order. Every tool ends in SetToolDone, which counts finished tools
 * and either starts the finish story or enables the next tool.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using Bone2D;
using DG;

namespace Level5
{
    /// <summary>
    /// Its public methods are entry points, called from tool hover events, choice-bar buttons and
    /// sprite touches.
    /// </summary>
    public class GameViewController : BaseView
    {
        /// <summary>
        /// When true, SetToolDone enables tools[completeCount] next, so the order of the tools
        /// array becomes the play order.
        /// </summary>
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder;
        [Space]
        public Transform container;
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        public Transform gaming;
        [Space]
        public UIToolCompleteCheck[] tools;
        public ProgressIndicator progress;
        [Header("#工具一 夹子")]
        public Transform trash;
        public Transform clipItem;
        [Header("#工具二 毛巾和棉签")]
        public Transform swabTool;
        [Header("#工具三 针线和补丁")]
        public Sprite[] patchSprites;
        public Transform[] wounds;
        [Header("#工具四 药膏")]
        public Transform oinmentTouch;
        public Slot oinmentSlot;
        public Armature oinmentArmature;
        [Header("工具五 创口贴")]
        public Sprite[] plastSprites;
        [Header("#结束动画")]
        public Armature shell;
        /// <summary>
        /// Rises by 0.00334 on each towel hover call and drives the "TowelTool" progress bar.
        /// </summary>
        float towelProgress;
        /// <summary>
        /// Rises by 0.002 on each swab hover call and drives the "SwabTool" progress bar.
        /// </summary>
        float swabProgress;
        /// <summary>
        /// Set by OnNeedleToolHover and read by OnPatchConfrim, so a patch must be hovered before
        /// it is confirmed.
        /// </summary>
        Transform currentPatch;
        /// <summary>
        /// Zero-based index into patchSprites, set by OnPatchSelect.
        /// </summary>
        int currentPatchIndex;
        /// <summary>
        /// Colliders of sewn patches not yet pulled off; they stay disabled until the needle has no
        /// targets left, and an empty list marks the needle tool done.
        /// </summary>
        List<Collider2D> patchList = new List<Collider2D>();
        Transform currentWound;
        SpriteRenderer currentPlast;
        /// <summary>
        /// Same role as patchList, but for plasters placed by the band tool.
        /// </summary>
        List<Collider2D> plastList = new List<Collider2D>();

        /// <summary>
        /// callBack must not be null, since it is invoked directly. The handler is attached after
        /// StartStory is called, so it needs OnStoryEnd to be raised later, not during that call.
        /// </summary>
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.0f);
            startStory.StartStory();
            startStory.OnStoryEnd += () =>
            {
                callBack.Invoke();
                ShowMainArmature();

            };
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        /// <summary>
        /// Reveals the gameplay root at full scale once the intro story ends.
        /// </summary>
        void ShowMainArmature()
        {
            gaming.localScale = Vector3.one;
            gaming.gameObject.SetActive(true);
        }

        /// <summary>
        /// Activates trans if needed and tweens it to pos, in local or world space depending on
        /// isLocalMove. Input is blocked until the tween ends, and callBack runs before the block
        /// is lifted.
        /// </summary>
        void ShowTransform(Transform trans, Vector3 pos, UnityEngine.Events.UnityAction callBack = null, float duration = 0.7F, bool isLocalMove = true, Ease ease = Ease.OutBack)
        {
            if (!trans.gameObject.activeSelf)
            {
                trans.gameObject.SetActive(true);
            }
            BlockLayer.Show("BlockLayer2");
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
            if (isLocalMove)
            {
                trans.DOLocalMove(pos, duration, false).SetEase(ease).OnComplete(() =>
                {
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }
                    BlockLayer.Remove();
                });
            }
            else
            {
                trans.DOMove(pos, duration, false).SetEase(ease).OnComplete(() =>
                {
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }
                    BlockLayer.Remove();
                });
            }
        }

        /// <summary>
        /// An inactive trans returns at once, with no tween, no callback and no block. Otherwise
        /// callBack runs at the end of the tween, before trans is deactivated and the block is
        /// lifted.
        /// </summary>
        void HideTransform(Transform trans, Vector3 pos, UnityEngine.Events.UnityAction callBack = null, float duration = 0.7F, bool isLocalMove = true, Ease ease = Ease.InBack)
        {
            if (!trans.gameObject.activeSelf)
            {
                return;
            }
            BlockLayer.Show("BlockLayer2");
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
            if (isLocalMove)
            {
                trans.DOLocalMove(pos, duration, false).SetEase(ease).OnComplete(() =>
                {
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }
                    trans.gameObject.SetActive(false);
                    BlockLayer.Remove();
                });
            }
            else
            {
                trans.DOMove(pos, duration, false).SetEase(ease).OnComplete(() =>
                {
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }
                    trans.gameObject.SetActive(false);
                    BlockLayer.Remove();
                });
            }
        }

        /// <summary>
        /// Tool 0 stays unusable until the lid is opened. The trash slides in to local x 1, keeping
        /// its y and z, and only then is the lid made clickable.
        /// </summary>
        public void ShowTrash()
        {
            tools[0].clickTool = false;
            tools[0].touchEnable = false;
            ShowTransform(trash, new Vector3(1, trash.localPosition.y, trash.localPosition.z), () =>
            {
                Transform trashLid = trash.Find("TrashLid");
                trashLid.GetComponent<SpriteTouch>().onClick.AddListener(() =>
                {
                    OpenTrash();
                    // Removing every listener after the first click makes the lid open only once.
                    trashLid.GetComponent<SpriteTouch>().onClick.RemoveAllListeners();
                });
                LevelPageManager.Instance.uiController.handClickTip.transform.position = trashLid.position;
                LevelPageManager.Instance.uiController.handClickTip.SetActive(true);
            });
        }

        /// <summary>
        /// Pairs with ShowTrash: the lid click lands here and hands control to the clip tool.
        /// </summary>
        void OpenTrash()
        {
            BlockLayer.Show("BlockLayer2");
            Transform trashLid = trash.Find("TrashLid");
            LevelPageManager.Instance.uiController.handClickTip.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("Sounds/LV5/opentrash");
            // One jump of height 1 over 0.7 s moves the lid to its open local position.
            trashLid.DOLocalJump(new Vector3(-1.96f, -0.46f, 3), 1, 1, .7f).OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Vo/92");
                // The drag hint and touchEnable are set only after the lid lands, so the clip
                // cannot be used mid-animation.
                LevelPageManager.Instance.uiController.ShowDragToolHandTip(tools[0].transform.position);
                tools[0].touchEnable = true;
                BlockLayer.Remove();
            });
        }

        /// <summary>
        /// Reached from the lid click armed in OnClipTweenOverAction once no clip targets remain.
        /// </summary>
        void CloseTrash()
        {
            BlockLayer.Show("BlockLayer2");
            Transform trashLid = trash.Find("TrashLid");
            LevelPageManager.Instance.uiController.handClickTip.SetActive(false);
            trashLid.DOLocalJump(new Vector3(0, 0.858f, 3), 1, 1, .7f).OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV5/closetrash");
                // The trash slides out to local x 6, and tool 0 is marked done only after it has
                // left.
                HideTransform(trash, new Vector3(6, trash.localPosition.y, trash.localPosition.z), () =>
                {
                    SetToolDone(tools[0].gameObject);
                });
                BlockLayer.Remove();
            });
        }

        /// <summary>
        /// Moves the item under the hovered target onto clipItem, clips it, carries it to the trash
        /// and drops it in. Drag stays off for the whole sequence, and the block shown here is
        /// lifted in OnClipTweenOverAction.
        /// </summary>
        public void OnClipToolHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            // clipItem is detached so it can be placed at the item's world position, then
            // reparented when the tool's tween ends.
            Transform originParent = clipItem.transform.parent;
            clipItem.SetParent(null);
            // The first child of the target's parent holds the visible item sprite; it is cleared
            // so the item appears to be lifted out.
            Transform currentHavecource = tool.currentCollider.transform.parent.GetChild(0);
            clipItem.GetComponent<SpriteRenderer>().sprite = currentHavecource.GetComponent<SpriteRenderer>().sprite;
            currentHavecource.GetComponent<SpriteRenderer>().sprite = null;
            clipItem.position = new Vector3(currentHavecource.position.x, currentHavecource.position.y, clipItem.position.z);
            tool.RemoveCurrentCollider(null, true);
            AudioManager.Instance.PlaySoundEffect("Sounds/LV5/clip");
            // SetRelative moves the tool by the gap between its trigger point and the item. For
            // example, clipItem at (2, 1) and a trigger at (1.5, 0.5) move the tool by (0.5, 0.5).
            tool.transform.DOMove(clipItem.position - tool.drager.triggerPos.position, 0.2f).SetRelative().OnComplete(() =>
            {
                clipItem.SetParent(originParent);
                // Reparenting keeps the world position, so only local z is reset, to -0.003.
                clipItem.localPosition = new Vector3(clipItem.localPosition.x, clipItem.localPosition.y, -0.003f);
            });
            tool.transform.GetChild(0).GetComponent<Armature>().PlayAnimation("2animation", () =>
            {
                // After the clip animation, the tool waits 0.3 s and moves so its trigger point
                // meets TrashTarget.
                tool.transform.DOMove(trash.Find("TrashTarget").position - tool.drager.triggerPos.position, 0.5f).SetRelative().SetDelay(0.3f).OnComplete(() =>
                {
                    tool.transform.GetChild(0).GetComponent<Armature>().PlayAnimation("1standby");
                    Transform garbage = trash.Find("Garbage");
                    garbage.gameObject.SetActive(true);
                    garbage.localScale = Vector3.one;
                    garbage.GetComponent<SpriteRenderer>().sprite = clipItem.GetComponent<SpriteRenderer>().sprite;
                    clipItem.GetComponent<SpriteRenderer>().sprite = null;
                    garbage.localPosition = trash.Find("TrashTarget").localPosition;
                    // r is 1 or -1 with equal chance, so the garbage turns 90 or -90 degrees.
                    int r = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
                    garbage.DOLocalRotate(new Vector3(0, 0, 90 * r), 0.3f).OnComplete(() =>
                    {
                        LevelPageManager.Instance.PlayRandomSoundImmediately();
                    });
                    // The garbage flies to TrashSet while shrinking to half size; both tweens take
                    // 1 s, so the scale tween's completion marks the landing.
                    garbage.DOMove(trash.Find("TrashSet").position, 1.0f);
                    garbage.DOScale(Vector3.one * 0.5f, 1.0f).OnComplete(() =>
                    {
                        PlaySmallParticle(garbage.position);
                        garbage.gameObject.SetActive(false);
                        tool.SetDragEnable(true);
                        tool.drager.BackPosition();
                        // Removing the handler before adding it keeps one subscription, however
                        // many items are clipped.
                        tool.drager.OnTweenOverAction -= OnClipTweenOverAction;
                        tool.drager.OnTweenOverAction += OnClipTweenOverAction;
                    });
                });
            }, 0);
        }

        /// <summary>
        /// Runs when the clip tool's return tween ends and lifts the block from OnClipToolHover. At
        /// zero targets it disables the tool and arms the lid so CloseTrash runs on the next click.
        /// </summary>
        void OnClipTweenOverAction(UGUIDrag obj)
        {
            BlockLayer.Remove();
            if (obj.GetComponent<CollisionTriggerTool>().targetColliderCount == 0)
            {
                tools[0].touchEnable = false;
                Transform trashLid = trash.Find("TrashLid");
                trashLid.GetComponent<SpriteTouch>().onClick.AddListener(() =>
                {
                    CloseTrash();
                    trashLid.GetComponent<SpriteTouch>().onClick.RemoveAllListeners();
                });
                LevelPageManager.Instance.uiController.handClickTip.transform.position = trashLid.position;
                LevelPageManager.Instance.uiController.handClickTip.SetActive(true);
            }
        }

        /// <summary>
        /// Each call lowers the stain's alpha by 0.01, and the stain clears once alpha drops below
        /// 0.1. From alpha 1 that takes 91 calls (1 - 0.91 = 0.09), adding 91 × 0.00334 ≈ 0.304 to
        /// towelProgress. The callback given to RemoveCurrentCollider forces progress to 1, hides
        /// the bar and swaps the towel for the swab.
        /// </summary>
        public void OnTowelToolHover(CollisionTriggerTool tool)
        {
            Slot slot = tool.currentCollider.transform.parent.GetComponent<Slot>();
            var tempColor = slot.color;
            tempColor.a -= 0.01f;
            towelProgress += 0.00334f;
            slot.color = tempColor;
            progress.setProgress("TowelTool", towelProgress);
            if (slot.color.a < 0.1f)
            {
                slot.color = Color.clear;
                PlaySmallParticle(slot.transform.position);
                tool.RemoveCurrentCollider(() =>
                {
                    tools[1].touchEnable = false;
                    tool.drager.BackPosition();
                    progress.setProgress("TowelTool", 1.0f);
                    progress.hideProgress();
                    BlockLayer.Show("BlockLayer2");
                    // The towel object is hidden and swabTool pops in from zero scale. swabTool is
                    // not in tools, so the towel and the swab count as one tool.
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                     {
                            tools[1].gameObject.SetActive(false);
                            swabTool.gameObject.SetActive(true);
                            swabTool.localScale = Vector3.zero;
                            swabTool.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
                            {
                                LevelPageManager.Instance.uiController.ShowDragToolHandTip(swabTool.position);
                                BlockLayer.Remove();
                            });
                     };

                }, true);
            }
        }

        /// <summary>
        /// Mirrors the towel step at a slower rate: 91 calls from alpha 1 add 91 × 0.002 = 0.182 to
        /// swabProgress.
        /// </summary>
        public void OnSwabToolHover(CollisionTriggerTool tool)
        {
            Slot slot = tool.currentCollider.transform.parent.GetComponent<Slot>();
            var tempColor = slot.color;
            tempColor.a -= 0.01f;
            swabProgress += 0.002f;
            slot.color = tempColor;
            progress.setProgress("SwabTool", swabProgress);
            if (slot.color.a < 0.1f)
            {
                slot.color = Color.clear;
                PlaySmallParticle(slot.transform.position);
                tool.RemoveCurrentCollider(() =>
                {
                    tool.SetDragEnable(false);
                    tool.drager.BackPosition();
                    progress.hideProgress();
                    BlockLayer.Show("BlockLayer2");
                    // When the swab returns, it is hidden and the towel object scales back in to
                    // be marked done, because completion is tracked on tools[1].
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                     {
                            swabTool.gameObject.SetActive(false);
                            tools[1].gameObject.SetActive(true);
                            tools[1].transform.localScale = Vector3.zero;
                            tools[1].transform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
                            {
                                SetToolDone(tools[1].gameObject);
                                BlockLayer.Remove();
                            });
                     };
                }, true);
            }
        }

        /// <summary>
        /// The patch next to the wound gets its collider disabled so it cannot be touched while
        /// sewing goes on. It is queued in patchList, the needle moves onto the patch's first
        /// child, and choice bar 0 opens.
        /// </summary>
        public void OnNeedleToolHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            currentPatch = tool.currentCollider.transform.parent.Find("patch");
            Collider2D patchCollider = currentPatch.GetComponent<Collider2D>();
            patchCollider.enabled = false;
            patchList.Add(patchCollider);
            tool.transform.DOMove(currentPatch.GetChild(0).position - tool.drager.triggerPos.position, 0.3f).SetRelative().OnComplete(() =>
            {
                tool.RemoveCurrentCollider(null, true);
                LevelPageManager.Instance.uiController.ShowSecondBar(0);
                BlockLayer.Remove();
            });
        }

        /// <summary>
        /// The digits after the first five characters of the button name give a 1-based index, so a
        /// name ending in 3 after a five-character prefix gives 2. A shorter name or a non-numeric
        /// suffix throws.
        /// </summary>
        public void OnPatchSelect(GameObject go)
        {
            currentPatchIndex = int.Parse(go.name.Substring(5)) - 1;
        }

        /// <summary>
        /// Needle animation 0 plays and then 2. The needle travels to the patch's last child and
        /// back: two yoyo loops of 1 s take 2 s. Every sprite in the patch takes the chosen sprite
        /// and fades in from 0.3 s to 2.5 s.
        /// </summary>
        public void OnPatchConfrim()
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/LV5/needle");
            Armature toolArmature = tools[2].transform.GetChild(0).GetComponent<Armature>();
            toolArmature.PlayAnimationByIndex(0, () =>
            {
                toolArmature.PlayAnimationByIndex(2);
            });
            CollisionTriggerTool tool = tools[2].transform.GetComponent<CollisionTriggerTool>();
            tools[2].transform.DOMove(currentPatch.GetChild(currentPatch.childCount - 1).position - tool.drager.triggerPos.position, 1).SetRelative().SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo);
            foreach (var item in currentPatch.GetComponentsInChildren<SpriteRenderer>())
            {
                item.sprite = patchSprites[currentPatchIndex];
                item.DOFade(1, 2.2f).SetDelay(0.3f);
            }
            // At 2.3 s, just before the fade ends, the needle is released and sent back.
            StartCoroutine(DelayCallBack(2.3f, () =>
            {
                PlaySmallParticle(tools[2].transform.position);
                tool.SetDragEnable(true);
                tool.drager.BackPosition();
                // Only when no needle targets remain are all queued patches made touchable, after
                // the return tween, with the hint on the first one.
                if (tool.targetColliderCount == 0)
                {
                    tools[2].touchEnable = false;
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                     {
                         foreach (var item in patchList)
                         {
                             item.enabled = true;
                         }
                         LevelPageManager.Instance.uiController.handClickTip.transform.position = patchList[0].transform.position;
                         LevelPageManager.Instance.uiController.handClickTip.SetActive(true);
                         LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
                     };
                }
            }));
        }

        /// <summary>
        /// Pulling a patch off removes it from patchList first, so the count checked in the
        /// callback already leaves it out.
        /// </summary>
        public void OnPatchTouch(GameObject patch)
        {
            LevelPageManager.Instance.uiController.handClickTip.SetActive(false);
            BlockLayer.Show("BlockLayer2");
            currentWound = patch.transform.parent.Find("wound");
            patchList.Remove(patch.transform.GetComponent<Collider2D>());
            // z is set to -10 before the patch drops to world y -3 over 1 s.
            patch.transform.position = new Vector3(patch.transform.position.x, patch.transform.position.y, -10);
            patch.transform.DOMoveY(-3, 1.0f).SetEase(Ease.InBack).OnComplete(() =>
            {
                patch.gameObject.SetActive(false);
                BlockLayer.Remove();
                LevelPageManager.Instance.PlayRandomSoundImmediately();
                PlaySmallParticle(currentWound.position);
                // The last patch removed marks the needle tool done; otherwise the hint moves to
                // the next queued patch.
                if (patchList.Count == 0)
                {
                    SetToolDone(tools[2].gameObject);
                }
                else
                {
                    LevelPageManager.Instance.uiController.handClickTip.transform.position = patchList[0].transform.position;
                    LevelPageManager.Instance.uiController.handClickTip.SetActive(true);
                    LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
                }
            });
            // The patch's sprites fade to 0.2 alpha while it drops, and the wound fades out over
            // 0.5 s.
            foreach (var item in patch.transform.GetComponentsInChildren<SpriteRenderer>())
            {
                item.DOFade(0.2f, 1);
            }
            currentWound.GetComponent<SpriteRenderer>().DOFade(0, 0.5f).OnComplete(() =>
            {
            });
        }

        /// <summary>
        /// The wound is the second child of the hovered target's parent. The ointment tool moves
        /// onto the target, armature animation 1 plays, and then choice bar 1 opens.
        /// </summary>
        public void OnOnimentToolHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            currentWound = tool.currentCollider.transform.parent.GetChild(1);
            // The offset is taken before RemoveCurrentCollider runs and is applied as a relative
            // move.
            Vector3 v3 = tool.currentCollider.transform.position - tool.drager.triggerPos.position;
            tool.RemoveCurrentCollider(null, true);
            tool.transform.DOMove(v3, 0.3f).SetRelative().OnComplete(() =>
            {
                oinmentArmature.PlayAnimationByIndex(1, () =>
                {
                    LevelPageManager.Instance.uiController.ShowSecondBar(1);
                    BlockLayer.Remove();
                });

            });
        }

        /// <summary>
        /// The index, read from the button name as in OnPatchSelect, picks which display the
        /// ointment slot shows.
        /// </summary>
        public void OnOinmentSelect(GameObject go)
        {
            oinmentSlot.displayIndex = int.Parse(go.name.Substring(5)) - 1;
        }

        /// <summary>
        /// Shows the touch area and sets the armature's sortingOrder to 0 until OnOnimentTouch
        /// raises it to 1.
        /// </summary>
        public void OnOinmentConfirm()
        {
            oinmentTouch.gameObject.SetActive(true);
            oinmentArmature.sortingOrder = 0;
            LevelPageManager.Instance.uiController.handClickTip.transform.position = oinmentTouch.position;
            LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
            LevelPageManager.Instance.uiController.handClickTip.SetActive(true);
        }

        /// <summary>
        /// Ointment animation 2 plays, then 3 starts while the wound fades out over 2 s. The block
        /// is lifted and the tool returned only after that fade ends.
        /// </summary>
        public void OnOnimentTouch()
        {
            oinmentTouch.gameObject.SetActive(false);
            LevelPageManager.Instance.uiController.handClickTip.SetActive(false);
            oinmentArmature.sortingOrder = 1;
            BlockLayer.Show("BlockLayer2");
            oinmentArmature.PlayAnimationByIndex(2, () =>
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV5/cream");
                oinmentArmature.PlayAnimationByIndex(3, () => { });
                currentWound.GetComponent<SpriteRenderer>().DOFade(0.0f, 2.0f).OnComplete(()=> { 
                PlaySmallParticle(currentWound.position);
                BlockLayer.Remove();
                CollisionTriggerTool tool = tools[3].transform.GetComponent<CollisionTriggerTool>();
                tool.SetDragEnable(true);
                tool.drager.BackPosition();
                // Tool 3 is marked done only when no targets remain, and only after its return
                // tween.
                if (tool.targetColliderCount == 0)
                {
                    tools[3].touchEnable = false;
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                     {
                         SetToolDone(tools[3].gameObject);
                     };
                }
            });
            });
        }

        /// <summary>
        /// The plaster takes the tool's current UI sprite. The tool turns to the angle of the
        /// target parent's third child while moving its trigger point onto the target in 0.3 s, and
        /// then choice bar 2 opens.
        /// </summary>
        public void OnBandToolHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            currentWound = tool.currentCollider.transform.parent.GetChild(1);
            Transform plast = currentWound.parent.Find("plast");
            currentPlast = plast.GetComponent<SpriteRenderer>();
            currentPlast.sprite = tool.transform.GetComponent<Image>().sprite;
            Collider2D plastCollider = plast.GetComponent<Collider2D>();
            plastCollider.enabled = false;
            plastList.Add(plastCollider);
            tool.transform.DORotate(tool.currentCollider.transform.parent.GetChild(2).eulerAngles, 0.3f);
            tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.position, 0.3f).SetRelative().OnComplete(() =>
            {
                tool.RemoveCurrentCollider(null, true);
                LevelPageManager.Instance.uiController.ShowSecondBar(2);
                BlockLayer.Remove();
            });
        }

        /// <summary>
        /// Updates both the tool's image and the placed plaster, so later plasters start from the
        /// last choice.
        /// </summary>
        public void OnBandSelect(GameObject go)
        {
            int index = int.Parse(go.name.Substring(5)) - 1;
            tools[4].transform.GetComponent<Image>().sprite = plastSprites[index];
            currentPlast.sprite = plastSprites[index];
        }

        /// <summary>
        /// Shows the chosen plaster and returns the tool. Once no targets remain, the queued
        /// plasters become touchable after the return tween.
        /// </summary>
        public void OnBandConfirm()
        {
            currentPlast.gameObject.SetActive(true);
            PlaySmallParticle(currentWound.position);
            CollisionTriggerTool tool = tools[4].transform.GetComponent<CollisionTriggerTool>();
            tool.SetDragEnable(true);
            tool.drager.BackPosition();
            if (tool.targetColliderCount == 0)
            {
                tools[4].touchEnable = false;
                tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                 {
                     foreach (var item in plastList)
                     {
                         item.enabled = true;
                     }
                     LevelPageManager.Instance.uiController.handClickTip.transform.position = plastList[0].transform.position;
                     LevelPageManager.Instance.uiController.handClickTip.SetActive(true);
                     LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
                 };
            }
        }

        /// <summary>
        /// Same flow as OnPatchTouch, but the 1 s fade of the plaster, not the drop, drives the
        /// callback.
        /// </summary>
        public void OnBandTouch(GameObject band)
        {
            LevelPageManager.Instance.uiController.handClickTip.SetActive(false);
            BlockLayer.Show("BlockLayer2");
            currentWound = band.transform.parent.Find("wound");
            plastList.Remove(band.transform.GetComponent<Collider2D>());
            band.transform.position = new Vector3(band.transform.position.x, band.transform.position.y, -10);
            band.transform.DOMoveY(-3, 1.0f).SetEase(Ease.InBack);
            band.transform.GetComponent<SpriteRenderer>().DOFade(0.2f, 1.0f).OnComplete(() =>
            {
                band.gameObject.SetActive(false);
                BlockLayer.Remove();
                LevelPageManager.Instance.PlayRandomSoundImmediately();
                PlaySmallParticle(currentWound.position);
                if (plastList.Count == 0)
                {
                    SetToolDone(tools[4].gameObject);
                }
                else
                {
                    LevelPageManager.Instance.uiController.handClickTip.transform.position = plastList[0].transform.position;
                    LevelPageManager.Instance.uiController.handClickTip.SetActive(true);
                    LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
                }
            });
            currentWound.GetComponent<SpriteRenderer>().DOFade(0, 0.5f).OnComplete(() =>
            {
            });
        }


        /// <summary>
        /// Moves the shared small particle system to the given world position and replays it.
        /// </summary>
        public void PlaySmallParticle(Vector3 position)
        {
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }

        /// <summary>
        /// Drag and raycast are disabled at once, a star flies in at 1.5 s, and the completion
        /// check runs at 1.8 s. The raycast comes back on then.
        /// </summary>
        void SetToolDone(GameObject t)
        {
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            CollisionTriggerTool ctt = t.GetComponent<CollisionTriggerTool>();
            if (ctt)
            {
                ctt.SetDragEnable(false);
            }
            Image image = t.GetComponent<Image>();
            if (image)
            {
                image.raycastTarget = false;
            }
            StartCoroutine(DelayCallBack(1.5f, () =>
            {
                AudioManager.Instance.PlaySoundEffect("UI/tool_done");
                // The star prefab is loaded from Resources on each call, moves to 0.2 right of the
                // tool after a 0.5 s delay, and is destroyed when it arrives.
                Transform trans = Resources.Load<Transform>("StarAnimImage");
                Transform StarAnimImage = Instantiate(trans);
                StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f, 0, 0), 0.5f).SetDelay(0.5f).OnComplete(
                    () => { Destroy(StarAnimImage.gameObject); });
            }));

            LevelPageManager.Instance.quanpingParticle.Play();
            StartCoroutine(DelayCallBack(1.8f, () =>
            {
                // SendMessage invokes an OnComplete method on the tool's components.
                t.SendMessage("OnComplete");
                if (image)
                {
                    image.raycastTarget = true;
                }
                var completeCount = 0;
                foreach (UIToolCompleteCheck item in tools)
                {
                    if (item.Complete)
                    {
                        completeCount++;
                    }
                }
                // Five finished tools hide every wound, close the shell and start the finish
                // story.
                if (completeCount == 5)
                {
                    foreach (Transform item in wounds)
                    {
                        item.gameObject.SetActive(false);
                    }
                    shell.PlayAnimation("2close", () =>
                    {
                        StartCoroutine(StartFinishStory());
                    });
                }
                else
                {
                    if (useToolInOrder)
                    {
                        // In ordered mode completeCount also indexes the next tool: after two
                        // tools, tools[2] is enabled. This holds only if tools are finished in
                        // array order.
                        UIToolCompleteCheck nextTool = tools[completeCount];
                        nextTool.SetTouchEnable(true);
                    }
                }
            }));
        }

        /// <summary>
        /// Waits 0.5 s, hides the first bar, and waits 0.8 s more before starting the finish story.
        /// </summary>
        IEnumerator StartFinishStory()
        {
            yield return new WaitForSeconds(0.50f);
            LevelPageManager.Instance.uiController.HideFirstBar();
            yield return new WaitForSeconds(0.8f);
            finishStory.enabled = true;
            finishStory.transform.localScale = Vector3.one;
            finishStory.StartStory();
            // The level is marked complete only when the finish story raises OnStoryEnd.
            finishStory.OnStoryEnd += OnGameDone;
        }

        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }
    }
}
