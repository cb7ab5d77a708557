/*
 * Plays a three-line opening dialogue with a Spine character, then swaps it for a Bone2D armature
 * on its "bgstandby" clip. Each StartDialogue step chooses a PlayStory call: the first line waits
 * 2 s, and the next two start at once. PlayStory sets the animation from the line's audio path,
 * sets the head icon and plays the audio with text, then calls MoveToNextAnim. ContinueDialogue
 * triggers the next step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameDataEditor;
using Spine;
using Spine.Unity;
using UnityEngine;
using DD = LevelStoryBase.DD;
using Random = UnityEngine.Random;

namespace Level3
{
    /// <summary>
    /// 关卡介绍
    /// </summary>
    public class LevelStartStory : LevelStoryBase
    {
        public Bone2D.Armature lv3_1;
        public SkeletonAnimation lv3_1Sk;
        /// <summary>
        /// Step counter shared by every StartDialogue run.
        /// </summary>
        int index = 0;
        protected override void Start()
        {
            base.Start();
        }

        public override void StartStory()
        {
            base.StartStory();
            
            StartAnimation();
        }

        protected override void ReadData()
        {
            base.ReadData();
            // Side flag for each line in order: left, right, left.
            _direction = new[] { DD.LEFT, DD.RIGHT, DD.LEFT}.ToList();
        }
     
        void StartAnimation()
        {
            ShowArmature();
        }

        void ShowArmature()
        {
            // Shows the Spine character before the first step; OnStoryFinish sets it back to zero
            // scale.
            lv3_1Sk.transform.localScale = Vector3.one;
            StartCoroutine(StartDialogue());
        }

        protected override IEnumerator StartDialogue()
        {
            // Waits one fixed update before advancing the step counter.
            yield return new WaitForFixedUpdate();
            index++;
            switch (index)
            {
                case 1:
                    // Only the opening line is delayed, by 2 s.
                    PlayStory(lv3_1Sk, 2, true);
                    break;
                case 2:
                // Steps 2 and 3 share one branch; any later step does nothing.
                case 3:
                    PlayStory(lv3_1Sk, 0, true);
                    break;
            }
        }

        public void PlayStory(SkeletonAnimation armature, float delay = 0, bool moveNext = true, Action animComplete = null)
        {
            // The first three characters of the audio path are dropped to form the animation name.
            string animationName = _datas[0].filePath.Substring(3);
            armature.AnimationState.SetAnimation(0, animationName, false);
            if (moveNext)
            {
                bool onRight = _direction[0] == DD.RIGHT ? true : false;
                // timeLine is truncated and clamped into the icon array, so out-of-range values
                // pick the first or last icon.
                int headIconIndex = Mathf.Clamp((int)_datas[0].timeLine, 0, headIcons.Length - 1);
                StartCoroutine(DelayCall(0.3f, () =>
                {
                    bottomText.headIcon.sprite = headIcons[headIconIndex];
                }));
                if (delay == 0)
                {
                    AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, onRight);
                    MoveToNextAnim();
                }
                else
                {
                    // Audio, text and the move to the next entry all wait for the delay; the icon
                    // still changes after 0.3 s.
                    StartCoroutine(DelayCall(delay, () =>
                    {
                        AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, onRight);
                        MoveToNextAnim();
                    }));
                }
            }
        }

        public void PlayStoryWithTailDelay(SkeletonAnimation armature, float tailLength, float delay = 0, bool moveNext = true,
                                            Action animComplete = null)
        {
            string animationName = _datas[0].filePath.Substring(3);
            armature.AnimationState.SetAnimation(0, animationName, false);
            if (moveNext)
            {
                bool onRight = _direction[0] == DD.RIGHT ? true : false;
                int headIconIndex = Mathf.Clamp((int)_datas[0].timeLine, 0, headIcons.Length - 1);
                StartCoroutine(DelayCall(0.3f, () =>
                {
                    bottomText.headIcon.sprite = headIcons[headIconIndex];
                }));
                if (delay == 0)
                {
                    // The text is shown apart from the audio so tailLength can be passed to
                    // ShowText with the returned time.
                    var time = AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, string.Empty, true);
                    bottomText.ShowText(_datas[0].text, time, tailLength, onRight);
                    MoveToNextAnim();
                }
                else
                {
                    StartCoroutine(DelayCall(delay, () =>
                    {
                        var time = AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, string.Empty, true);
                        bottomText.ShowText(_datas[0].text, time, tailLength, onRight);
                        MoveToNextAnim();
                    }));
                }
            }
        }

        public void ContinueDialogue()
        {
            StartCoroutine(StartDialogue());
        }

        public override void Skip()
        {
            base.Skip();

        }
        public override void SkipAll()
        {
            base.SkipAll();
        }

        protected override void OnStoryFinish()
        {
            // Hides the Spine version and shows the Bone2D armature in its place.
            lv3_1Sk.transform.localScale = Vector3.zero;
            lv3_1.transform.localScale = Vector3.one;
            // Only z changes, to 10; x and y are kept.
            lv3_1.transform.localPosition = new Vector3(lv3_1.transform.localPosition.x, lv3_1.transform.localPosition.y, 10f);
            // The Spine clip loops, and the Bone2D armature plays the same clip name.
            lv3_1Sk.AnimationState.SetAnimation(0, "bgstandby", true);
            lv3_1.PlayAnimation("bgstandby");
            base.OnStoryFinish();
            // Runs after base.OnStoryFinish, so the base finish logic completes before this
            // GameObject is destroyed.
            Destroy(gameObject);
        }
    }
}
