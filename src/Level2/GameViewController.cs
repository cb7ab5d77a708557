/*
 * Runs one level: an opening story, then five tool tasks (a menu, a layered pizza, a coffee
 * machine, tea and ice cream), then a closing story that ends the level. Each task opens from a
 * toolbar tool, usually cross-fades from stage1 to stage2 through ShowStage, and chains DOTween
 * callbacks that slide tools in and out, play sounds and particles and show hand tips. The
 * instance fields hold the state shared across the many callbacks: the visible stage, dough, cream
 * and chocolate progress, and the chosen cream flavor. Each finished task calls SetToolDone. Once
 * five tools report Complete, StartFinishStory plays the ending and calls
 * LevelPageManager.SetLevelComplete. Most steps wrap their animations in BlockLayer.Show and
 * BlockLayer.Remove pairs, so input is blocked while a chain runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Level2
{
    /// <summary>
    /// Every handler here is public and takes the tool or GameObject that raised it, and the
    /// handlers for one task are meant to run in a set sequence, each one bringing in the next
    /// tool.
    /// </summary>
    public class GameViewController : BaseView
    {
        #region define
        /// <summary>
        /// When true, SetToolDone enables touch only on tools[c], where c is the number of
        /// completed tools, so the order of the tools array sets the order of play.
        /// </summary>
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder= false;
        
        [Space]
        public Transform container;
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        public Transform gaming;
        [Space]
        public UIToolCompleteCheck[] tools;

        /// <summary>
        /// Anchored rest position of the spoon tool. OnSelectCream accepts a pick only when the
        /// spoon is within 0.1 of this point, and it returns the spoon here after each scoop.
        /// </summary>
        private Vector3 cachePosition = new Vector3( 190, -218, 0);
        /// <summary>
        /// One shared progress bar, addressed by the keys "RollingTool", "MachineCoffee",
        /// "HeaterCoffer", "TeaHeater" and "ChocolateTool".
        /// </summary>
        public ProgressIndicator progress;
        
        [Header("#场景")]
        ///<summary>
        /// Image mask
        ///</summary>
        public Image mask;
        ///<summary>
        /// Transform stage1
        ///</summary>
        public Transform stage1;
        ///<summary>
        /// Transform stage2
        ///</summary>
        public Transform stage2;
        ///<summary>
        /// Armature mainArmature
        ///</summary>
        public Bone2D.Armature mainArmature;
        public Transform alanMouse;
        
        [Header("#工具一 菜单")]
        public Transform menu;
        public Material menuMaterial;
        public RenderTexturePainter menuPainter;
        public SpriteRenderer menuPattern;
        public Transform menuContainer;
        
        [Header("#工具二 擀面杖")]
        public Transform tool2Group;
        /// <summary>
        /// StartFinishStory deactivates every entry once the eating animation has waited its time.
        /// </summary>
        public List<Transform> hideTransformsWhenFinish = new List<Transform>();
        public RectTransform rollingTool;
        public RectTransform ketchupTool;
        public RectTransform cheesesTool;
        public Transform doughParent;
        /// <summary>
        /// Stacked dough sprites that are cross-faded one after another. The last entry is the
        /// finished base, and the ketchup, cheese and pizza popup steps all aim at its position.
        /// </summary>
        public SpriteRenderer[] doughes;
        public SpriteRenderer ketchup;
        public SpriteRenderer cheeses;
        public Transform roastPizza;

        [Header("#工具三 咖啡机")]
        public Transform tool3Group;
        public Transform coffeeMachine;
        public RectTransform coffeeBagTool;
        public SpriteRenderer coffeeInBowl;
        public Transform greenLight;
        public Transform redLight;
        public Transform machineLeft;
        public SpriteRenderer coffeeInLeft;
        public Transform handleAnchor;
        /// <summary>
        /// Its onComplete event starts HandleAnim. StartHandleGame adds all three listeners.
        /// </summary>
        public UGUIRotater handleRotater;
        public Transform pot;
        public SpriteRenderer water;
        public SpriteRenderer waterCoffee;
        public RectTransform coffeeBoxTool;
        public RectTransform potLidTool;
        public Transform heater;
        public Transform coffeeCup;
        public RectTransform coffeePotTool;
        public Transform cupAudio;
        /// <summary>
        /// Animated hint that stays visible until the handle is first dragged.
        /// </summary>
        public Transform tip;
        
        [Header("#工具四 花茶")]
        public Transform tool4Group;
        public Transform teaHeater;
        public Transform teaCup;
        public RectTransform teaPotTool;
        /// <summary>
        /// The four frame displays below get the same displayIndex from OnTeaSelect, so the UI pot,
        /// the stage pot, the water pot and the cup all show the chosen tea.
        /// </summary>
        public DisplaySpriteFrames teaPotFramesInUI;
        public DisplaySpriteFrames teaPotFramesInStage;
        public DisplaySpriteFrames waterPotFramesInStage;
        public DisplaySpriteFrames teaCupFrames;
        
        [Header("#工具五 冰淇淋")]
        public Transform tool5Group;
        public Transform iceCup;
        public RectTransform spoonTool;
        public DisplaySpriteFrames spoonCream;
        /// <summary>
        /// Three cup slots, filled in order as creamCount goes up. creams[0] is also the hand tip
        /// target for the chocolate step.
        /// </summary>
        public DisplaySpriteFrames[] creams;
        public Transform targetCream;
        /// <summary>
        /// Active only while something can be dropped on the cup: after a scoop is picked and
        /// during the chocolate step.
        /// </summary>
        public Transform cupCollider;
        public RectTransform chocolateTool;
        public SpriteRenderer chocolate;

        /// <summary>
        /// The stage now visible. ShowMainArmature sets it to stage1, and ShowStage reads it to
        /// hide the old stage, so ShowMainArmature has to run before the first ShowStage.
        /// </summary>
        private Transform currentStage;
        /// <summary>
        /// Index of the dough layer now fading out; the layer at index+1 fades in. ResetTool2 sets
        /// it back to 0.
        /// </summary>
        private int currentDoughIndex;
        /// <summary>
        /// Goes up by 0.005 on each rolling hover, so 200 hovers fill the bar.
        /// </summary>
        private float rollingProgress;
        /// <summary>
        /// Flavor held on the spoon, parsed from the name of the clicked ball. 0 means the spoon is
        /// empty: OnSpoonToolHover ignores hovers while it is 0 and sets it back to 0 after each
        /// drop.
        /// </summary>
        private int currentCreamIndex;
        /// <summary>
        /// Number of cup slots already filled. It is the index of the next creams entry, and the
        /// spoon phase ends when it reaches 3.
        /// </summary>
        private int creamCount;
        /// <summary>
        /// Goes up by 0.01 on each chocolate hover, in step with the chocolate alpha.
        /// </summary>
        private float chocolateProgress;
        #endregion
        
        /// <summary>
        /// Starts the opening story and, when it ends, runs callBack and then ShowMainArmature.
        /// Each call adds one more OnStoryEnd handler, so a second call would run both actions
        /// twice when the story ends.
        /// </summary>
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing",1,0);
            startStory.StartStory();
            startStory.OnStoryEnd += () =>
            {
                callBack();
                ShowMainArmature();
            };
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }
        
        /// <summary>
        /// Sets three material properties on the menu material, makes stage1 the current stage, and
        /// shows the gaming root at unit scale.
        /// </summary>
        private void ShowMainArmature()
        {
            menuMaterial.SetFloat("_Hue", 0f);
            menuMaterial.SetFloat("_Saturation", 0f);
            menuMaterial.SetFloat("_Value", 3f);
            currentStage = stage1;
            gaming.localScale = Vector3.one;
            gaming.gameObject.SetActive(true);
        }

        /// <summary>
        /// 场景切换
        /// </summary>
        public void ShowStage(Transform stage, UnityAction callBack = null)
        {
            BlockLayer.Show("BlockLayer2");
            // Moving the mask to last sibling draws it over everything else under the same parent.
            mask.transform.SetAsLastSibling();
            mask.gameObject.SetActive(true);
            // Starting from clear makes the fade always run from 0 to 1, whatever alpha the last
            // use left behind.
            mask.color = Color.clear;
            
            mask.DOFade(1, 0.7f).OnComplete(() =>
            {
                currentStage.gameObject.SetActive(false);
                currentStage = stage;
                currentStage.gameObject.SetActive(true);
                
                mask.DOFade(0, 0.7f).OnComplete(() =>
                {
                    mask.gameObject.SetActive(false);
                    callBack?.Invoke();
                    BlockLayer.Remove();
                });
            });
        }

        /// <summary>
        /// 菜单工具操作
        /// </summary>
        public void OnMenuHoverTarget(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            // The move is relative: diban position minus trigger point. For example, diban at
            // (2,1) and trigger point at (0.5,0.2) moves the tool by (1.5,0.8), which lands its
            // trigger point on the diban.
            tool.transform.DOMove(tool.currentCollider.transform.Find("diban").position-tool.drager.triggerPos.position, 0.5f).SetRelative()
                .OnComplete(() =>
                {
                    PlaySmallParticle(tool.currentCollider.transform.Find("diban").position);
                    tool.currentCollider.transform.Find("diban").gameObject.SetActive(true);
                    tool.currentCollider.transform.Find("MenuText").gameObject.SetActive(true);
                    tool.gameObject.SetActive(false);
                    // backDuring is 0 for the BackPosition call made while the tool is hidden.
                    // After 0.5 s it goes back to 0.5, when the tool becomes visible again.
                    tool.drager.backDuring = 0;
                    tool.SetDragEnable(true);
                    tool.drager.BackPosition();
                    StartCoroutine(DelayCallBack(0.5f, () =>
                    {
                        tool.drager.backDuring = 0.5f;
                        tool.gameObject.SetActive(true);
                    }));
                    
                    BasePopUp.Show<MakeMenuPopupController>("MakeMenuPopup",tool.currentCollider.transform.Find("diban"));
                    BlockLayer.Remove();
                });
        }

        /// <summary>
        /// Copies the result of the menu popup onto the in-scene menu. It copies the painted
        /// texture and pattern sprite, replaces the menuContainer contents with a clone of the
        /// popup's Stickers node, then grows tools[0] back to full size and marks it done when its
        /// drag-return tween finishes.
        /// </summary>
        public void RefreshMenuDisplay(MakeMenuPopupController controller)
        {
            LevelPageManager.Instance.PlayRandomSoundImmediately();
            // The painter is initialised lazily, before its canvas material is used on the next
            // line.
            if (!menuPainter.isInited)
            {
                menuPainter.Init();
            }
            menuPainter.canvasMat.mainTexture = controller.menuPaint.canvasMat.mainTexture;

            menuPattern.sprite = controller.pattern.sprite;
            
            // The children are collected first because destroying them while walking childCount by
            // index would shift the remaining indices and skip some of them.
            List<GameObject> checkList = new List<GameObject>();
            for (int i = 0; i < menuContainer.childCount; i++)
            {
                checkList.Add(menuContainer.GetChild(i).gameObject);
            }
            for (int i = 0; i < checkList.Count; i++)
            {
                DestroyImmediate(checkList[i]);
            }

            Transform sticker = controller.menuContainer.Find("Stickers");
            // The true argument includes inactive stickers. These edits change the popup's own
            // sticker objects before they are cloned, removing their Collider2D and SpriteDrag so
            // the copy can't be dragged.
            SpriteRenderer[] stickerRenderers = sticker.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer p in stickerRenderers)
            {
                p.sortingLayerName = "Default";
                p.sortingOrder = 0;
                DestroyImmediate(p.GetComponent<Collider2D>());
                DestroyImmediate(p.GetComponent<SpriteDrag>());
            }
            
            // Setting .parent keeps the world transform, so the local scale and position are reset
            // right after to seat the clone at the container origin.
            Transform tSticker = Instantiate(sticker);
            tSticker.parent = menuContainer;
            tSticker.localScale = Vector3.one;
            tSticker.localPosition = Vector3.zero;
            PlaySmallParticle(menuContainer.position);
            tools[0].transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCirc).OnComplete(() =>
            {
                CollisionTriggerTool tool = tools[0].transform.GetComponent<CollisionTriggerTool>();
                tool.drager.BackPosition();
                // Adds one handler for each RefreshMenuDisplay call. The tool is marked done once
                // the drag return it just started has finished.
                tool.drager.OnTweenOverAction += (U) =>
                {
                    SetToolDone(tools[0].gameObject);
                };
            });
        }
        
        /// <summary>
        /// 揉面工具点击展开
        /// </summary>
        public void OnRollingToolClick(CollisionTriggerTool tool)
        {
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            tool.GetComponent<UIToolCompleteCheck>().clickTool = false;
            
            LevelPageManager.Instance.uiController.HideFirstBar();
            tool2Group.gameObject.SetActive(true);
            
            ShowStage(stage2, () =>
            {
                rollingTool.gameObject.SetActive(true);
                rollingTool.DOAnchorPosX(0, 0.7f).SetEase(Ease.OutCirc).OnComplete(() =>
                {
                    AudioManager.Instance.PlaySoundEffect("Vo/31", 1f, 0f);
                    LevelPageManager.Instance.uiController.ShowHandTip(rollingTool.transform.position, doughParent.transform.position);
                });
            });
        }
        
        /// <summary>
        /// 揉面工具移动
        /// </summary>
        public void OnRollingToolHover(CollisionTriggerTool tool)
        {
            Color color = doughes[currentDoughIndex].color;
            color.a -= 0.01f;
            
            rollingProgress += 0.005f;
            progress.setProgress("RollingTool", rollingProgress);
            doughes[currentDoughIndex].color = color;
            
            Color nextColor = Color.white;
            nextColor.a = 1 - color.a;
            doughes[currentDoughIndex + 1].color = nextColor;

            // The float alpha can stop just above zero after 100 steps, so the switch to the next
            // layer can take one extra hover.
            if (color.a <= 0)
            {
                currentDoughIndex += 1;
                // Ends the rolling stage when the last (finished) layer becomes the current one.
                // For example, with 3 layers this happens after the change from index 1 to 2.
                if (currentDoughIndex == doughes.Length - 1)
                {
                    //pizza底完成
                    BlockLayer.Show("BlockLayer2");
                    progress.hideProgress();
                    tool.SetDragEnable(false);
                    tool.StopSounds();
                    PlaySmallParticle(doughes[doughes.Length - 1].transform.position);
                    
                    // The pin leaves to x 600 after a 0.5 s pause, and only then does the ketchup
                    // bottle slide in to x 184, so the two tools never share the screen.
                    rollingTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InCirc).SetDelay(0.5f).OnComplete(() =>
                    {
                        tool.SetDragEnable(true);
                        tool.drager.BackPosition();
                        rollingTool.gameObject.SetActive(false);
                        
                        ketchupTool.gameObject.SetActive(true);
                        ketchupTool.DOAnchorPosX(184, 0.7f).SetEase(Ease.OutCirc).OnComplete(() =>
                        {
                            AudioManager.Instance.PlaySoundEffect("Vo/32", 1f, 0f);
                            LevelPageManager.Instance.uiController.ShowHandTip( ketchupTool.transform.position,doughes[doughes.Length - 1].transform.position);
                            BlockLayer.Remove();
                        });
                    });
                }
            }
        }
        
        /// <summary>
        /// 番茄酱工具操作
        /// </summary>
        public void OnKetchupToolHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            tool.transform.DORotate(tool.currentCollider.transform.GetChild(0).eulerAngles, 0.5f);
            tool.transform.DOMove(tool.currentCollider.transform.GetChild(0).position, 0.5f).OnComplete(() =>
            {
                // These objects are looked up as siblings of the collider, under its parent,
                // rather than through fields.
                ParticleSystem particle = tool.currentCollider.transform.parent.Find("KetchupParticle").GetComponent<ParticleSystem>();
                Transform audio = tool.currentCollider.transform.parent.Find("Audio");
                audio.gameObject.SetActive(true);
                particle.Play();
                ketchup.DOFade(1, 1).OnComplete(() =>
                {
                    audio.gameObject.SetActive(false);
                    particle.Stop();
                    progress.hideProgress();
                    tool.SetDragEnable(false);
                    PlaySmallParticle(doughes[doughes.Length - 1].transform.position);

                    ketchupTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InCirc).SetDelay(0.5f).OnComplete(() =>
                    {
                        tool.SetDragEnable(true);
                        tool.drager.BackPosition();
                        ketchupTool.gameObject.SetActive(false);
                        
                        cheesesTool.gameObject.SetActive(true);
                        cheesesTool.DOAnchorPosX(184, 1f).SetEase(Ease.OutCirc).OnComplete(() =>
                        {
                            AudioManager.Instance.PlaySoundEffect("Vo/34", 1f, 0f);
                            LevelPageManager.Instance.uiController.ShowHandTip(cheesesTool.transform.position, doughes[doughes.Length - 1].transform.position);
                            BlockLayer.Remove();
                        });
                    });
                });
            });
        }
        
        /// <summary>
        /// 奶酪工具操作
        /// </summary>
        public void OnCheesesToolHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            tool.transform.DORotate(tool.currentCollider.transform.GetChild(0).eulerAngles, 0.5f);
            tool.transform.DOMove(tool.currentCollider.transform.GetChild(0).position, 0.5f).OnComplete(() =>
            {
                Transform audio = tool.currentCollider.transform.parent.Find("Audio");
                audio.gameObject.SetActive(true);
                cheeses.DOFade(1, 1).OnComplete(() =>
                {
                    audio.gameObject.SetActive(false);
                    progress.hideProgress();
                    tool.SetDragEnable(false);
                    PlaySmallParticle(doughes[doughes.Length - 1].transform.position);

                    cheesesTool.DOAnchorPosX(600, 1f).SetEase(Ease.InCirc).SetDelay(0.5f).OnComplete(() =>
                    {
                        tool.SetDragEnable(true);
                        tool.drager.BackPosition();
                        cheesesTool.gameObject.SetActive(false);
                        
                        BasePopUp.Show<PizzaPopup>("PizzaPopup", doughes[doughes.Length - 1].transform);
                        BlockLayer.Remove();
                    });
                });
            });
        }
        
        /// <summary>
        /// Leaves the pizza task without finishing it. It hides the hand hints, goes back to
        /// stage1, and then resets every pizza tool so the task can be opened again.
        /// </summary>
        public void OnPizzaClose()
        {
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            LevelPageManager.Instance.uiController.HideHandTip();
            ShowStage(stage1, () =>
            {
                ResetTool2();
                LevelPageManager.Instance.uiController.ShowFirstBar();
            });
        }
        
        /// <summary>
        /// Puts the pizza task back in its starting state: tools off-screen at x 600, dough layer 0
        /// opaque and layers 1 and 2 transparent, sauces transparent, counters at zero and the
        /// RollingTool bar reset.
        /// </summary>
        private void ResetTool2()
        {
            //ResetAll
            tools[1].clickTool = true;
            tool2Group.gameObject.SetActive(false);
            
            rollingTool.GetComponent<Image>().raycastTarget = true;
            rollingTool.gameObject.SetActive(false);
            // x 600 is the same point the tools slide out to and in from, so the next opening
            // animates from the usual spot.
            rollingTool.anchoredPosition3D = new Vector3(600, -111, 0);
            doughes[0].color = Color.white;
            doughes[1].color = new Color(1, 1, 1, 0);
            doughes[2].color = new Color(1, 1, 1, 0);
            currentDoughIndex = 0;
            rollingProgress = 0;
            
            cheesesTool.GetComponent<Image>().raycastTarget = true;
            cheesesTool.gameObject.SetActive(false);
            cheesesTool.anchoredPosition3D = new Vector3(600, -50, 0);
            cheesesTool.eulerAngles = Vector3.zero;
            
            ketchupTool.GetComponent<Image>().raycastTarget = true;
            ketchupTool.gameObject.SetActive(false);
            ketchupTool.anchoredPosition3D = new Vector3(600, -50, 0);
            ketchupTool.eulerAngles = Vector3.zero;
            
            ketchup.color = new Color(1, 1, 1, 0);
            cheeses.color = new Color(1, 1, 1, 0);
            
            progress.resetProgress("RollingTool");
        }
        
        /// <summary>
        /// Builds the baked pizza from the popup's choice. It clones the first child of roastPizza
        /// once for each entry and sets each clone's frame to that entry. It then returns to
        /// stage1, slides the pizza in to local x 0.5 after 1 s, and marks tools[1] done. An empty
        /// list adds no clones but still finishes the task.
        /// </summary>
        public void OnPizzaDone(List<int> pizzaIndex)
        {
            Transform food = roastPizza.GetChild(0);
            for (int i = 0; i < pizzaIndex.Count; i++)
            {
                Transform tFood = Instantiate(food.gameObject).transform;
                tFood.name = "food" + i;
                tFood.SetParent(food.transform.parent);
                // Each clone gets its own tiny z offset (i=2 gives z minus 0.000002), so the
                // clones never share a depth.
                tFood.localPosition = new Vector3(food.localPosition.x, food.localPosition.y, food.localPosition.z - 0.000001f * i);
                tFood.localScale = food.transform.localScale;
                tFood.GetComponent<DisplaySpriteFrames>().displayIndex = pizzaIndex[i];
            }
            
            tool2Group.gameObject.SetActive(false);
            // This block is paired with the Remove in the slide callback, while ShowStage shows
            // and removes its own block.
            BlockLayer.Show("BlockLayer2");
            ShowStage(stage1, () =>
            {
                LevelPageManager.Instance.uiController.ShowFirstBar();
                roastPizza.gameObject.SetActive(true);
                roastPizza.transform.DOLocalMoveX(0.5f, 0.7f).SetEase(Ease.OutCirc).SetDelay(1).OnComplete(() =>
                {
                    SetToolDone(tools[1].gameObject);
                    BlockLayer.Remove();
                });
            });
        }
        
        /// <summary>
        /// 咖啡工具点击展开
        /// </summary>
        public void OnCoffeeToolClick(CollisionTriggerTool tool)
        {
            tool.GetComponent<UIToolCompleteCheck>().clickTool = false;
            LevelPageManager.Instance.uiController.HideFirstBar();
            tool3Group.gameObject.SetActive(true);
            
            ShowStage(stage2, () =>
            {
                coffeeBagTool.gameObject.SetActive(true);
                coffeeBagTool.DOAnchorPosX(218, 0.7f).SetEase(Ease.OutCirc).OnComplete(() =>
                {
                    LevelPageManager.Instance.uiController.ShowHandTip(coffeeBagTool.transform.position, coffeeInBowl.transform.position);
                });
            });
        }
        
        /// <summary>
        /// Moves the bag so its trigger point lands on the collider's "Set" sibling (0.3 s) and
        /// tilts it 90 degrees (0.5 s) at the same time. It then removes the collider so the step
        /// can't fire again, and plays the pour audio while the bowl fills over 1 s. At the end it
        /// destroys the bag and starts the handle game.
        /// </summary>
        public void OnCoffeeBagHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            tool.transform.DOMove(tool.currentCollider.transform.parent.Find("Set").position-tool.drager.triggerPos.position, 0.3f).SetRelative();

            // The audio object is found three parents above the collider.
            Transform audio = tool.currentCollider.transform.parent.parent.parent.Find("CoffeeAudio");
            tool.RemoveCurrentCollider();
            tool.transform.DORotate(new Vector3(0, 0, 90), 0.5f).OnComplete(() =>
            {
                audio.gameObject.SetActive(true);
                coffeeInBowl.DOFade(1, 1).OnComplete(() =>
                {
                    audio.gameObject.SetActive(false);
                    PlaySmallParticle(coffeeInBowl.transform.position);
                    ShowRedLight();
                    coffeeBagTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InCirc).OnComplete(() =>
                    {
                        Destroy(coffeeBagTool.gameObject);
                        
                        StartHandleGame();
                        BlockLayer.Remove();
                    });
                });
            });
        }
        
        /// <summary>
        /// Shows the MachineCoffee bar and the handle, and starts the bouncing tip. The rotater's
        /// events hide the tip on the first drag, play the machine sound only while dragging, and
        /// start HandleAnim on completion. Each call adds these listeners again.
        /// </summary>
        private void StartHandleGame()
        {
            progress.showProgress("MachineCoffee");
            handleRotater.gameObject.SetActive(true);
            
            Transform machineAudio = tool3Group.Find("MachineAudio");
            tip.gameObject.SetActive(true);
            tip.GetComponent<DOTweenAnimation>().DOPlay();
            handleRotater.onBeginDrag.AddListener(() =>
            {
                tip.gameObject.SetActive(false);
                machineAudio.gameObject.SetActive(true);
            });
            handleRotater.onEndDrag.AddListener(() =>
            {
                machineAudio.gameObject.SetActive(false);
            });
            handleRotater.onComplete.AddListener(() =>
            {
                machineAudio.gameObject.SetActive(true);
                StartCoroutine(HandleAnim());
            });
        }
        
        /// <summary>
        /// Runs after the handle is fully turned. It switches the lights, waits 0.7 s, opens the
        /// left part of the machine, waits 0.5 s, then slides the machine out to world x 6. In its
        /// place it brings in the pot to x 0.38 and the coffee box tool, with a hand tip toward the
        /// pot's potColliderPos point.
        /// </summary>
        private IEnumerator HandleAnim()
        {
            BlockLayer.Show("BlockLayer2");
            PlaySmallParticle(handleAnchor.position);
            ShowGreenLight();
            yield return new WaitForSeconds(0.7f);
            progress.hideProgress();
            OpenMachineLeft();
            
            yield return new WaitForSeconds(0.5f);
            PlaySmallParticle(coffeeInLeft.transform.position);
            BlockLayer.Remove();
            
            coffeeMachine.transform.DOMoveX(6, 0.7f).SetEase(Ease.InCirc).OnComplete(() =>
            {
                coffeeMachine.gameObject.SetActive(false);
                pot.gameObject.SetActive(true);
                pot.transform.DOMoveX(0.38f, 0.7f).SetEase(Ease.OutCirc);
                
                coffeeBoxTool.gameObject.SetActive(true);
                BlockLayer.Show("BlockLayer2");
                coffeeBoxTool.DOAnchorPosX(220, 0.7f).SetEase(Ease.OutCirc).SetDelay(0.5f).OnComplete(() =>
                {
                    LevelPageManager.Instance.uiController.ShowHandTip(coffeeBoxTool.transform.position, pot.transform.Find("potColliderPos").position, 0.7f);
                    BlockLayer.Remove();
                });
            });
        }
        /// <summary>
        /// Moves the box onto the "Set" sibling and turns it to -135 degrees. It fades the box
        /// contents and brings waterCoffee to 0.6 alpha over 1 s, which HeaterAnim later takes to
        /// 1. It then sends the box out to the left and destroys it, and slides the pot lid tool
        /// in.
        /// </summary>
        public void OnCoffeeBoxHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            tool.transform.DOMove(tool.currentCollider.transform.parent.Find("Set").position-tool.drager.triggerPos.position, 0.3f).SetRelative();
            
            tool.RemoveCurrentCollider();
            tool.transform.DORotate(new Vector3(0, 0, -135), 0.5f).OnComplete(() =>
            {
                tool.transform.GetChild(0).GetComponent<Image>().DOFade(0, 1);
                AudioManager.Instance.PlaySoundEffect("Sounds/LV2/pour_solid", 1, 0);
                waterCoffee.DOFade(0.6f, 1).OnComplete(() =>
                {
                    PlaySmallParticle(waterCoffee.transform.position);
                    coffeeBoxTool.DOAnchorPosX(-600, 0.7f).SetEase(Ease.InCirc).OnComplete(() =>
                    {
                        Destroy(coffeeBoxTool.gameObject);
                    });
                    
                    potLidTool.gameObject.SetActive(true);
                    potLidTool.DOAnchorPosX(200f, 0.7f).SetEase(Ease.OutCirc).SetDelay(0.5f).OnComplete(() =>
                    {
                        LevelPageManager.Instance.uiController.ShowHandTip(potLidTool.transform.position, pot.transform.Find("potColliderPos").position, 0.7f);
                        BlockLayer.Remove();
                    });
                });
            });
        }
        
        /// <summary>
        /// Moves the lid tool onto the potLid object and destroys the tool, then shows the real lid
        /// and drops it to local y 1.25. The pot then lifts to 2.55 while the heater slides in to x
        /// 0 over the same 0.7 s, and lowers to 1.61 onto the heater. At the end the click hint
        /// points at the heater's "off" button.
        /// </summary>
        public void OnPotLidHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            
            Transform potLid = tool.currentCollider.transform.parent.Find("potLid");
            tool.transform.DOMove(potLid.position - tool.drager.triggerPos.position, 0.3f).SetRelative().OnComplete(() =>
            {
                tool.RemoveCurrentCollider();
                Destroy(tool.gameObject);
                
                potLid.gameObject.SetActive(true);
                potLid.DOLocalMoveY(1.25f, 0.5f).OnComplete(() =>
                {
                    AudioManager.Instance.PlaySoundEffect("Sounds/LV2/close", 1, 0);
                    PlaySmallParticle(potLid.transform.position);
                    pot.DOLocalMoveY(2.55f, 0.7f);
                    heater.gameObject.SetActive(true);
                    heater.DOLocalMoveX(0, 0.7f).OnComplete(() =>
                    {
                        pot.DOLocalMoveY(1.61f, 0.5f).OnComplete(() =>
                        {
                            LevelPageManager.Instance.uiController.handClickTip.position = heater.Find("off").position;
                            LevelPageManager.Instance.uiController.handClickTip.SetAsLastSibling();
                            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
                            BlockLayer.Remove();
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Swaps the heater's "off" visual for "up" and starts the 3 s heating sequence.
        /// </summary>
        public void OnPotButtonClick()
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/LV2/button", 1, 0);
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            heater.Find("off").gameObject.SetActive(false);
            heater.Find("up").gameObject.SetActive(true);
            StartCoroutine(HeaterAnim());
        }
        
        /// <summary>
        /// Heats the pot for 3 s. The heating glow and waterCoffee fade to full in step, and the
        /// loop below drives the bar over the same time. It then slides the pot group out to x -6
        /// and returns to stage1. There the coffee pot tool enters after 0.5 s and the cup after
        /// 1.5 s, and the hand tip waits for the cup.
        /// </summary>
        private IEnumerator HeaterAnim()
        {
            BlockLayer.Show("BlockLayer2");
            var heating = heater.Find("heating").GetComponent<SpriteRenderer>();
            progress.showProgress("HeaterCoffer");
            Transform potAudio = tool3Group.Find("PotAudio");
            Transform mix = heater.Find("mix");
            
            potAudio.gameObject.SetActive(true);
            mix.gameObject.SetActive(true);
            heating.DOFade(1, 3).SetEase(Ease.Linear).OnComplete(() =>
            {
                potAudio.gameObject.SetActive(false);
                mix.GetComponent<ParticleSystem>().Stop();
            });
            waterCoffee.DOFade(1, 3).SetEase(Ease.Linear);
            
            // progressValue counts time up to 3 and is shown as value/3; for example, 1.5 s shows
            // 0.5. The loop exits only once the value passes 3, so the last value sent can be
            // slightly above 1.
            float progressValue = 0;
            while (progressValue <= 3)
            {
                yield return new WaitForFixedUpdate();
                progressValue += Time.deltaTime;
                progress.setProgress("HeaterCoffer", progressValue / 3);
            }
            PlaySmallParticle(waterCoffee.transform.position);
            yield return new WaitForSeconds(0.3f);

            progress.hideProgress();
            yield return new WaitForSeconds(0.3f);
            
            pot.transform.parent.DOMoveX(-6, 0.7f);
            ShowStage(stage1, () =>
            {
                LevelPageManager.Instance.uiController.ShowFirstBar();
                pot.gameObject.SetActive(false);
                heater.gameObject.SetActive(false);
                
                coffeePotTool.gameObject.SetActive(true);
                BlockLayer.Show("BlockLayer2");
                coffeePotTool.DOAnchorPosX(160, 0.7f).SetEase(Ease.OutCirc).SetDelay(0.5f).OnComplete(() =>
                {
                });
                
                coffeeCup.gameObject.SetActive(true); 
                coffeeCup.transform.DOLocalMoveX(1.02f, 0.7f).SetEase(Ease.OutCirc).SetDelay(1.5f).OnComplete(() =>
                {
                    LevelPageManager.Instance.uiController.ShowHandTip(coffeePotTool.transform.position, coffeeCup.transform.position, 0.7f);
                    BlockLayer.Remove();
                });
            });
            
            // Removes the block shown at the start of this coroutine. ShowStage and its callback
            // show and remove their own blocks.
            BlockLayer.Remove();
        }
        /// <summary>
        /// Moves the pot onto the cup's "Set" point and tilts it 60 degrees. It fades out the pot's
        /// coffee image while the cup's coffee fades in over 2 s with particles and sound. It then
        /// sends the pot out and destroys it, and marks tools[2] done without waiting for the
        /// slide.
        /// </summary>
        public void OnCoffeePotHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            tool.transform.DOMove(tool.currentCollider.transform.parent.Find("Set").position-tool.drager.triggerPos.position, 0.3f).SetRelative();
            
            tool.RemoveCurrentCollider();
            tool.transform.DORotate(new Vector3(0, 0, 60), 0.5f).OnComplete(() =>
            {
                tool.transform.Find("coffee").GetComponent<Image>().DOFade(0, 2);
                
                cupAudio.gameObject.SetActive(true);
                coffeeCup.Find("Particle").gameObject.SetActive(true);
                coffeeCup.Find("coffee").GetComponent<SpriteRenderer>().DOFade(1, 2).OnComplete(() =>
                {
                    coffeeCup.Find("Particle").gameObject.SetActive(false);
                    cupAudio.gameObject.SetActive(false);
                    PlaySmallParticle(coffeeCup.transform.position);

                    coffeePotTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InCirc).OnComplete(() =>
                    {
                        Destroy(coffeePotTool.gameObject);
                        BlockLayer.Remove();
                    });
                
                    SetToolDone(tools[2].gameObject);
                });
            });
        }
        
        #region 灯操作
        /// <summary>
        /// Hides the second child of greenLight and shows the second child of redLight.
        /// ShowRedLight does the reverse. HandleAnim calls this method, and OnCoffeeBagHover calls
        /// ShowRedLight.
        /// </summary>
        private void ShowGreenLight()
        {
            greenLight.GetChild(1).gameObject.SetActive(false);
            redLight.GetChild(1).gameObject.SetActive(true);
        }
        
        private void ShowRedLight()
        {
            greenLight.GetChild(1).gameObject.SetActive(true);
            redLight.GetChild(1).gameObject.SetActive(false);
        }
        #endregion
        
        #region 咖啡机左边操作
        /// <summary>
        /// Slides the left part of the machine to local x -1.66 in 0.5 s, blocking input meanwhile.
        /// CloseMachineLeft moves it back to -0.733.
        /// </summary>
        public void OpenMachineLeft()
        {
            BlockLayer.Show("BlockLayer2");
            AudioManager.Instance.PlaySoundEffect("Sounds/LV2/popup", 1, 0);
            machineLeft.transform.DOLocalMoveX(-1.66f, 0.5f).OnComplete(() =>
            {
                BlockLayer.Remove();
            });
        }
        
        public void CloseMachineLeft()
        {
            BlockLayer.Show("BlockLayer2");
            machineLeft.transform.DOLocalMoveX(-0.733f, 0.5f).OnComplete(() =>
            {
                BlockLayer.Remove();
            });
        }
        #endregion
        
        #region Tea
        /// <summary>
        /// 花茶工具点击展开
        /// </summary>
        public void OnTeaToolClick()
        {
            BlockLayer.Show("BlockLayer2");
            tools[3].clickTool = false;
            tools[3].GetComponent<CollisionTriggerTool>().SetDragEnable(false);
            tool4Group.gameObject.SetActive(true);
            
            LevelPageManager.Instance.uiController.ShowSecondBar(0);
            
            ShowStage(stage2, () =>
            {
                BlockLayer.Remove();
            });
        }

        /// <summary>
        /// Pour step for tea: move onto "Set", tilt 60 degrees, fill the cup over 2 s with
        /// particles and sound. It then sends the pot out and destroys it, and marks tools[3] done.
        /// </summary>
        public void OnTeaToolHover(CollisionTriggerTool tool)
        {
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            tool.transform.DOMove(tool.currentCollider.transform.parent.Find("Set").position-tool.drager.triggerPos.position, 0.3f).SetRelative();

            tool.RemoveCurrentCollider();
            tool.transform.DORotate(new Vector3(0, 0, 60), 0.5f).OnComplete(() =>
            {
                teaCupFrames.transform.parent.Find("Particle").gameObject.SetActive(true);
                cupAudio.gameObject.SetActive(true);
                
                teaCupFrames.transform.GetComponent<SpriteRenderer>().DOFade(1, 2).OnComplete(() =>
                {
                    teaCupFrames.transform.parent.Find("Particle").gameObject.SetActive(false);
                    cupAudio.gameObject.SetActive(false);
                    PlaySmallParticle(teaCup.transform.position);

                    teaPotTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InCirc).OnComplete(() =>
                    {
                        Destroy(teaPotTool.gameObject);
                        BlockLayer.Remove();
                    });
                
                    SetToolDone(tools[3].gameObject);
                });
            });
        }
        
        /// <summary>
        /// Reads the tea index from the selected object's name, starting at character 5; for
        /// example, a name whose characters from position 5 on are "3" gives 3. int.Parse throws on
        /// a non-numeric suffix, and Substring throws on names shorter than 5 characters.
        /// </summary>
        public void OnTeaSelect(GameObject go)
        {
            int index = int.Parse(go.name.Substring(5));
            teaPotFramesInUI.displayIndex = index;
            teaPotFramesInStage.displayIndex = index;
            waterPotFramesInStage.displayIndex = index;
            teaCupFrames.displayIndex = index;
        }
        
        /// <summary>
        /// Turns on the Collider2D of the tea heater's "off" button and points the click hint at
        /// it, so the heater can only be started after a tea is confirmed.
        /// </summary>
        public void OnTeaConfirm()
        {
            LevelPageManager.Instance.uiController.handClickTip.position = teaHeater.Find("off").position;
            teaHeater.Find("off").GetComponent<Collider2D>().enabled = true;
            LevelPageManager.Instance.uiController.handClickTip.SetAsLastSibling();
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
        }
        
        public void OnTeaPotButtonClick()
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/LV2/button", 1, 0);
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            teaHeater.Find("off").gameObject.SetActive(false);
            teaHeater.Find("up").gameObject.SetActive(true);
            StartCoroutine(TeaHeaterAnim());
        }
        
        /// <summary>
        /// Same 3 s heating pattern as the coffee heater. In addition, the old water and the tea
        /// pot frames fade out while the water pot frames fade in. Afterwards, back on stage1, the
        /// tea pot's drag stays disabled until the cup finishes arriving, so it can't be poured
        /// before then.
        /// </summary>
        private IEnumerator TeaHeaterAnim()
        {
            BlockLayer.Show("BlockLayer2");
            var heating = teaHeater.Find("heating").GetComponent<SpriteRenderer>();
            progress.showProgress("TeaHeater");
            Transform potAudio = tool4Group.Find("PotAudio");
            Transform mix = teaHeater.Find("mix");
            
            potAudio.gameObject.SetActive(true);
            mix.gameObject.SetActive(true);
            
            heating.DOFade(1, 3).SetEase(Ease.Linear).OnComplete(() =>
            {
                mix.GetComponent<ParticleSystem>().Stop();
                potAudio.gameObject.SetActive(false);
            });
            
            SpriteRenderer waterold = teaPotFramesInStage.transform.parent.Find("waterold").GetComponent<SpriteRenderer>();
            waterold.DOFade(0, 3).SetEase(Ease.Linear);
            teaPotFramesInStage.GetComponent<SpriteRenderer>().DOFade(0, 3).SetEase(Ease.Linear);
            waterPotFramesInStage.GetComponent<SpriteRenderer>().DOFade(1, 3).SetEase(Ease.Linear);
            
            float progressValue = 0;
            while (progressValue <= 3)
            {
                yield return new WaitForFixedUpdate();
                progressValue += Time.deltaTime;
                progress.setProgress("TeaHeater", progressValue / 3);
            }
            PlaySmallParticle(teaPotFramesInStage.transform.position);
            yield return new WaitForSeconds(0.3f);

            progress.hideProgress();
            yield return new WaitForSeconds(0.3f);
            
            teaPotFramesInStage.transform.parent.DOMoveX(-6, 0.7f);

            ShowStage(stage1, () =>
            {
                LevelPageManager.Instance.uiController.ShowFirstBar();
                tool4Group.gameObject.SetActive(false);
                teaPotTool.gameObject.SetActive(true);
                BlockLayer.Show("BlockLayer2");
                teaPotTool.GetComponent<CollisionTriggerTool>().SetDragEnable(false);
                teaPotTool.DOAnchorPosX(160, 0.7f).SetEase(Ease.OutCirc).SetDelay(0.5f).OnComplete(() =>
                {
                });
                
                teaCup.gameObject.SetActive(true); 
                teaCup.transform.DOLocalMoveX(-1, 0.7f).SetEase(Ease.OutCirc).SetDelay(1.5f).OnComplete(() =>
                {
                    teaPotTool.GetComponent<CollisionTriggerTool>().SetDragEnable(true);
                    LevelPageManager.Instance.uiController.ShowHandTip(teaPotTool.transform.position, teaCup.transform.position, 0.7f);
                    BlockLayer.Remove();
                });
            });
            BlockLayer.Remove();
        }

        #endregion
        
        #region Cream
        /// <summary>
        /// 冰淇淋工具点击
        /// </summary>
        public void OnCreamToolClick(CollisionTriggerTool tool)
        {
            tool.GetComponent<UIToolCompleteCheck>().clickTool = false;
            LevelPageManager.Instance.uiController.HideFirstBar();
            tool5Group.gameObject.SetActive(true);
            
            ShowStage(stage2, () =>
            {
                BlockLayer.Show("BlockLayer2");
                
                iceCup.gameObject.SetActive(true);
                iceCup.transform.DOLocalMoveX(-2.7f, 0.7f).SetEase(Ease.OutCirc);
                
                spoonTool.gameObject.SetActive(true);
                spoonTool.transform.GetComponent<Image>().raycastTarget = false;
                
                spoonTool.DOAnchorPosX(190, 0.7f).SetEase(Ease.OutCirc).SetDelay(0.5f).OnComplete(() =>
                {
                    BlockLayer.Remove();
                    AudioManager.Instance.PlaySoundEffect("Vo/45", 1f, 0f);
                    LevelPageManager.Instance.uiController.handClickTip.position = targetCream.position;
                    LevelPageManager.Instance.uiController.handClickTip.SetAsLastSibling();
                    LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
                });
            });
        }
        
        /// <summary>
        /// 冰激凌球球点击
        /// </summary>
        public void OnSelectCream(GameObject go)
        {
            if (Vector3.Distance(spoonTool.anchoredPosition3D, cachePosition) > 0.1f)
                return;
            int index = int.Parse(go.name.Substring(5));
            // Because 0 means an empty spoon, a ball whose name parses to 0 is also ignored while
            // the spoon is empty.
            if (currentCreamIndex == index)
                return;

            currentCreamIndex = index;

            LevelPageManager.Instance.uiController.HideHandTip();
            CollisionTriggerTool tool = spoonTool.transform.GetComponent<CollisionTriggerTool>();
            spoonTool.transform.GetComponent<Image>().raycastTarget = false;
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
            
            // Stops any running spoon and scoop tweens so the new moves don't compete with an
            // unfinished earlier pick.
            spoonTool.DOKill();
            spoonCream.transform.DOKill();
            
            BlockLayer.Show("BlockLayer2");
            spoonCream.transform.DOScale(Vector3.zero, 0.3f);
            spoonTool.transform.DOMove(go.transform.position-tool.drager.triggerPos.position, 0.5f).SetRelative().OnComplete(() =>
            {
                spoonCream.displayIndex = currentCreamIndex;
                spoonCream.transform.DOScale(Vector3.one * 0.7f, 0.3f).OnComplete(() =>
                {
                    spoonTool.DOAnchorPos3D(cachePosition, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        cupCollider.gameObject.SetActive(true);
                        LevelPageManager.Instance.uiController.ShowHandTip(tool.transform.position, creams[creamCount].transform.position);
                        spoonTool.transform.GetComponent<Image>().raycastTarget = true;
                        BlockLayer.Remove();
                    });
                });
            });
        }
        
        /// <summary>
        /// 勺子工具点击
        /// </summary>
        public void OnSpoonToolHover(CollisionTriggerTool tool)
        {
            if (currentCreamIndex == 0)
                return;
            BlockLayer.Show("BlockLayer2");
            tool.SetDragEnable(false);
            
            creams[creamCount].displayIndex = currentCreamIndex;
            cupCollider.gameObject.SetActive(false);
            tool.transform.DOMove(creams[creamCount].transform.position-tool.drager.triggerPos.position, 0.3f).SetRelative().OnComplete(() =>
            {
                spoonCream.transform.DOScale(Vector3.zero, 0.3f);
                creams[creamCount].transform.GetComponent<SpriteRenderer>().DOColor(Color.white, 0.3f).OnComplete(() =>
                {
                    LevelPageManager.Instance.PlayRandomSoundImmediately();
                    PlaySmallParticle(creams[creamCount].transform.position);
                    creamCount += 1;
                    
                    currentCreamIndex = 0;
                    // Removing before the possible re-add below keeps SpoonEnd registered at most
                    // once.
                    tool.drager.OnTweenOverAction -= SpoonEnd;
                    
                    if (creamCount == 3)
                    {
                        LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(false);
                        
                        spoonTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InCirc).OnComplete(() =>
                        {
                            spoonTool.gameObject.SetActive(false);
                        });
                        
                        chocolateTool.gameObject.SetActive(true);
                        chocolateTool.DOAnchorPosX(240, 0.7f).SetEase(Ease.OutCirc).SetDelay(0.5f).OnComplete(() =>
                        {
                            cupCollider.gameObject.SetActive(true);
                            LevelPageManager.Instance.uiController.ShowHandTip(chocolateTool.transform.position, creams[0].transform.position);
                            BlockLayer.Remove();
                        });
                    }
                    else
                    {
                        // In this branch the block shown above is not removed here: SpoonEnd
                        // removes it once the spoon's return tween ends.
                        tool.SetDragEnable(true);
                        tool.drager.BackPosition();
                        
                        tool.drager.OnTweenOverAction += SpoonEnd;
                    }
                });
            });
        }
        
        /// <summary>
        /// Runs when the spoon's drag-return tween finishes. It acts only when the spoon holds no
        /// scoop (scale zero), that is, after a drop. It then points the hint at the balls again,
        /// turns off the spoon's raycast until the next pick, and removes the block shown in
        /// OnSpoonToolHover.
        /// </summary>
        private void SpoonEnd(UGUIDrag drager)
        {
            if (spoonCream.transform.localScale != Vector3.zero)
                return;
            
            LevelPageManager.Instance.uiController.handClickTip.position = targetCream.position;
            LevelPageManager.Instance.uiController.handClickTip.SetAsLastSibling();
            LevelPageManager.Instance.uiController.handClickTip.gameObject.SetActive(true);
            spoonTool.transform.GetComponent<Image>().raycastTarget = false;
            BlockLayer.Remove();
        }
        
        /// <summary>
        /// 巧克力工具移动
        /// </summary>
        public void OnChocolateToolHover(CollisionTriggerTool tool)
        {
            Color color = chocolate.color;
            color.a += 0.01f;
            chocolateProgress += 0.01f;
            progress.setProgress("ChocolateTool", chocolateProgress);
            chocolate.color = color;
            if (color.a >= 1)
            {
                BlockLayer.Show("BlockLayer2");
                tool.StopSounds();
                cupCollider.gameObject.SetActive(false);
                PlaySmallParticle(cupCollider.transform.position);
                progress.hideProgress();
                tool.SetDragEnable(false);
                chocolateTool.DOAnchorPosX(600, 0.7f).SetEase(Ease.InCirc).OnComplete(() =>
                {
                    tool.gameObject.SetActive(false);
                    
                    iceCup.transform.DOMoveX(-6, 0.7f).SetEase(Ease.InCirc).OnComplete(()=>
                    {
                        iceCup.transform.SetParent(stage1);
                        iceCup.position=new Vector3(6,iceCup.position.y,-2);
                        iceCup.localScale=Vector3.one * 0.6f;
                        
                        iceCup.transform.DOLocalMoveX(-1.92f, 0.7f).SetEase(Ease.OutCirc).SetDelay(0.5f).OnComplete(() =>
                        {
                            SetToolDone(tools[4].gameObject);
                            BlockLayer.Remove();
                        });
                    });
                    
                    // The stage cross-fade (1.4 s) runs at the same time as the cup moving out and
                    // back in.
                    ShowStage(stage1, () =>
                    {
                        LevelPageManager.Instance.uiController.ShowFirstBar();
                    });
                    Destroy(spoonTool.gameObject);
                });
            }
        }
        #endregion
        
        #region 粒子特效
        /// <summary>
        /// Moves the single shared particle system to the position and plays it with a sound, so
        /// two calls close together both use the same effect.
        /// </summary>
        public void PlaySmallParticle(Vector3 position)
        {
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny", 1, 0);
        }
        #endregion

        /// <summary>
        /// Finishes a tool. It disables the tool's drag and raycast at once. At 1.5 s it plays the
        /// done sound and flies a star clone to the tool. At 1.8 s it sends OnComplete, turns the
        /// raycast back on and counts the Complete tools. Five starts the ending. Otherwise, in
        /// ordered mode, tools[c] is enabled; for example, after the third completion c is 3 and
        /// tools[3] becomes touchable.
        /// </summary>
        private void SetToolDone(GameObject t)
        {
            AudioManager.Instance.PlaySoundEffect("UI/shiny",1,0);
            CollisionTriggerTool tool = t.GetComponent<CollisionTriggerTool>();
            if (tool) tool.SetDragEnable(false);
            Image img = t.GetComponent<Image>();
            if (img) img.raycastTarget = false;

            StartCoroutine(DelayCallBack(1.5f, () =>
            {
                AudioManager.Instance.PlaySoundEffect("UI/tool_done",1,0);
                // The star prefab is loaded from Resources and cloned each time, and the clone
                // destroys itself after its move.
                Transform p = Resources.Load<Transform>("StarAnimImage");
                Transform StarAnimImage = Instantiate(p);
                StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f,0,0), 0.5f).SetDelay(0.5f).OnComplete(() =>
                {
                    Destroy(StarAnimImage.gameObject);
                });
            }));
            LevelPageManager.Instance.quanpingParticle.Play();
            StartCoroutine(DelayCallBack(1.8f, () =>
            {
                // SendMessage calls OnComplete on every component of the tool's GameObject. The
                // count below reads each Complete flag after this message has run.
                t.SendMessage("OnComplete");
                if (img) img.raycastTarget = true;

                int c = 0;
                foreach (UIToolCompleteCheck com in tools)
                {
                    if (com.Complete)
                        c += 1;
                }

                if (c == 5)
                {
                    StartCoroutine(StartFinishStory());
                }
                else
                {
                    if (useToolInOrder)
                    {
                        UIToolCompleteCheck check = tools[c];
                        check.SetTouchEnable(true);
                    }
                }
            }));
        }
        
        /// <summary>
        /// Ending sequence. After 0.5 s the bar hides. After 0.8 s more the mask fades in, and
        /// while the screen is covered the served food is hidden. The armature then plays "eat1"
        /// with a delayed sound. After the wait, the listed objects, slots named with A or K, and
        /// closeeye4 are hidden, and the finish story starts.
        /// </summary>
        private IEnumerator StartFinishStory()
        {
            yield return new WaitForSeconds(0.5f);
            LevelPageManager.Instance.uiController.HideFirstBar();

            yield return new WaitForSeconds(0.8f);
            mask.gameObject.SetActive(true);
            mask.DOFade(1, 0.5f);
            
            // 0.51 rather than 0.5 lets the 0.5 s fade-in finish before the fade-out starts on the
            // same image.
            yield return new WaitForSeconds(0.51f);
            mask.DOFade(0, 0.5f).OnComplete(() =>
            {
                mask.gameObject.SetActive(false);
            });
            teaCupFrames.transform.GetComponent<SpriteRenderer>().color = Color.clear;
            iceCup.gameObject.SetActive(false);
            roastPizza.gameObject.SetActive(false);
            
            yield return new WaitForSeconds(0.5f);
            AudioManager.Instance.PlaySoundEffect("Sounds/LV2/eat", 1, 0.7f);
            mainArmature.PlayAnimation("eat1");

            yield return new WaitForSeconds(2.167f);
            foreach (var t in hideTransformsWhenFinish)
            {
                t.gameObject.SetActive(false);
            }

            Bone2D.Slot[] slots = mainArmature.transform.GetComponentsInChildren<Bone2D.Slot>();
            foreach (Bone2D.Slot slot in slots)
            {
                if (slot.name.StartsWith("A") || slot.name.StartsWith("K"))
                {
                    slot.gameObject.SetActive(false);
                }
            }
            mainArmature.transform.Find("slots/closeeye4").gameObject.SetActive(false);
            
            finishStory.enabled = true;
            finishStory.transform.localScale = Vector3.one;
            finishStory.StartStory();
            // The handler is added after StartStory runs, and it completes the level through
            // OnGameDone.
            finishStory.OnStoryEnd += OnGameDone;
        }
        
        /// <summary>
        /// Reports the level as complete to LevelPageManager. It is reached from the finish story's
        /// end event.
        /// </summary>
        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }
    }
}
