/*
 * Runs the level 2 page. Awake finds its particles and controllers by scene object name. Once
 * loading is removed, it enters the module, derives the level index from its namespace and starts
 * the game, behind the scene lock unless the level is Level1. Starting preloads the game view,
 * plays the story and then shows the UI; completing a level saves progress and leads to the map or
 * the present popup.
 */
using System.Collections;
using System.Reflection;
using DG.Tweening;
using UnityEngine;

namespace Level2
{
	public class LevelPageManager : GamePageManager
	{
		public static LevelPageManager Instance;
		public int currentLevelIndex;

		[Space]
		public GameUIController uiController;
		public GameViewController gameViewController;
		public ParticleSystem toolDoneParticle;

		public LevelPageManager()
		{
		}

		private void Awake()
		{
			Instance = this;

			// Each named object must exist in the scene and carry that component, or Awake fails
			// with a null reference.
			levelfinishParticle = GameObject.Find("leveldone").GetComponent<ParticleSystem>();
			quanpingParticle = GameObject.Find("tooldone_fullscreen").GetComponent<ParticleSystem>();
			quanpingsmallParticle = GameObject.Find("tool_small").GetComponent<ParticleSystem>();

			uiController = GameObject.Find("Canvas").GetComponent<GameUIController>();
			gameViewController = GameObject.Find("GameView").GetComponent<GameViewController>();
		}

		protected override void Init()
		{
		}

		protected override void OnLoadingRemoved()
		{
			ModuleManager.Instance.EnterModule("xxx", !PluginManager.Instance.IsAdRemovedByIAP);

			// The declaring type's namespace here is "Level2". Its last character gives
			// currentLevelIndex 2, and since the name is not "Level1", the game starts only from
			// the scene lock's callback.
			var currentLevelName = MethodBase.GetCurrentMethod().DeclaringType.Namespace;
			Debug.Log("currentLevelName: " + currentLevelName);
			currentLevelIndex = int.Parse(currentLevelName.Substring(currentLevelName.Length - 1, 1));

			if (currentLevelName == "Level1")
			{
				StartGame();
			}
			else
			{
				ShowSceneLock(currentLevelName, delegate
				{
					StartGame();
				});
			}
		}

		public void StartGame()
		{
			BlockLayer.Show("BlockLayer2");

			gameViewController.gameObject.SetActive(true);
			// Subscribed before StartPreLoad so the end of preloading is caught; the block layer
			// stays up until then.
			gameViewController.OnPreloaded += () =>
			{
				BlockLayer.Remove();

				gameViewController.ShowStory(() =>
				{
					uiController.StartCoroutine(uiController.ShowUI(0.7f));
				});
			};
			gameViewController.StartPreLoad();
		}

		protected override void OnUnlockContents()
		{
			uiController.UnlockToolsAndDecoras();
		}

		protected override void OnUnlockLevels()
		{
			uiController.UnlockLevels();
		}

		public void SetLevelComplete()
		{
			StartCoroutine(ShowLevelComplete());
		}

		IEnumerator ShowLevelComplete()
		{
			// Only ever raises the unlocked map level. With index 2 and level 2 unlocked, it
			// becomes 3; a replay with 3 already unlocked changes nothing.
			if (UnlockManager.instance.GetUnlockMapLevel() < currentLevelIndex + 1)
			{
				BasePageManager.sharedData["UnlockedMap"] = currentLevelIndex + 1;
				UnlockManager.instance.SetMapLevel(currentLevelIndex + 1);
			}
			UnlockManager.instance.SaveLvCompleteCount();

			AudioManager.Instance.PlaySoundEffect("UI/all_done");
			levelfinishParticle.Play();

			BlockLayer.Show("BlockLayer2");
			yield return new WaitForSeconds(2f);
			BlockLayer.Remove();

			if (UnlockManager.instance.GetUnlockAllContent() || UnlockManager.instance.GetUnlockFullVersion() || PresentPopupController.AllPresentGot)
			{
				Loading.Create("MapPage", 0.5f);
			}
			else
			{
				BasePopUp.Show<PresentPopupController>("PresentPopup");
			}
		}
	}
}
