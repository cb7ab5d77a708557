/*
 * Plays the level-6 storm cutscene as four dialogue steps on one Spine skeleton, then a teaser
 * sequence that types out five preview lines. StartDialogue advances index on each call and sends
 * each step to PlayStory, which also turns off the storm effects once the line's audio length has
 * passed. Finishing happens in two stages: the OnStoryFinish override only shows the next panel,
 * OnNext runs StartText, and the base finish runs only through EndStory, either when StartText
 * ends or when SkipNextBtn is pressed.
 */
using Spine;
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using DestroyIt;
using Fungus;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using AnimationState = Spine.AnimationState;
using Button = UnityEngine.UI.Button;
using Random = UnityEngine.Random;

public class Level6Story : LevelStoryBase
{
	[SerializeField] public SkeletonAnimation lv6_1;
	public ParticleSystem leaf;
	public Transform stormAudio;

	private int index = 0;
	public Transform next;
	public Text nextText;
	public Image nextBG;
	public RectTransform nextDisplay;
	private string[] nextStrings = new string[]{
		"There is a legend that a human and mermaid fall in love with each other one hundred years ago. It's so romantic!",
		"Kim loses her way in the deep ocean. Will she find out Eric's whereabouts?",
		"OMG! Mia and Eric are separated by force. Why is Eric imprisoned in the jail?",
		"Mia is forbidden to leave her house. How can she get out and save her lover?",
		"More Mermaid Secrets will be revealed. stay tuned for our next app！"};
	private GameObject btnNextSkip;
	private int soundIndex = 0;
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
		// Four sides, matching the four cases in StartDialogue.
		_direction = new[]
		{
			DD.LEFT,
			DD.RIGHT,
			DD.RIGHT,
			DD.RIGHT
		}.ToList();
	}

	private void StartAnimation()
	{
		ShowArmature();
	}

	private void ShowArmature()
	{
		lv6_1.transform.localScale = Vector3.one;
		StartCoroutine(StartDialogue());
	}

	protected override IEnumerator StartDialogue()
	{
		yield return new WaitForFixedUpdate();
		index++;
		switch (index)
		{
			case 1:
				PlayStory(lv6_1, 0f);
				break;
			// Steps 2 to 4 each turn on the storm audio object and play the leaf particles, and
			// step 2 also schedules thunder 3 seconds in.
			case 2:
				AudioManager.Instance.PlaySoundEffect("Sounds/LV6/thunder", delay: 3f);
				stormAudio.gameObject.SetActive(true);
				leaf.Play();
				PlayStory(lv6_1, 0f);
				break;
			case 3:
				stormAudio.gameObject.SetActive(true);
				leaf.Play();
				PlayStory(lv6_1, 0f);
				break;
			case 4:
				stormAudio.gameObject.SetActive(true);
				leaf.Play();
				PlayStory(lv6_1, 0f);
				break;
		}
	}

	public void PlayStory(SkeletonAnimation armature, float delay = 0f, bool moveNext = true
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
			// PlaySoundEffectWithText returns the clip length, which is used as the wait before
			// the leaves pause and the storm turns off, so the effects last as long as the line.
			// MoveToNextAnim runs right away, not after that wait.
			StartCoroutine(DelayCall(AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, onRight), delegate
			{
				leaf.Pause();
				stormAudio.gameObject.SetActive(false);
			}));
			MoveToNextAnim();
		}
		else
		{
			StartCoroutine(DelayCall(delay, delegate
			{
				StartCoroutine(DelayCall(AudioHelper.Instance.PlaySoundEffectWithText(_datas[0].filePath, _datas[0].text, onRight), delegate
				{
					leaf.Pause();
					stormAudio.gameObject.SetActive(false);
				}));
				MoveToNextAnim();
			}));
		}
	}

	public void PlayStoryWithTailDelay(SkeletonAnimation armature, float tailLength, float delay = 0f,
		bool moveNext = true, Action animComplete = null)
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

	public override void Skip()
	{
		// Stopping every coroutine also cancels pending DelayCalls, including the one that ends
		// the storm, so leaf and stormAudio can stay on until OnNext hides them.
		StopAllCoroutines();

		base.Skip();
	}

	public override void SkipAll()
	{
		// Does not call base.SkipAll. It stops the coroutines, clears the text, broadcasts
		// EVENT_SKIP_TEXT and goes to the next panel through the OnStoryFinish override.
		StopAllCoroutines();
		bottomText.HideText();
		Messenger.DispatchEvent("EVENT_SKIP_TEXT");
		OnStoryFinish();
	}

	protected override void OnStoryFinish()
	{
		// Removes Skip from the next-click event and shows the next panel instead of ending the
		// story; the base finish waits for EndStory.
		bottomText.OnNextClick -= Skip;
		var skipBtn = GameObject.Find("SkipBtn");
		if (skipBtn != null)
			skipBtn.SetActive(false);
		next.gameObject.SetActive(true);
	}

	public void OnNext()
	{
		btnNextSkip = GameObject.Find("SkipNextBtn");

		leaf.gameObject.SetActive(false);
		stormAudio.gameObject.SetActive(false);

		StartCoroutine(StartText());

		// The skip button is set up through a zero-length DelayCall. Calling RemoveAllListeners
		// before AddListener leaves this handler as the only one, and it hides the button, ends
		// the story and stops all audio 1 second later.
		StartCoroutine(DelayCall(0, delegate
		{
			if (btnNextSkip != null)
			{
				btnNextSkip.SetActive(true);
				UITouchScale touch = btnNextSkip.GetComponent<UITouchScale>();
				touch.onTouchClick.RemoveAllListeners();
				touch.onTouchClick.AddListener(() =>
				{
					btnNextSkip.SetActive(false);
					EndStory();
					StartCoroutine(DelayCall(1f, delegate
					{
						AudioManager.Instance.StopAll();
					}));
					touch.onTouchClick.RemoveAllListeners();
				});
			}
		}));

	}

	IEnumerator StartText()
	{
		// Loops while soundIndex is below 6, playing clips next0 to next5. next0 plays alone, and
		// from next1 on soundIndex is 2 to 6 after the increment, so strings 0 to 4 are typed.
		// soundIndex is a field that is never reset, so a second run skips the loop and goes
		// straight to the ad and EndStory.
		while (soundIndex < nextStrings.Length + 1)
		{
			var soundName = "Sounds/LV6/next" + soundIndex;
			// Resources.Load returns null for a missing clip, and clip.length then throws.
			AudioClip clip = Resources.Load<AudioClip>(soundName);
			float dt = clip.length;
			AudioManager.Instance.PlaySoundEffect(clip);
			soundIndex++;
			if (soundIndex == 2)
			{
				// The background and the typing music start together with the first typed line.
				nextBG.gameObject.SetActive(true);
				AudioManager.Instance.PlayMusic("Sounds/LV6/type");
			}
			if (soundIndex >= 2)
			{
				nextText.text = String.Empty;
				// Typing ends 0.2 seconds before the clip does, and each line moves the panel 768
				// units left of where it was, reaching -3840 after all five. With a 3-second clip,
				// typing takes 2.8 s and the wait is 3.8 s.
				nextText.DOText(nextStrings[soundIndex - 2], dt - 0.2f);
				nextDisplay.DOAnchorPosX(-768f, 0.7f).SetRelative();
			}
			yield return new WaitForSeconds(dt + 0.8f);
		}

		AudioManager.Instance.StopMusicByPath("Sounds/LV6/type");
		// The interstitial shows only when ads were not removed by purchase, followed by one
		// second before the story ends.
		if (!PluginManager.Instance.IsAdRemovedByIAP)
		{
			AdsManager.Instance.ShowAds(AdType.Interstitial);
		}
		yield return new WaitForSeconds(1f);
		EndStory();
	}
	private void EndStory()
	{
		// Calls the base finish directly, bypassing this class's override, which only shows the
		// next panel.
		base.OnStoryFinish();
	}
}
