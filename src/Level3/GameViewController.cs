/*
 * Runs one level as a fixed chain of animated steps: an intro story, five tool interactions, a
 * bottle-and-spoon finale and a closing story. Drag and click handlers receive a
 * CollisionTriggerTool, change sprites, slots and tweens, and each tool step ends by calling
 * SetToolDone. SetToolDone counts the Complete flags in tools; at five it starts FinishGame,
 * otherwise in ordered mode it unlocks the next tool by index. Shared fields carry progress
 * between repeated hover calls: sprinkProgress, stickProgress, woodCount and herbTarget. Most
 * animations are bracketed by BlockLayer.Show and BlockLayer.Remove so that input is ignored while
 * they play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Bone2D;
using Spine.Unity;
using Object = UnityEngine.Object;

namespace Level3
{
    /// <summary>
    /// The public fields are serialized by Unity and set in the inspector, so every reference used
    /// below must be assigned in the scene.
    /// </summary>
    public class GameViewController : BaseView
    {
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder;
        
        [Space]
        public Transform container;

        [Space] public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        public Transform gaming;

        [Space] 
        public UIToolCompleteCheck[] tools;
        /// <summary>
        /// Progress is reported under two keys, "SprinkTool" and "StickTool", and each key is fed
        /// by its own float field.
        /// </summary>
        public ProgressIndicator progress;
        
        [Header("#工具一 花洒")]
        public Transform herbBasket;

        [Header("#工具二 草药")]
        public Transform herbDonePos;

        [Header("#工具三 捣锤")]
        public Armature bowlFall;
        public Transform bowl1;
        public Transform bowl2;
        public Transform fallPos;
        public Armature boiler;
        public Button clicker;
        public ParticleSystem fallParticle;
        public Transform waterAudio;
        
        [Header("#工具四 木柴")] 
        public Transform[] woodTools;
        public Transform woodMask;
        public Transform[] woodTargetPos;
        public Transform fire;

        [Header("#工具五 魔法药水")] 
        public Armature waterArmature;
        /// <summary>
        /// Its displayIndex is chosen from the name of the selected potion button in OnWaterSelect.
        /// </summary>
        public Slot waterSlot;
        public ParticleSystem mixParticle;
        public ParticleSystem waterFall;

        [Header("#变身游戏")]
        public Armature bottle;
        public RectTransform spoonTool;
        public ParticleSystem spoonFall;
        public ParticleSystem bottleFall;
        public Transform tool3Group, tool4Group,tool5Group;
        public Armature lv3_1;
        public SkeletonAnimation lv3_1Sk;
        public LegDrag legDrag;
        public Transform magic;

        /// <summary>
        /// Grows by 0.0025 on each sprinkler hover call and by another 0.025 when a patch fades
        /// out; a patch that starts fully opaque takes about 90 calls to reach 0.1 alpha, which
        /// adds roughly 0.225 + 0.025 = 0.25.
        /// </summary>
        private float sprinkProgress;
        private Transform herbTarget;
        /// <summary>
        /// Grows by 0.005 on each pestle hover call, so a slot that starts at alpha 0 needs 200
        /// calls to reach alpha 1 and adds 1.0 here.
        /// </summary>
        private float stickProgress;
        /// <summary>
        /// Index of the wood piece currently in play; it is incremented after each piece lands, and
        /// reaching 4 finishes the wood step.
        /// </summary>
        private int woodCount;

        /// <summary>
        /// callBack is invoked directly with no null check, so callers must pass a delegate; the
        /// gameplay root is shown right after the callback returns.
        /// </summary>
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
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

        //显示主体动画
        void ShowMainArmature()
        {
            // Restores full scale before activation so the gameplay root is visible even if its
            // scale was left at zero.
            gaming.localScale = Vector3.one;
            gaming.gameObject.SetActive(true);
        }

        /// <summary>
        /// Activates trans if needed and tweens it to pos; pos is read as a local position when
        /// isLocalMove is true and as a world position otherwise, and the callback runs before the
        /// input block is lifted.
        /// </summary>
        void ShowTransform(Transform trans, Vector3 pos, UnityAction callBack = null,float duration = 0.7f,bool isLocalMove = true, Ease ease = Ease.OutBack)
        {
            //播放动画
            if (!trans.gameObject.activeSelf)
            {
                trans.gameObject.SetActive(true);
            }

            // Input stays blocked for the whole tween, and each completion branch removes the
            // block exactly once.
            BlockLayer.Show("BlockLayer2");
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
            if (isLocalMove)
            {
                trans.DOLocalMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    //移动完成
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }

                    BlockLayer.Remove();
                });    
            }
            else
            {
                trans.DOMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    //移动完成
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }

                    BlockLayer.Remove();
                });    
            }
        }
        
        /// <summary>
        /// An inactive target returns immediately without tweening or invoking callBack, so any
        /// follow-up code placed in the callback is then skipped.
        /// </summary>
        void HideTransform(Transform trans, Vector3 pos, UnityAction callBack = null,float duration = 0.7f,bool isLocalMove = true, Ease ease = Ease.InBack)
        {
            //播放动画
            if (!trans.gameObject.activeSelf)
            {
                return;
            }

            BlockLayer.Show("BlockLayer2");
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
            if (isLocalMove)
            {
                trans.DOLocalMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    //移动完成
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }

                    // The object is deactivated after the callback runs, so the callback still
                    // sees it active.
                    trans.gameObject.SetActive(false);
                    BlockLayer.Remove();
                });    
            }
            else
            {
                trans.DOMove(pos, duration).SetEase(ease).OnComplete(() =>
                {
                    //移动完成
                    if (callBack != null)
                    {
                        callBack.Invoke();
                    }

                    trans.gameObject.SetActive(false);
                    BlockLayer.Remove();
                });    
            }
        }

        #region 工具一 花洒
        
        /// <summary>
        /// Dragging stays off while the herb basket slides in to x 0.64; only then is the drag
        /// re-enabled and the hand hint pointed at the tool.
        /// </summary>
        public void OnSprinkToolClick(CollisionTriggerTool tool)
        {
            tool.SetDragEnable(false);

            // Clearing clickTool on the first tool entry means the click handling for this tool is
            // not reused once it has been opened.
            tools[0].clickTool = false;
            ShowTransform(herbBasket, new Vector3(0.64f, herbBasket.position.y, herbBasket.position.z),()=>
            {
                //可以拖动
                tool.SetDragEnable();
                LevelPageManager.Instance.uiController.ShowDragToolHandTip(tool.transform.position);
            });
        }

        /// <summary>
        /// Each call fades the hovered patch, which is the SpriteRenderer on the collider's parent,
        /// by 0.01 alpha and adds to the sprinkler progress bar.
        /// </summary>
        public void OnSprinkToolHover(CollisionTriggerTool tool)
        {
            SpriteRenderer sprite = tool.currentCollider.transform.parent.GetComponent<SpriteRenderer>();
            Color c = sprite.color;
            c.a -= 0.01f;
            //每次减少1%
            sprinkProgress += 0.0025f;
            progress.setProgress("SprinkTool",sprinkProgress);
            sprite.color = c;
            // The patch counts as washed at 0.1 alpha, not 0, which gives a bonus of 0.025
            // progress and removes its collider.
            if (c.a <= 0.1f)
            {
                PlaySmallParticle(tool.currentCollider.transform.position);
                sprinkProgress += 0.025f;
                progress.setProgress("SprinkTool",sprinkProgress);
                
                tool.RemoveCurrentCollider(()=>
                {
                    // Inside the removal callback the tool is locked, sent back to its start, and
                    // marked done only after the return tween ends.
                    tool.SetDragEnable(false);
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        SetToolDone(tools[0].gameObject);
                    };
                });
            }
        }

        #endregion


        #region 工具二 草药

        /// <summary>
        /// Opens the herb popup and passes herbBasket to it; the popup reports back through
        /// OnHerbDone.
        /// </summary>
        public void OnHerbClick()
        {
            BasePopUp.Show<HerbPopup>("HerbPopup",herbBasket);
        }

        /// <summary>
        /// Hides the basket, moves the chosen herb into the tray with a jump, and after landing
        /// completes the herb step and reveals the pestle for the next step.
        /// </summary>
        public void OnHerbDone(HerbPopup herbPopup)
        {
            //关闭草药篮子的portal 动画，显示草药
            BlockLayer.Show("BlockLayer2");
            herbBasket.gameObject.SetActive(false);

            herbTarget = herbPopup.target;
            // Re-parenting comes first so that the local jump target Vector3.zero means the origin
            // of herbDonePos: power 2, one hop, one second.
            herbTarget.parent = herbDonePos;
            //草药落入托盘
            herbTarget.DOLocalJump(Vector3.zero, 2f, 1, 1).OnComplete(()=>
            {
                // After landing, the herb's Armature is put on the Default sorting layer at order
                // 0 so it sorts with the other scene objects.
                herbTarget.GetComponent<Armature>().sortingLayerName = "Default";
                herbTarget.GetComponent<Armature>().sortingOrder = 0;
                
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = herbTarget.transform.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                
                SetToolDone(tools[1].gameObject);
                
                bowlFall.gameObject.SetActive(true);
                BlockLayer.Remove();
            });
        }

        #endregion


        #region 工具三 捣锤

        /// <summary>
        /// This step runs opposite to the sprinkler: each hover call raises the slot's alpha by
        /// 0.005, and the step completes when alpha reaches 1.
        /// </summary>
        public void OnStickToolHover(CollisionTriggerTool tool)
        {
            Slot sprite = tool.currentCollider.transform.parent.GetComponent<Slot>();
            Color c = sprite.color;
            c.a += 0.005f;
            stickProgress += 0.005f;
            progress.setProgress("StickTool",stickProgress);
            sprite.color = c;
            if (c.a >= 1f)
            {
                PlaySmallParticle(tool.currentCollider.transform.position);

                // The chain that follows is: the collider is removed, the tool returns, the bowls
                // appear, the herb tray hides, the pestle drops to fallPos, the boiler slides in,
                // and a clicker with a hand hint is placed over fallPos.
                tool.RemoveCurrentCollider(()=>
                {
                    tool.SetDragEnable(false);
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        bowl1.gameObject.SetActive(true);
                        bowl2.gameObject.SetActive(true);
                        herbDonePos.gameObject.SetActive(false);
                        //落下捣锤
                        bowlFall.transform.DOMove(fallPos.position, 0.5f).OnComplete(() =>
                        {
                            //引导显示锤药工具
                            ShowTransform(boiler.transform, new Vector3(0.46f, boiler.transform.position.y,boiler.transform.position.z),
                                ()=>
                                {
                                    LevelPageManager.Instance.uiController.handClickTip.transform.position = fallPos.position;
                                    LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
                                    LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
                                    
                                    clicker.transform.position = fallPos.position;
                                    clicker.gameObject.SetActive(true);
                                    // The listener deactivates the clicker and clears all
                                    // listeners, so only the first click starts FallAnim.
                                    clicker.onClick.AddListener(()=>
                                    {
                                        StartCoroutine(FallAnim());
                                        clicker.gameObject.SetActive(false);
                                        clicker.onClick.RemoveAllListeners();
                                        LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
                                    });
                                });
                        });
                    };
                });
            }
        }

        /// <summary>
        /// The pestle and boiler animations start together, and the boiler's completion callback
        /// stops the pour, slides the pestle out to x 6 and completes tool three.
        /// </summary>
        IEnumerator FallAnim()
        {
            //播放捣锤动画
            bowlFall.PlayAnimation("animation");
            boiler.PlayAnimation("animation",()=>
            {
                fallParticle.Stop();
                waterAudio.gameObject.SetActive(false);
                HideTransform(bowlFall.transform, new Vector3(6f, bowlFall.transform.position.y,bowlFall.transform.position.z),
                    () =>
                    {
                        SetToolDone(tools[2].gameObject);
                    });
            },0);

            // The pour effect and water sound start half a second in, so the stop in the boiler
            // callback only comes after this start if the boiler animation lasts longer than 0.5
            // s.
            yield return new WaitForSeconds(0.5f);
        
            fallParticle.Play();
            waterAudio.gameObject.SetActive(true);
        }

        #endregion


        #region 工具四 木柴

        /// <summary>
        /// Swaps the wood tool icon for the first draggable piece, woodTools[woodCount], which
        /// grows to half scale; input stays blocked until the grow tween ends.
        /// </summary>
        public void ShowWoodTool()
        {
            BlockLayer.Show("BlockLayer2");
            woodMask.gameObject.SetActive(true);
            tools[3].clickTool = false;
            tools[3].gameObject.SetActive(false);
            woodTools[woodCount].gameObject.SetActive(true);
            woodTools[woodCount].DOScale(Vector3.one * 0.5f, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Vo/66");
                // The closure reads woodCount when the tween completes, not when it starts;
                // nothing changes it before then, so it still points at the piece just shown.
                LevelPageManager.Instance.uiController.ShowDragToolHandTip(woodTools[woodCount].position);
                
                BlockLayer.Remove();
            });
        }
        
        /// <summary>
        /// Turns off dragging and auto-return, snaps the dragged piece onto the hovered slot, hides
        /// it by setting its scale to zero, then moves the slot's own object to its stack position.
        /// </summary>
        public void OnWoodHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            tool.drager.releaseAutoBack = false;
            tool.currentCollider.transform.GetChild(0).gameObject.SetActive(false);
            tool.transform.DOMove(tool.currentCollider.transform.parent.position, 0.3f).OnComplete(()=>
            {
                //变小隐藏
                tool.transform.localScale = Vector3.zero;
                // Takes x and y from the target but keeps the slot object's own z; for example,
                // with woodCount 0 it lands at woodTargetPos[0] at its current depth.
                Vector3 SetvalPos = new Vector3(woodTargetPos[woodCount].position.x, woodTargetPos[woodCount].position.y,
                    tool.currentCollider.transform.parent.position.z);
                tool.currentCollider.transform.parent.GetComponent<SpriteRenderer>().color = Color.white;
            
                LevelPageManager.Instance.PlayRandomSoundImmediately();
                tool.currentCollider.transform.parent.DOMove(SetvalPos, 1f).OnComplete(() =>
                {
                    PlaySmallParticle(tool.currentCollider.transform.parent.position);
                    // The count goes up before the check, so after the fourth landing it equals 4;
                    // for counts 1 to 3 the else branch reveals woodTools[1] to woodTools[3].
                    woodCount++;
                    if (woodCount == 4)
                    {
                        fire.gameObject.SetActive(true);
                        woodMask.gameObject.SetActive(false);
                        // The tool icon is reactivated at zero scale and grown back, and only then
                        // is the step marked done and input unblocked.
                        tools[3].gameObject.SetActive(true);
                        tools[3].transform.localScale = Vector3.zero;
                        tools[3].transform.DOScale(Vector3.one, 0.7f).OnComplete(() =>
                        {
                            SetToolDone(tools[3].gameObject);
                            BlockLayer.Remove();
                        });
                    }
                    else
                    {
                        woodTools[woodCount].gameObject.SetActive(true);
                        woodTools[woodCount].DOScale(Vector3.one * 0.5f, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
                        {
                            LevelPageManager.Instance.uiController.ShowDragToolHandTip(woodTools[woodCount].position);
                            BlockLayer.Remove();
                        });
                    }
                });
            });
        }

        #endregion



        #region 工具五 魔法药水

        /// <summary>
        /// Parks the potion tool at the "SetPos" child of the hovered slot, keeps it there by
        /// turning off auto-return, and shows the selection bar that drives OnWaterSelect and
        /// OnWaterConfirm.
        /// </summary>
        public void OnWaterToolHover(CollisionTriggerTool tool)
        {
            tool.SetDragEnable(false);
            tool.drager.releaseAutoBack = false;
            tool.transform.DOMove(tool.currentCollider.transform.parent.Find("SetPos").position, 0.7f);
            LevelPageManager.Instance.uiController.ShowSecondBar();
        }

        public void OnWaterSelect(GameObject go)
        {
            // The digits after the first five characters become a zero-based index, so a name such
            // as "Water3" gives 3 - 1 = 2; a shorter name or non-numeric text makes this throw.
            int count = int.Parse(go.name.Substring(5)) - 1;
            waterSlot.displayIndex = count;
            LevelPageManager.Instance.PlayRandomSound();
        }

        public void OnWaterConfirm()
        {
            StartCoroutine(WaterAnim());
        }

        /// <summary>
        /// The timeline is: open, with "3_fall" chained on its completion; the pour starts at 1.83
        /// s, the mix particles at 2.83 s, and the pour stops at 3.63 s, after which the tool
        /// returns home and the step completes.
        /// </summary>
        IEnumerator WaterAnim()
        {
            waterArmature.PlayAnimation("2_open",()=>
            {
                waterArmature.PlayAnimation("3_fall");
            },0);
            yield return new WaitForSeconds(1.83f);
            waterFall.Play();
            waterAudio.gameObject.SetActive(true);
            yield return new WaitForSeconds(1f);
            mixParticle.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.8f);
            waterFall.Stop();
            waterAudio.gameObject.SetActive(false);
            var tool = tools[4].GetComponent<CollisionTriggerTool>();
            tool.drager.BackPosition();
            tool.drager.OnTweenOverAction += (obj) =>
            {
                SetToolDone(tools[4].gameObject);
            };
        }

        #endregion

        #region 变身游戏

        /// <summary>
        /// All calls share one particle system from LevelPageManager, so calls that overlap move
        /// that same system instead of spawning new ones.
        /// </summary>
        public void PlaySmallParticle(Vector3 position)
        {
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }

        /// <summary>
        /// Locks the tool right away, turning off dragging and, for an Image, raycasts, and plays
        /// the full-screen particles; the star fly-in follows at 1.5 s and the completion logic at
        /// 1.8 s.
        /// </summary>
        void SetToolDone(GameObject t)
        {
            AudioManager.Instance.PlaySoundEffect("UI/shiny");

            CollisionTriggerTool tool = t.GetComponent<CollisionTriggerTool>();
            if (tool)
            {
                tool.SetDragEnable(false);
            }

            Image image = t.GetComponent<Image>();
            if (image)
            {
                image.raycastTarget = false;
            }
            StartCoroutine(DelayCallBack(1.5f, () =>
            {
                AudioManager.Instance.PlaySoundEffect("UI/tool_done");
                // The star is created with no parent from the "StarAnimImage" resource, waits 0.5
                // s, flies to 0.2 units right of the tool, and is destroyed when it arrives.
                var StarAnimImage = Object.Instantiate(Resources.Load<Transform>("StarAnimImage"));
                StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f, 0, 0), 0.5f).SetDelay(0.5f).OnComplete(
                    () =>
                    {
                        Destroy(StarAnimImage.gameObject);
                    });
            }));
            
            LevelPageManager.Instance.quanpingParticle.Play();
            StartCoroutine(DelayCallBack(1.8f, () =>
            {
                // The "OnComplete" message is sent before counting, so the Complete flag that the
                // count reads can reflect the tool just finished.
                t.SendMessage("OnComplete");
                if(image) image.raycastTarget = true;
                int completeCount = 0;
                foreach (var check in tools)
                {
                    if (check.Complete)
                    {
                        completeCount++;
                    }
                }

                // The finale starts only when exactly five tools are complete; otherwise, in
                // ordered mode, a count of 3 unlocks tools[3], the wood step.
                if(completeCount == 5)
                {
                    StartCoroutine(FinishGame());
                }else if (useToolInOrder)
                {
                    var tool = tools[completeCount];
                    tool.SetTouchEnable();
                }
            }));
            
        }

        /// <summary>
        /// Hides the first bar after 0.5 s and, 0.8 s later, slides the bottle to local (-1.75,
        /// -0.36, 0) and the spoon to anchored x 190; each slide places and removes its own input
        /// block.
        /// </summary>
        IEnumerator FinishGame()
        {
            yield return new WaitForSeconds(0.5f);
            LevelPageManager.Instance.uiController.HideFirstBar();
            yield return new WaitForSeconds(0.8f);
            ShowTransform(bottle.transform, new Vector3(-1.75f, -0.36f, 0), null, 0.7f, true, Ease.OutBack);
            spoonTool.gameObject.SetActive(true);
            
            BlockLayer.Show("BlockLayer2");
            spoonTool.DOAnchorPosX(190, 0.7f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() =>
            {
                LevelPageManager.Instance.uiController.ShowHandTip(spoonTool.transform.position, Vector2.zero,1);
                BlockLayer.Remove();
            });
        }

        //勺子拖动
        public void OnSpoonToolHover(CollisionTriggerTool tool)
        {
            // offset is the vector from the tool's trigger point to the hovered collider, and
            // moving by it relatively puts the trigger point on the collider; for example,
            // collider (2,1) and trigger (1.5,0.5) give a move of (0.5,0.5).
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            Vector3 offset = tool.currentCollider.transform.position - tool.drager.triggerPos.position;
            // setPos and offset are read before RemoveCurrentCollider, and the closures below use
            // these stored values rather than currentCollider.
            Transform setPos = tool.currentCollider.transform.parent.Find("SetPos");
            tool.RemoveCurrentCollider();
            tool.transform.DOMove(offset, 0.5f).SetRelative().OnComplete(() =>
            {
                Armature waterAnim = tool.transform.GetChild(0).GetComponent<Armature>();
                waterAnim.PlayAnimation("animation", () =>
                {
                    tool.transform.DOMove(setPos.position, 0.7f).OnComplete(() =>
                    {
                        StartCoroutine(SpoonAnim());
                        BlockLayer.Remove();
                    });
                },0);
            });
        }

        /// <summary>
        /// The timeline is: the bottle opens, the pour starts at 1.2 s, the fill starts at 1.7 s,
        /// the pour stops at 3.7 s, then the spoon and the tool groups 3, 4 and 5 slide out to the
        /// right and are deactivated.
        /// </summary>
        IEnumerator SpoonAnim()
        {
            bottle.PlayAnimation("2_open");
            yield return new WaitForSeconds(1.2f);
            spoonFall.Play();
            waterAudio.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            bottle.PlayAnimation("3_fill");
            yield return new WaitForSeconds(2f);
            spoonFall.Stop();
            waterAudio.gameObject.SetActive(false);
            //关闭装置
            spoonTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InBack);
            yield return new WaitForSeconds(0.7f);
            tool3Group.DOMoveX(6, 0.7f).OnComplete(() =>
            {
                tool3Group.gameObject.SetActive(false);
            });
            tool4Group.DOMoveX(6, 0.7f).OnComplete(() =>
            {
                tool4Group.gameObject.SetActive(false);
            });
            tool5Group.DOMoveX(6, 0.7f).OnComplete(() =>
            {
                tool5Group.gameObject.SetActive(false);
            });
            
            
            yield return new WaitForSeconds(0.7f);
            //变身
            lv3_1.transform.localScale = Vector3.zero;
            lv3_1Sk.transform.localScale = Vector3.one;
            lv3_1Sk.AnimationState.SetAnimation(0,"changein",false);
            yield return new WaitForSeconds(1);
            lv3_1Sk.AnimationState.SetAnimation(0,"changestandby",true);

            //提取魔法药水
            clicker.transform.position = bottle.transform.position;
            clicker.gameObject.SetActive(true);
            // Clearing the listeners first leaves exactly one handler on the shared clicker, which
            // the pestle step also uses.
            clicker.onClick.RemoveAllListeners();
            clicker.onClick.AddListener(() =>
            {
                StartCoroutine(BottleAnim());
                LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
                clicker.onClick.RemoveAllListeners();
            });
            
            
            LevelPageManager.Instance.uiController.handClickTip.transform.position = clicker.transform.position;
            LevelPageManager.Instance.uiController.handClickTip.transform.SetAsLastSibling();
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
        }

        /// <summary>
        /// The bottle rises to (-2, 1.2) over 1 s, then drifts toward x 1 over 5 s while pouring;
        /// the pour stops at 5.5 s, and the bottle slides out at 6 s.
        /// </summary>
        IEnumerator BottleAnim()
        {
            BlockLayer.Show("BlockLayer2");

            bottle.PlayAnimation("5_fall");
            bottle.transform.DOMoveY(1.2f, 1);
            bottle.transform.DOMoveX(-2f, 1);
            
            yield return new WaitForSeconds(1);
            bottleFall.Play();
            waterAudio.gameObject.SetActive(true);
            bottle.transform.DOMoveX(1f, 5f);
            yield return new WaitForSeconds(0.5f);
            
            legDrag.gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("Sounds/LV3/magical");
            // The leg is shown but its collider stays off until the bottle has left, so it cannot
            // be dragged during the pour.
            legDrag.GetComponent<BoxCollider2D>().enabled = false;
            
            yield return new WaitForSeconds(4f);
            bottleFall.Stop();
            waterAudio.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            HideTransform(bottle.transform, new Vector3(6f, bottle.transform.position.y, 0), () =>
            {
                //可以拖动腿更换
                AudioManager.Instance.PlaySoundEffect("Vo/68");
                // When the leg drag completes, the magic effect plays, the Spine skeleton plays
                // "jump", and the timed finish story is started.
                legDrag.onComplete.AddListener(() =>
                {
                    //魔法药水关闭引导，显示飞环
                    LevelPageManager.Instance.uiController.HideHandTip();
                    
                    AudioManager.Instance.PlaySoundEffect("Sounds/LV3/magic", 1f, 1f);
                    magic.gameObject.SetActive(true);
                    lv3_1.transform.localScale = Vector3.zero;
                    lv3_1Sk.transform.localScale = Vector3.one;
                    lv3_1Sk.AnimationState.SetAnimation(0,"jump",false);
                    StartCoroutine(StartFinishStory());
                                
                    AudioManager.Instance.PlaySoundEffect("Sounds/LV3/jump",1f,3.8f);
                    AudioManager.Instance.PlaySoundEffect("Sounds/LV3/jump",1f,4.6f);
                });
                legDrag.GetComponent<BoxCollider2D>().enabled = true;
                // The hand hint points from the leg to a spot two units below it, showing the drag
                // direction.
                LevelPageManager.Instance.uiController.ShowHandTip(legDrag.transform.position, new Vector3(legDrag.transform.position.x, legDrag.transform.position.y - 2, legDrag.transform.position.z), 1);
                BlockLayer.Remove();
            });
        }

        /// <summary>
        /// Waits 5.833 s, hides the skeleton and the gameplay root, then enables and plays the
        /// closing story, which calls OnGameDone when it ends.
        /// </summary>
        IEnumerator StartFinishStory()
        {
            yield return new WaitForSeconds(5.833f);
            lv3_1Sk.transform.localScale = Vector3.zero;
            gaming.gameObject.SetActive(false);
            finishStory.enabled = true;
            finishStory.transform.localScale = Vector3.one;
            finishStory.StartStory();
            
            finishStory.OnStoryEnd += OnGameDone;
        }

        public void OnGameDone()
        {
            // Marks the level complete through LevelPageManager; this is the last step of the
            // chain.
            LevelPageManager.Instance.SetLevelComplete();
        }
        
        #endregion
    }
}
