/*
 * Runs the level's five tool mini-games: a clip that drops garbage in a trash can, a tablecloth
 * that brings out bugs to tap, flower trimming into a basket, a flag rope and a salad bowl.
 * ShowStory plays the start story and then reveals the gaming root. Each tool's handlers animate
 * scene objects with DOTween, and each game ends in SetToolDone. After 1.8 s, SetToolDone sends
 * OnComplete to that tool and counts the finished tools. At five it starts the finish story;
 * otherwise, with useToolInOrder set, it unlocks the next tool. Most tweens pair a BlockLayer.Show
 * with a BlockLayer.Remove in their completion callback.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Level1
{
    public class GameViewController : BaseView
    {
        /// <summary>
        /// When true, SetToolDone enables the tool whose index equals the number of completed
        /// tools, so tools unlock in array order.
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

        /// <summary>
        /// Lets the first ShowBugs call run even though bugCount is still 0.
        /// </summary>
        private bool firstShow = true;

        [Header("#工具一 夹子")]
        public Transform trash;
        [Header("#工具二 桌布")]
        public DisplaySpriteFrames clothDisplay;
        public Transform[] bugs;
        [Header("#工具三 花篮")]
        public Transform tool3Group;
        /// <summary>
        /// Clicked flowers are removed from this list, so flowers[0] is always an untrimmed flower
        /// for the hint hand.
        /// </summary>
        public List<Transform> flowers;
        /// <summary>
        /// Indexed by flowerIndex - 1 in OnFlowerTrimDone, so flower number 1 lands on
        /// flowerShadows[0].
        /// </summary>
        public Transform[] flowerShadows;
        public Transform basket;
        public Transform basketSet;
        [Header("#工具四 旗子")]
        public Transform rope;
        public Transform[] flags;
        [Header("#工具五 沙拉")]
        public Transform saladPos;

        /// <summary>
        /// 开始冒险故事线
        /// </summary>
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            // When the start story ends, the caller's callback runs first and the gaming root is
            // revealed after it.
            startStory.OnStoryEnd += delegate
            {
                //开始冒险镜头
                callBack();
                ShowMainArmature();
            };
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();

        }

        private void ShowMainArmature()
        {
            // Scale is reset to one before activation, so the root appears at full size whatever
            // scale it was left at.
            gaming.localScale = Vector3.one;
            gaming.gameObject.SetActive(true);
        }

        /// <summary>
        /// Activates trans if needed and tweens it to pos, locally or in world space depending on
        /// isLocalMove; the optional callback runs before the BlockLayer shown here is removed.
        /// </summary>
        private void ShowTransform(Transform trans, Vector3 pos, UnityAction callBack = null, float duration = 0.7f, bool isLocalMove = true, Ease ease = Ease.OutBack)
        {
            //显示
            if (trans.gameObject.activeSelf == false)
                trans.gameObject.SetActive(true);
            //动画
            BlockLayer.Show("BlockLayer2");
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
            if (isLocalMove)
                trans.DOLocalMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    if (callBack != null) callBack();
                    BlockLayer.Remove();
                });
            else
                trans.DOMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    if (callBack != null) callBack();
                    BlockLayer.Remove();
                });

        }

        /// <summary>
        /// Does nothing at all for an already inactive object: no tween, no callback, no
        /// BlockLayer. When it does run, the object is deactivated only after the callback has run.
        /// </summary>
        private void HideTransform(Transform trans, Vector3 pos, UnityAction callBack = null, float duration = 0.7f, bool isLocalMove = true, Ease ease = Ease.InBack)
        {
            //是否不显示
            if (trans.gameObject.activeSelf == false)
                return;
            //动画
            BlockLayer.Show("BlockLayer2");
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
            if (isLocalMove)
                trans.DOLocalMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    //callBack
                    if (callBack != null) callBack();
                    //隐藏
                    trans.gameObject.SetActive(false);

                    BlockLayer.Remove();
                });
            else
                trans.DOMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    //callBack
                    if (callBack != null) callBack();
                    //隐藏
                    trans.gameObject.SetActive(false);

                    BlockLayer.Remove();
                });
        }

        /// <summary>
        /// 显示垃圾桶工具
        /// </summary>
        public void ShowTrash()
        {
            //看到垃圾桶的头 点击打开
            tools[0].clickTool = false;
            tools[0].touchEnable = false;
            ShowTransform(trash, new Vector3(1, trash.localPosition.y, trash.localPosition.z), () =>
            {
                Transform trashLid = trash.Find("TrashLid");
                trashLid.GetComponent<SpriteTouch>().onClick.AddListener(() =>
                {
                    OpenTrash();
                    // The listener clears all of the lid's listeners, so the first click opens the
                    // trash and later clicks do nothing until a new listener is added.
                    trashLid.GetComponent<SpriteTouch>().onClick.RemoveAllListeners();
                });
                LevelPageManager.Instance.uiController.handClickTip.transform.position = trashLid.position;
                LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
            });
        }

        private void OpenTrash()
        {
            BlockLayer.Show("BlockLayer2");
            Transform trashLid = trash.Find("TrashLid");
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            //跳动 声音
            AudioManager.Instance.PlaySoundEffect("Sounds/LV1/opentrash");
            // The lid jumps to a fixed local pose; CloseTrash jumps it back to (0, 0.858, 3).
            trashLid.DOLocalJump(new Vector3(-1.96f, -0.46f, 3), 1, 1, 0.7f).OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Vo/9");
                LevelPageManager.Instance.uiController.ShowDragToolHandTip(tools[0].transform.position);
                // Dragging the clip becomes possible only now, after the lid is open.
                tools[0].touchEnable = true;
                BlockLayer.Remove();
            });
        }

        private void CloseTrash()
        {
            BlockLayer.Show("BlockLayer2");
            Transform trashLid = trash.Find("TrashLid");
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            trashLid.DOLocalJump(new Vector3(0, 0.858f, 3), 1, 1, 0.7f).OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/LV1/closetrash");
                // The trash slides out to local x = 6, and tool 0 is marked done only when that
                // slide completes.
                HideTransform(trash, new Vector3(6, trash.localPosition.y, trash.localPosition.z), () =>
                {
                    SetToolDone(tools[0].gameObject);
                });
                // Removes this method's own BlockLayer right away; HideTransform shows and removes
                // its own layer for the slide.
                BlockLayer.Remove();
            });
        }

        /// <summary>
        /// 拖动进入垃圾桶垃圾
        /// </summary>
        public void OnClipToolHover(CollisionTriggerTool tool)
        {
            // Drag is disabled and the garbage's collider is removed first, so the same piece
            // can't trigger twice. The BlockLayer shown here is removed in OnClipTweenOverAction
            // once the tool has tweened back.
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            Transform garbage = tool.currentCollider.transform.parent;
            tool.RemoveCurrentCollider();
            //钳子动作 回去
            AudioManager.Instance.PlaySoundEffect("Sounds/LV1/clip");
            // The relative move makes the tool's trigger point land on the garbage, e.g. garbage
            // at (3, 1) and trigger at (1, 0) move the tool by (2, 1).
            tool.transform.DOMove(garbage.position - tool.drager.triggerPos.position, 0.2f).SetRelative().OnComplete(() =>
             {
                 // Parenting to TriggerPos makes the garbage follow the clip during the next move.
                 garbage.SetParent(tool.transform.Find("TriggerPos"));
                 garbage.GetComponent<DisplaySpriteFrames>().displayIndex = 1;
             });
            // The "2work" animation runs alongside the 0.2 s grab move; only after it ends does
            // the clip carry the garbage to TrashTarget, using the same relative offset trick.
            tool.transform.GetChild(0).GetComponent<Bone2D.Armature>().PlayAnimation("2work", () =>
            {
                tool.transform.DOMove(trash.Find("TrashTarget").position - tool.drager.triggerPos.position, 0.5f).SetDelay(0.3f).SetRelative().OnComplete(() =>
                {
                    tool.transform.GetChild(0).GetComponent<Bone2D.Armature>().PlayAnimation("1standby");
                    garbage.SetParent(trash.Find("TrashSet"));
                    // Once the garbage is reparented under TrashSet, its local z is zeroed and x
                    // and y are kept.
                    garbage.localPosition = new Vector3(garbage.localPosition.x, garbage.localPosition.y, 0);
                    // c is 1 or -1 with equal chance, so the garbage tips to +90 or -90 degrees.
                    var c = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
                    garbage.DOLocalRotate(new Vector3(0, 0, 90 * c), 0.3f).OnComplete(() =>
                    {
                        LevelPageManager.Instance.PlayRandomSoundImmediately();
                    });
                    garbage.DOLocalMove(Vector3.zero, 1);
                    // Over one second the garbage shrinks to half size while it moves to the
                    // TrashSet origin; then it is hidden and the clip is sent back.
                    garbage.DOScale(Vector3.one * 0.5f, 1).OnComplete(() =>
                    {
                        PlaySmallParticle(garbage.position);
                        garbage.gameObject.SetActive(false);
                        tool.SetDragEnable(true);
                        tool.drager.BackPosition();
                        // Removing before adding keeps exactly one subscription, however many
                        // garbage pieces are handled.
                        tool.drager.OnTweenOverAction -= OnClipTweenOverAction;
                        tool.drager.OnTweenOverAction += OnClipTweenOverAction;
                    });
                });
            });
        }

        private void OnClipTweenOverAction(UGUIDrag obj)
        {
            BlockLayer.Remove();
            // When no target colliders are left on the clip, the lid becomes a one-shot button
            // that closes the trash and finishes tool 0.
            if (obj.GetComponent<CollisionTriggerTool>().targetColliderCount == 0)
            {
                Transform trashLid = trash.Find("TrashLid");
                trashLid.GetComponent<SpriteTouch>().onClick.AddListener(() =>
                {
                    CloseTrash();
                    trashLid.GetComponent<SpriteTouch>().onClick.RemoveAllListeners();
                });
                LevelPageManager.Instance.uiController.handClickTip.transform.position = trashLid.position;
                LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
            }
        }

        public void OnClothToolClick()
        {
            AudioManager.Instance.PlaySoundEffect("Vo/10", 1, 1.5f);
            LevelPageManager.Instance.uiController.ShowSecondBar(0);
        }

        public void OnSelectCloth(GameObject go)
        {
            // The index is the part of the object name after its first five characters, e.g.
            // "Cloth3" gives frame 3; int.Parse throws if that part isn't numeric.
            int index = int.Parse(go.name.Substring(5));
            clothDisplay.displayIndex = index;
            LevelPageManager.Instance.PlayRandomSound();
        }

        public void OnConfirmCloth()
        {
            // Touch on tool 1 is disabled before the bugs appear.
            tools[1].SetTouchEnable(false);
            PlaySmallParticle(clothDisplay.transform.position);
            AudioManager.Instance.PlaySoundEffect("Vo/good_choice");
            ShowBugs();
        }

        private void ShowBugs()
        {
            //隐藏了虫子？
            if (bugCount == 0 && !firstShow) return;
            firstShow = false;
            bugCount = 0;
            //显示虫子
            int count = 0;
            foreach (Transform bug in bugs)
            {
                // count staggers the pop-in delays at 0.1 s, 0.2 s and so on, and each bug adds
                // its own BlockLayer.Show, matched by that bug's Remove.
                count++;
                bug.GetComponent<CircleCollider2D>().enabled = true;
                bug.transform.localScale = Vector3.zero;
                bug.gameObject.SetActive(true);
                BlockLayer.Show("BlockLayer2");
                bug.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(count * 0.1f).OnComplete(() =>
                {
                    BlockLayer.Remove();
                });
            }
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 0.9f, 0.1f);
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 0.9f, 0.3f);
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 0.9f, 0.4f);
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 0.9f, 0.5f);
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 0.9f, 0.55f);
            StartCoroutine(DelayCallBack(1.5f, () =>
            {
                // bugTipVoing is held true for 2.7 s while "Vo/11" plays, and during that time
                // OnBugClick skips its random sound.
                bugTipVoing = true;
                AudioManager.Instance.PlaySoundEffect("Vo/11");
                StartCoroutine(DelayCallBack(2.7f, () =>
                {
                    bugTipVoing = false;
                }));
                // The hint hand goes to the first bug only if no bug has been clicked in the 1.5 s
                // before this.
                if (bugCount == 0)
                {
                    LevelPageManager.Instance.uiController.handClickTip.transform.position = bugs[0].transform.position;
                    LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
                }
            }));
        }

        private bool bugTipVoing;
        private int bugCount;
        public void OnBugClick(GameObject bug)
        {
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("Sounds/LV1/kill" + UnityEngine.Random.Range(1, 4), 1, 0.1f);
            if (!bugTipVoing)
            {
                LevelPageManager.Instance.PlayRandomSoundImmediately();
            }
            // Disabling the collider at once stops a second click on the same bug from being
            // counted twice.
            bug.GetComponent<CircleCollider2D>().enabled = false;
            PlaySmallParticle(bug.transform.position);
            bug.transform.DOScale(Vector3.zero, 0.7f).SetEase(Ease.InBack).OnComplete(() =>
            {
                // Counting happens after the 0.7 s shrink, so tool 1 finishes only when the last
                // bug's animation ends.
                bugCount++;
                if (bugCount == bugs.Length)
                {
                    SetToolDone(tools[1].gameObject);
                }
            });
        }

        private Transform currentFlower;
        public void OnBasketToolClick()
        {
            LevelPageManager.Instance.uiController.HideFirstBar();
            tool3Group.gameObject.SetActive(true);
            BlockLayer.Show("BlockLayer2");
            // All sprites in the group start fully transparent and fade in over 1.5 s; the hint
            // hand and the BlockLayer removal wait out the same 1.5 s.
            var renderers = tool3Group.GetComponentsInChildren<SpriteRenderer>();
            foreach (var r in renderers)
            {
                r.color = new Color(1, 1, 1, 0);
                r.DOFade(1, 1.5f);
            }
            AudioManager.Instance.PlaySoundEffect("Vo/12", 1, 1);
            StartCoroutine(DelayCallBack(1.5f, () =>
            {
                LevelPageManager.Instance.uiController.handClickTip.transform.position = flowers[0].transform.position;
                LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
                BlockLayer.Remove();
            }));
        }

        public bool audio13Once;
        public void OnFlowerClick(GameObject flower)
        {
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            currentFlower = flower.transform;
            currentFlower.GetComponent<Collider2D>().enabled = false;
            // Removing the flower here is what moves the next hint target to the remaining
            // flowers[0].
            flowers.Remove(flower.transform);
            //换cutcout 剪刀
            var popup = BasePopUp.Show<FlowerPopup>("Flower" + flower.name.Substring(7) + "Popup", flower.transform);
            popup.flowerIndex = int.Parse(flower.name.Substring(7));
        }

        private int flowerCount;
        public void OnFlowerTrimDone(Transform mainFlower, int flowerIndex)
        {
            BlockLayer.Show("BlockLayer2");
            // Uses currentFlower, which OnFlowerClick set, so the trim popup must come from a
            // flower click. The clicked flower and its first child fade out over 0.3 s and are
            // then destroyed.
            currentFlower.GetComponent<SpriteRenderer>().DOFade(0, 0.3f);
            currentFlower.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.3f).OnComplete(() =>
             {
                 Destroy(currentFlower.gameObject);
             });
            // After 0.3 s the trimmed flower flies to its shadow while shrinking to 0.3 scale; on
            // arrival the shadow switches to frame 1 and the flying copy is destroyed.
            mainFlower.DOMove(flowerShadows[flowerIndex - 1].position, 0.7f).SetDelay(0.3f).OnComplete(() =>
            {
                BlockLayer.Remove();
                //花出现
                flowerShadows[flowerIndex - 1].GetComponent<DisplaySpriteFrames>().displayIndex = 1;
                //粒子特效
                PlaySmallParticle(flowerShadows[flowerIndex - 1].position);
                //花消失
                Destroy(mainFlower.gameObject);
                // flowerCount rises only after the fly-in, so finishing waits for the last
                // flower's tween.
                flowerCount++;
                //引导点击下一朵花
                if (flowers.Count > 0)
                {
                    LevelPageManager.Instance.uiController.handClickTip.transform.position = flowers[0].transform.position;
                    LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
                }
                // When the fifth flower is placed, the basket is reparented under basketSet,
                // scaled to 0.8 and moved to its origin, and the whole group fades out. Tool 2
                // finishes when this tween completes.
                if (flowerCount == 5)
                {
                    // A new BlockLayer is shown here, after the one removed above, and it is
                    // removed when the basket arrives.
                    BlockLayer.Show("BlockLayer2");
                    //框移到角色身上
                    basket.SetParent(basketSet);
                    LevelPageManager.Instance.uiController.ShowFirstBar();
                    var renderers = tool3Group.GetComponentsInChildren<SpriteRenderer>();
                    foreach (var r in renderers)
                    {
                        r.DOFade(0, 1.5f);
                    }
                    basket.DOScale(Vector3.one * 0.8f, 1.5f);
                    basket.DOLocalMove(Vector3.zero, 1.5f).OnComplete(() =>
                    {
                        BlockLayer.Remove();
                        PlaySmallParticle(basket.position);
                        SetToolDone(tools[2].gameObject);
                    });
                }
            });
            mainFlower.DOScale(Vector3.one * 0.3f, 0.7f);
        }

        public void OnFlagIconClick()
        {
            var popup = BasePopUp.Show<FlagPopup>("FlagPopup", tools[3].transform);
        }

        /// <summary>
        /// Each dictionary key indexes flags, and each entry pops in 0.1 s after the one before.
        /// The wait of count * 0.1 + 0.3 s covers the last delay plus its 0.3 s scale, e.g. four
        /// flags give 0.7 s; an empty dictionary still finishes after 0.3 s.
        /// </summary>
        public void OnFlagDone(Dictionary<int, Sprite> flagDic)
        {
            rope.gameObject.SetActive(true);
            BlockLayer.Show("BlockLayer2");
            int count = 0;
            foreach (var flag in flagDic)
            {
                count++;
                flags[flag.Key].gameObject.SetActive(true);
                flags[flag.Key].GetComponent<SpriteRenderer>().sprite = flag.Value;
                flags[flag.Key].transform.localScale = Vector3.zero;
                flags[flag.Key].transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(count * 0.1f).OnStart(() =>
                {
                    AudioManager.Instance.PlaySoundEffect("UI/button_common");
                });
            }
            StartCoroutine(DelayCallBack(count * 0.1f + 0.3f, () =>
            {
                BlockLayer.Remove();
                SetToolDone(tools[3].gameObject);
            }));
        }

        public void OnSaladToolClick()
        {
            BasePopUp.Show<SaladPopup>("SaladPopup", tools[4].transform);
        }

        public void OnSaladDone(SaladPopup saladPopup)
        {
            var bowl = saladPopup.bowl.GetComponent<Bone2D.Armature>();
            // The bowl gets sorting order 3 for the flight and goes back to the "Default" layer,
            // order 0, on landing. SetParent keeps the bowl's world position, so the jump starts
            // from where the popup left it.
            bowl.sortingOrder = 3;
            bowl.transform.SetParent(saladPos);
            BlockLayer.Show("BlockLayer2");
            bowl.transform.DOScale(Vector3.one * 0.4f, 1);
            // Over one second the bowl jumps to saladPos's origin and scales to 0.4.
            bowl.transform.DOLocalJump(Vector3.zero, 1, 1,1).OnComplete(()=> 
            {
                bowl.sortingLayerName = "Default";
                bowl.sortingOrder = 0;
                PlaySmallParticle(saladPos.position);
                SetToolDone(tools[4].gameObject);
                BlockLayer.Remove();
            });
        }

        public void PlaySmallParticle(Vector3 position)
        {
            // A single shared particle system is moved and replayed, so a second call moves the
            // effect away from the first.
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }

        /// <summary>
        /// Drag and raycast are turned off at once so the tool can't be used during the 1.8 s
        /// wrap-up. The star effect is loaded from Resources after 1.5 s and destroyed when its
        /// move ends.
        /// </summary>
        private void SetToolDone(GameObject t)
        {
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            CollisionTriggerTool ctt = t.GetComponent<CollisionTriggerTool>();
            if (ctt)
            {
                ctt.SetDragEnable(false);
            }
            Image tImage = t.GetComponent<Image>();
            if (tImage)
            {
                tImage.raycastTarget = false;
            }
            StartCoroutine(DelayCallBack(1.5f, () =>
            {
                AudioManager.Instance.PlaySoundEffect("UI/tool_done");
                var StarAnimImageRes = Resources.Load<Transform>("StarAnimImage");
                var StarAnimImage = Instantiate(StarAnimImageRes);
                // The star flies to a point 0.2 units right of the tool after a 0.5 s delay.
                StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f, 0, 0), 0.5f).SetDelay(0.5f).OnComplete(() =>
                  {
                      Destroy(StarAnimImage.gameObject);
                  });
            }));
            LevelPageManager.Instance.quanpingParticle.Play();
            StartCoroutine(DelayCallBack(1.8f, () =>
            {
                // OnComplete is delivered by SendMessage to the tool's components, which
                // presumably set the Complete flag counted below; raycast comes back on only after
                // this.
                t.SendMessage("OnComplete");
                if (tImage)
                {
                    tImage.raycastTarget = true;
                }
                int count = 0;
                foreach (var tc in tools)
                {
                    if (tc.Complete)
                    {
                        count++;
                    }
                }
                // Five is the number of tools, so the finish story starts only when every one
                // reports Complete.
                if (count == 5)
                {
                    StartCoroutine(StartFinishStory());
                }
                else if (useToolInOrder)
                {
                    // With count completed tools, tools[count] is the next one, e.g. two done
                    // unlocks tools[2].
                    UIToolCompleteCheck utc = tools[count];
                    utc.SetTouchEnable(true);
                }
            }));
        }

        /// <summary>
        /// Waits 0.5 s, hides the first bar, waits 0.8 s more, then enables and scales the finish
        /// story before starting it. OnGameDone is subscribed after StartStory and marks the level
        /// complete when the story ends.
        /// </summary>
        IEnumerator StartFinishStory()
        {
            yield return new WaitForSeconds(0.5f);
            LevelPageManager.Instance.uiController.HideFirstBar();
            yield return new WaitForSeconds(0.8f);
            //开始完成故事镜头
            finishStory.enabled = true;
            finishStory.transform.localScale = Vector3.one;
            finishStory.StartStory();
            finishStory.OnStoryEnd += OnGameDone;
        }

        public void OnGameDone()
        {
            //第一关完成
            LevelPageManager.Instance.SetLevelComplete();
        }
    }
}
