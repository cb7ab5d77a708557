/*
 * Plays a three-line closing dialogue for a Spine character. StartStory activates paopao, shows
 * the character and runs the first step, and ContinueDialogue runs each following step. Each step
 * starts a one-shot skeleton animation named from the line's audio path, sets the speaker's head
 * icon and plays the line's audio with its text. It then calls MoveToNextAnim from the base class.
 * index counts the steps, and _direction gives the side flag for each line.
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
    public class LevelFinishStory : LevelStoryBase
    {
        public SkeletonAnimation lv3_2;
        public Transform paopao;
      
        /// <summary>
        /// Step counter shared by every StartDialogue run; values above 3 match no case and play
        /// nothing.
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
            // One side per dialogue line in order: left, right, right. PlayStory reads it as
            // onRight.
            _direction = new[] { DD.LEFT, DD.RIGHT,DD.RIGHT }.ToList();
        }

        void StartAnimation()
        {
            ShowArmature();
        }

        void ShowArmature()
        {
            paopao.gameObject.SetActive(true);
            lv3_2.transform.localScale = Vector3.one;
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
                    // Only steps 1 and 3 add the swim sound, each with different trailing
                    // arguments.
                    AudioManager.Instance.PlaySoundEffect("Sounds/LV4/swim", 1f, 5);
                    PlayStory(lv3_2, 0, true);
                    break;
                case 2:
                    PlayStory(lv3_2, 0, true);
                    break;
                case 3:
                    AudioManager.Instance.PlaySoundEffect("Sounds/LV4/swim", 1f, 1f);
                    PlayStory(lv3_2, 0, true);
                    break;
            }
        }

        public void PlayStory(SkeletonAnimation armature, float delay = 0, bool moveNext = true, Action animComplete = null)
        {
            // Drops the first three characters of the file path to get the animation name, so the
            // clip and the audio come from one data entry.
            string animationName = _datas[0].filePath.Substring(3);
            armature.AnimationState.SetAnimation(0, animationName, false);
            if (moveNext)
            {
                // Each call reads entry 0 of _datas and _direction, so which line plays depends on
                // how those lists stand at that moment.
                bool onRight = _direction[0] == DD.RIGHT ? true : false;
                // timeLine is truncated and clamped into the icon array. With three icons, 5.7
                // becomes 5 and is then clamped to 2.
                int headIconIndex = Mathf.Clamp((int)_datas[0].timeLine, 0, headIcons.Length - 1);
                // The icon changes 0.3 s after the call, whatever the delay.
                StartCoroutine(DelayCall(0.3f, () =>
                {
                    bottomText.headIcon.sprite = headIcons[headIconIndex];
                }));
                // With delay 0 the line plays at once; otherwise the audio, the text and the move
                // to the next entry all wait together.
                if (delay == 0)
                {
                    AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, onRight);
                    MoveToNextAnim();
                }
                else
                {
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
                    // The audio starts with no text and the side flag set to true. The text is
                    // then shown separately, with the returned time and tailLength passed to
                    // ShowText.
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
            base.OnStoryFinish();

        }
    }
}
