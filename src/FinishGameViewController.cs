/*
 * Plays the closing story after a short delay, then runs the caller's callback and asks
 * FinishPageManager to record the level as complete, which leads on to the map page.
 */
using System;
using DestroyIt;
using UnityEngine;
using UnityEngine.UI;

public class FinishGameViewController : BaseView
{
	[Space]
	public Level6Story story;

	private void Start()
	{
	}

	public void ShowStory(Action callBack)
	{
		StartCoroutine(DelayCallBack(0.1f, delegate
		{
			AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
			story.StartStory();
			// The handler is added after StartStory, so only an end raised later reaches it, and
			// the callback always runs before the level is saved as complete.
			story.OnStoryEnd += () =>
			{
				callBack();
				OnGameDone();
			};
		}));
	}


	protected override void PreLoadComplete()
	{
		base.PreLoadComplete();
	}

	private void ShowMagicParticle()
	{
		var magicParticlePrefab = Resources.Load<Transform>("MagicParticle");
		var magic = Instantiate<Transform>(magicParticlePrefab);
		magic.gameObject.SetActive(true);

	}

	public void OnGameDone()
	{
		FinishPageManager.Instance.SetLevelComplete();
	}
}
