/*
 * Runs the finish page in sequence. Once loading is removed, it enters a module and shows the
 * "Level6" scene lock. Next it activates and preloads the game view, plays its story, and slides
 * the UI buttons in. Last, it saves the level completion count and loads the map page. Awake
 * stores the instance in a static field so the game view can call back into it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FinishPageManager : GamePageManager
{
	public static FinishPageManager Instance;

	[Space]
	public FinishUIController uiController;
	public FinishGameViewController gameViewController;
	public ParticleSystem toolDoneParticle;

	private void Awake()
	{
		Instance = this;
	}

	protected override void Init()
	{
	}

	protected override void OnLoadingRemoved()
	{
		ModuleManager.Instance.EnterModule("xxx", !PluginManager.Instance.IsAdRemovedByIAP);

		ShowSceneLock("Level6", delegate
		{
			StartFinish();
		});
	}

	public void StartFinish()
	{
		BlockLayer.Show("BlockLayer2");

		gameViewController.gameObject.SetActive(true);
		// Subscribe before StartPreLoad, so a preload that finishes during that call still
		// triggers the story.
		gameViewController.OnPreloaded += () =>
		{
			BlockLayer.Remove();

			gameViewController.ShowStory(() =>
			{
				uiController.StartCoroutine(uiController.ShowUI(2f));
			});
		};
		gameViewController.StartPreLoad();
	}

	protected override void OnUnlockContents()
	{
	}

	protected override void OnUnlockLevels()
	{
	}

	public void SetLevelComplete()
	{
		StartCoroutine(ShowLevelComplete());
	}


	IEnumerator ShowLevelComplete()
	{
		BlockLayer.Show("BlockLayer2");

		// The count is saved before the map page loads, because MapPageManager reads it there to
		// decide on the rating prompt.
		UnlockManager.instance.SaveLvCompleteCount();

		// Input stays blocked for one second and is released just before the map page is created.
		yield return new WaitForSeconds(1f);
		BlockLayer.Remove();

		Loading.Create("MapPage", 0f);
	}
}
