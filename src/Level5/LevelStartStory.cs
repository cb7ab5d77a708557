/*
 * Plays a spoken story on one Spine skeleton. StartStory shows the skeleton and runs
 * StartDialogue. Each step increments index, and PlayStory reads the head entries of the base
 * class's _datas and _direction lists. It sets the animation, swaps the head icon, plays the voice
 * with text, then calls MoveToNextAnim. ContinueDialogue runs the next step, and OnStoryFinish
 * hides the skeleton by scaling it to zero.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Level5
{
	public class LevelStartStory : LevelStoryBase
	{
		[SerializeField] public SkeletonAnimation lv5;
		private int index = 0;

		public LevelStartStory()
		{

		}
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
			// Seven entries, all LEFT, one per dialogue step, so onRight is false on every step.
			_direction = new[]
			{
				DD.LEFT,
				DD.LEFT,
				DD.LEFT,
				DD.LEFT,
				DD.LEFT,
				DD.LEFT,
				DD.LEFT
			}.ToList();
		}

		private void StartAnimation()
		{
			ShowArmature();
		}

		private void ShowArmature()
		{
			lv5.gameObject.SetActive(true);
			// Scale is reset to one because OnStoryFinish shrinks it to zero.
			lv5.transform.localScale = Vector3.one;
			StartCoroutine(StartDialogue());
		}

		protected override IEnumerator StartDialogue()
		{
			// The step runs after the next fixed update, not inside the call that started it.
			yield return new WaitForFixedUpdate();
			index++;
			// Steps 1 to 7 all make the same call, and any index above 7 plays nothing.
			switch (index)
			{
				case 1:
					PlayStory(lv5, 0f);
					break;
				case 2:
					PlayStory(lv5, 0f);
					break;
				case 3:
					PlayStory(lv5, 0f);
					break;
				case 4:
					PlayStory(lv5, 0f);
					break;
				case 5:
					PlayStory(lv5, 0f);
					break;
				case 6:
					PlayStory(lv5, 0f);
					break;
				case 7:
					PlayStory(lv5, 0f);
					break;
			}
		}


		public void PlayStory(SkeletonAnimation armature, float delay = 0f, bool moveNext = true
					, Action animComplete = null)
		{
			// The animation name is filePath without its first three characters, so a path shorter
			// than three characters throws.
			var anim1 = _datas[0].filePath.Substring(3);
			armature.AnimationState.SetAnimation(0, anim1, false);
			// With moveNext false, only the animation is set: there is no icon swap, audio or
			// advance.
			if (moveNext == false)
			{
				return;
			}

			var onRight = _direction[0] == DD.RIGHT;

			// timeLine is truncated and clamped to a valid icon slot, so 5.7 with three icons
			// picks index 2.
			var headIconIndex = Mathf.Clamp((int)_datas[0].timeLine, 0, headIcons.Length - 1);
			StartCoroutine(DelayCall(0.3f, delegate
			{
				bottomText.headIcon.sprite = headIcons[headIconIndex];
			}));

			if (delay == 0f)
			{
				AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, onRight);
				// The list advances only after the audio for the current head entry has started.
				MoveToNextAnim();
			}
			else
			{
				StartCoroutine(DelayCall(delay, delegate
				{
					AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, onRight);
					MoveToNextAnim();
				}));
			}
		}

		public void PlayStoryWithTailDelay(SkeletonAnimation armature, float tailLength, float delay = 0f, bool moveNext = true
						, Action animComplete = null)
		{
			var anim1 = _datas[0].filePath.Substring(3);
			armature.AnimationState.SetAnimation(0, anim1, false);

			if (moveNext == false)
			{
				return;
			}
			var onRight = _direction[0] == DD.RIGHT;

			var headIconIndex = Mathf.Clamp((int)_datas[0].timeLine, 0, headIcons.Length - 1);
			StartCoroutine(DelayCall(0.3f, delegate
			{
				bottomText.headIcon.sprite = headIcons[headIconIndex];
			}));
			if (delay == 0f)
			{
				// The audio plays with empty text, and its returned length is passed on, so
				// bottomText times the text from the clip plus tailLength.
				var length = AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, string.Empty);
				bottomText.ShowText(_datas[0].text, length, tailLength, onRight);
				MoveToNextAnim();
			}
			else
			{
				StartCoroutine(DelayCall(delay, delegate
				{
					var length = AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, string.Empty);
					bottomText.ShowText(_datas[0].text, length, tailLength, onRight);
					MoveToNextAnim();
				}));
			}
		}

		/// <summary>
		/// 继续执行下一个动画
		/// </summary>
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

			// Scaling to zero hides the skeleton but keeps the object active.
			lv5.transform.localScale = Vector3.zero;
		}
	}
}
